/*
 * Dialog window that binds to a SymbolLookupViewModel built from the given security name and
 * selection-mode flag, and passes GetUserSelection on to that view model.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace UseCases.SymbolLookup
{
    /// <summary>
    /// Interaction logic for SymbolLookup.xaml
    /// </summary>
    public partial class SymbolLookup : Window
    {
        SymbolLookupViewModel symbolLookupViewModel;

        public SymbolLookup(String securityName, bool isInSelectionMode = false)
        {
            InitializeComponent();

            // The view model is kept in a field so GetUserSelection queries the same instance the
            // window is bound to.
            symbolLookupViewModel = new SymbolLookupViewModel(securityName, isInSelectionMode);
            DataContext = symbolLookupViewModel;
        }

        private void OnSymbolLookupWindowLoaded(object sender, RoutedEventArgs e)
        {
            //removes focus from parent window.
            MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        public String GetUserSelection()
        {
            return symbolLookupViewModel.GetUserSelection();
        }
    }
}
