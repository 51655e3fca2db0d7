using System.Windows.Input;

namespace ObviLio.Behaviors
{
    /// <summary>
    /// Lets the user move AssociatedWindow by pressing on the attached element.
    /// </summary>
    public class BorderDialogDragBehavior : UIElementWindowBaseBehavior
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            base.AssociatedObject.MouseLeftButtonDown += OnAssociatedObjectMouseLeftButtonDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            base.AssociatedObject.MouseLeftButtonDown -= OnAssociatedObjectMouseLeftButtonDown;
        }

        #region Mouse Message Handling
        /// <summary>
        /// Called when [associated object mouse left button down].
        /// Drag that window if the user is dragging the DialogName border
        /// [&#94]: http://stackoverflow.com/questions/2821420/wpf-enable-window-drag-by-using-border-of-window
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void OnAssociatedObjectMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (AssociatedWindow != null && e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove throws unless the left button is down, which is why the pressed state
                // is checked first.
                AssociatedWindow.DragMove();
            }
        }
        #endregion
    }
}
