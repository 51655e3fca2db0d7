using System;

namespace Intuit.Dalvevik.Map.Factories
{
    /// <summary>
    /// Makes a new T with the construction it was given, each time it is asked.
    /// </summary>
    public class GenericFactory<T>
    {
        private readonly Func<T> construct;

        public GenericFactory(Func<T> construct)
        {
            this.construct = construct;
        }

        public T ConstructObject()
        {
            return construct();
        }
    }
}
