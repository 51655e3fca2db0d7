using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ObviLio.Tests")]
