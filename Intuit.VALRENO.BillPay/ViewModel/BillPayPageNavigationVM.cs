/*
 * Holds the WPF pages for previous, current and next navigation steps, plus an error message and a
 * flag for whether to show it. Each property setter stores the value and then calls the base
 * class's RaisePropertyChanged with a lambda naming that property, so bound views can refresh.
 */
using System.Windows.Controls;

namespace Intuit.VALRENO.BillPay.ViewModel
{
    internal class BillPayPageNavigationVm : BillPayPagesBaseVm
    {
        private Page previousPage;
        private Page nextPage;
        private Page currentPage;

        /// <summary>
        /// Derived classes can write these fields directly, but doing so skips the change
        /// notification the properties raise.
        /// </summary>
        protected bool showErrorMessage;
        protected string errorMessage;

        public virtual string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                errorMessage = value;
                RaisePropertyChanged(() => ErrorMessage);
            }
        }

        public virtual bool ShowErrorMessage
        {
            get { return showErrorMessage; }
            set
            {
                showErrorMessage = value;
                RaisePropertyChanged(() => ShowErrorMessage);
            }
        }

        public Page PreviousPage
        {
            get
            {
                return this.previousPage;
            }
            set
            {
                this.previousPage = value;
                RaisePropertyChanged(() => PreviousPage);
            }
        }

        public Page CurrentPage
        {
            get
            {
                return this.currentPage;
            }
            set
            {
                // The new value is not compared with the old one, so assigning the same page still
                // raises a notification.
                this.currentPage = value;
                RaisePropertyChanged(() => CurrentPage);
            }
        }

        public Page NextPage
        {
            get
            {
                return this.nextPage;
            }
            set
            {
                this.nextPage = value;
                RaisePropertyChanged(() => NextPage);
            }
        }
    }
}
