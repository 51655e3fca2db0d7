using System.Windows.Controls;

namespace UseCases.Help.Views
{
    /// <summary>
    /// The help dialog's content, bound to a BaseHelpViewModel.
    /// </summary>
    public partial class HelpView : UserControl
    {
        public HelpView()
        {
            this.InitializeComponent();
        }
    }
}
