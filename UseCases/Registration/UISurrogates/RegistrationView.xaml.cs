using System.Windows;
using System.Windows.Controls;

namespace UseCases.Registration.UISurrogates
{
    /// <summary>
    /// The registration wizard's view. Its data context is the RegistrationViewModel.
    /// </summary>
    public partial class RegistrationView : UserControl
    {
        public RegistrationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A password box does not bind its password: it is copied into the page property that
        /// the box is named after.
        /// </summary>
        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            var property = box.DataContext == null ? null : box.DataContext.GetType().GetProperty(box.Name);
            if (property != null)
            {
                property.SetValue(box.DataContext, box.SecurePassword, null);
            }
        }
    }
}
