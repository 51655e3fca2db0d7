using System.Windows;
using System.Windows.Controls;
using UseCases.SignIn.ViewModels;

namespace UseCases.SignIn.Views
{
    /// <summary>
    /// The sign-in dialog's content, bound to a SignInViewModel. Password boxes do not bind, so
    /// their secure strings are handed to the view model here; the vault boxes then show the
    /// view model's validation message for them.
    /// </summary>
    public partial class SignInView : UserControl
    {
        public SignInView()
        {
            this.InitializeComponent();
        }

        private SignInViewModel ViewModel
        {
            get { return this.DataContext as SignInViewModel; }
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.Password = ((PasswordBox)sender).SecurePassword;
            }
        }

        private void OnVaultPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.VaultPassword = this.VaultPasswordBox.SecurePassword;
                this.ShowVaultMessages();
            }
        }

        private void OnConfirmVaultPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.ConfirmVaultPassword = this.ConfirmVaultPasswordBox.SecurePassword;
                this.ShowVaultMessages();
            }
        }

        private void ShowVaultMessages()
        {
            this.VaultPasswordMessage.Text = this.ViewModel["VaultPassword"];
            this.ConfirmVaultPasswordMessage.Text = this.ViewModel["ConfirmVaultPassword"];
        }
    }
}
