using System.Windows.Input;
using Intuit.Dalvevik.Quicken.Interface.Commanding;

namespace ObviLio.ViewModels
{
    /// <summary>
    /// Interface for input gestures
    /// </summary>
    public interface IInputGestureViewModel
    {
        /// <summary>
        /// Gets or sets the input gesture modifier key.
        /// </summary>
        ModifierKeys? InputGestureModifier { get; set; }

        /// <summary>
        /// Gets or sets the input gesture key.
        /// </summary>
        Key? InputGestureKey { get; set; }

        /// <summary>
        /// Gets or sets the uid.
        /// </summary>
        int Uid { get; set; }

        /// <summary>
        /// Command that runs the item; menu items base their visibility on whether it can execute.
        /// </summary>
        DelegateUICommand RunItemCommand { get; }
    }
}
