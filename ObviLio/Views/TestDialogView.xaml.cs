/*
 * Code-behind of a user control that only loads its XAML content.
 */
using System.Windows.Controls;

namespace ObviLio.Views
{
    public partial class TestDialogView : UserControl
    {
        public TestDialogView()
        {
            InitializeComponent();
        }
    }
}
