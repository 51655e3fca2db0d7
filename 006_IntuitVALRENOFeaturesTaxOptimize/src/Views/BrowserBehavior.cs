namespace Intuit.VALRENO.Features.TaxOptimizer.Views
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;


    /// <summary>
    ///     Implements BrowserBehavior.
    ///     http://stackoverflow.com/questions/2082061/binding-a-wpf-webbrowser-content-to-a-property-string
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class BrowserBehavior
    {

        // Using a DependencyProperty as the backing store for Html.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HtmlProperty =
            DependencyProperty.RegisterAttached("Html", typeof(string), typeof(BrowserBehavior), new FrameworkPropertyMetadata(OnHtmlChanged));

        [AttachedPropertyBrowsableForType(typeof(WebBrowser))]
        public static string GetHtml(WebBrowser d)
        {
            return (string)d.GetValue(HtmlProperty);
        }

        public static void SetHtml(WebBrowser d, string value)
        {
            d.SetValue(HtmlProperty, value);
        }

        private static void OnHtmlChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var webBrowser = dependencyObject as WebBrowser;
                if (webBrowser != null)
                {
                    var htmlContent = e.NewValue as string;
                    if (string.IsNullOrWhiteSpace(htmlContent))
                    {
                        webBrowser.Navigate(new Uri("about:blank"));
                    }
                    else
                    {
                        webBrowser.Navigate(new Uri(htmlContent));
                    }
                }
            }
            catch (Exception)
            {
            }

        }

    }
}
