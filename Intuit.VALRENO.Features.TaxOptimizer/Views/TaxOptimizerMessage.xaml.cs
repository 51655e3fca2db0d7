/*
 * Modal window that shows the issues found before the analysis and two optional notes, then
 * returns the user's choice through DialogResult: true for Continue, false for Cancel.
 */
namespace Intuit.VALRENO.Features.TaxOptimizer.Views
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Intuit.VALRENO.Features.TaxOptimizer.Models;

    /// <summary>
    ///     Lists the issues found before the analysis; continuing is offered only when none is critical.
    /// </summary>
    public partial class TaxOptimizerMessage : Window
    {
        public TaxOptimizerMessage(string buttonText, List<ValidationErrorsModel> errors, bool placeholdersExist, bool taxRatesInvalid, bool flag)
        {
            this.InitializeComponent();
            // errors must not be null, since it is bound here and scanned with Any below.
            this.ErrorList.ItemsSource = errors;
            this.PlaceHoldersText.Text = TaxOptimizer.Resources.TaxOptimizer.PlaceHoldersExistMessage;
            this.PlaceHoldersText.Visibility = placeholdersExist ? Visibility.Visible : Visibility.Collapsed;
            this.TaxRatesText.Text = TaxOptimizer.Resources.TaxOptimizer.TaxRatesInvalidMessage;
            this.TaxRatesText.Visibility = taxRatesInvalid ? Visibility.Visible : Visibility.Collapsed;
            this.ContinueButton.Content = buttonText;
            // A single critical error disables Continue and leaves Cancel as the only way on; an
            // empty list keeps Continue enabled.
            this.ContinueButton.IsEnabled = !errors.Any(error => error.IsCritical);
            this.CancelButton.Content = TaxOptimizer.Resources.TaxOptimizer.CancelText;
        }

        private void OnContinue(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog also closes it and hands the
            // value back to the caller.
            this.DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
