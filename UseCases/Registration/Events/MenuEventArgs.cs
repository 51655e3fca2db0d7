using System;

namespace UseCases.Registration.Events
{
    /// <summary>
    /// Event Argument used for Enabling and Disabling menu
    /// </summary>
    public class MenuEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor that takes in a boolean argument
        /// to enable or disable the menu event
        /// </summary>
        /// <param name="enableMenuItems"></param>
        public MenuEventArgs(bool enableMenuItems)
        {
            // True enables the menu and false disables it. The value is set once here and is
            // read-only afterwards.
            this.EnableMenuItems = enableMenuItems;
        }

        /// <summary>
        /// Used to enable Disable the menu
        /// </summary>
        public bool EnableMenuItems { get; private set; }
    }
}
