using System.Diagnostics.CodeAnalysis;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.VALRENO.BillPay.ViewModel;
using System.Windows;

namespace Intuit.VALRENO.BillPay.Views
{
    
    
    internal partial class ManageBillersPage 
    {
        
        /// <summary>
        /// The view model gets the window and this page so its error pages can replace it.
        /// </summary>
        public ManageBillersPage(Window parentWindow)
        {
            InitializeComponent();
            DataContext = new ManageBillersPageVm() { MainModalWindow = parentWindow, CurrentPage = this };            

        }
    }
}
