/*
 * Loads help content into a WPF WebBrowser once the browser has loaded. When the browser's
 * DataContext is a BaseHelpViewModel, the file named by its HelpSource is read as text and shown
 * with NavigateToString.
 */
using System;
using System.Windows.Interactivity;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using UseCases.Help.ViewModels;

namespace UseCases.Help.Behaviors
{
    public class HelpWebBrowserBehavior : Behavior<WebBrowser>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += new RoutedEventHandler(OnLoaded);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= new RoutedEventHandler(OnLoaded);
        }

        private void OnLoaded(object sender, EventArgs e)
        {

            if (AssociatedObject.DataContext != null)
            {
                BaseHelpViewModel vm = AssociatedObject.DataContext as BaseHelpViewModel;

                try
                {
                    if (vm != null)
                    {
                        // Any exception from reading the file or navigating is caught and ignored,
                        // so the browser stays empty.
                        AssociatedObject.NavigateToString(System.IO.File.ReadAllText (vm.HelpSource));
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
