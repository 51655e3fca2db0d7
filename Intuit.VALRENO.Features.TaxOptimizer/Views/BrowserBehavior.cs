/*
 * Lets XAML bind a string to a WPF WebBrowser through the attached Url property: every change to
 * the value runs OnUrlChanged, which navigates the browser to it.
 */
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

        // Using a DependencyProperty as the backing store for Url.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty UrlProperty =
            DependencyProperty.RegisterAttached("Url", typeof(string), typeof(BrowserBehavior), new FrameworkPropertyMetadata(OnUrlChanged));

        /// <summary>
        /// Limits where designers list the attached property to WebBrowser elements.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(WebBrowser))]
        public static string GetUrl(WebBrowser d)
        {
            return (string)d.GetValue(UrlProperty);
        }

        public static void SetUrl(WebBrowser d, string value)
        {
            d.SetValue(UrlProperty, value);
        }

        /// <summary>
        /// Acts only on WebBrowser targets. Null, empty or whitespace values load a blank page, and
        /// any exception from building the Uri or navigating, such as one for a relative or
        /// malformed URL, is caught and ignored.
        /// </summary>
        private static void OnUrlChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var webBrowser = dependencyObject as WebBrowser;
                if (webBrowser != null)
                {
                    var url = e.NewValue as string;
                    if (string.IsNullOrWhiteSpace(url))
                    {
                        webBrowser.Navigate(new Uri("about:blank"));
                    }
                    else
                    {
                        webBrowser.Navigate(new Uri(url));
                    }
                }
            }
            catch (Exception)
            {
            }

        }

    }
}
