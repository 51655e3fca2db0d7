using System.Diagnostics.CodeAnalysis;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.VALRENO.BillPay.ViewModel;
using System.Windows;
using Intuit.Dalvevik.Quicken.Interface.Resources;

namespace Intuit.VALRENO.BillPay.Views
{
    
    
    internal partial class ManageBillersPage 
    {
        
        /// <summary>
        /// parentWindow is accepted but not handed to the view model.
        /// </summary>
        public ManageBillersPage(Window parentWindow)
        {
            InitializeComponent();
            DataContext = new ManageBillersPageVm();            

        }
    }
}
