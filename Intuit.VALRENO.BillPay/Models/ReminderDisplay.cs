namespace Intuit.VALRENO.BillPay.Models
{
    using System;
    using System.Windows.Media;

    using Intuit.VALRENO.BillPay.Helper;
    using Intuit.VALRENO.BillPay.Resource;
    using Intuit.VALRENO.BillPay.Utility;
    using Intuit.VALRENO.BillPay.ViewModel;

    using Intuit.Dalvevik.Quicken.Capabilities.App;
    using Intuit.Dalvevik.Quicken.Interface;
    using Intuit.Dalvevik.Quicken.Interface.Commanding;
    using Intuit.Dalvevik.Quicken.Interface.ErrorReport;

    /// <summary>
    /// Serializer class for all the Billers being shown. 
    /// </summary>
    internal class ReminderDisplay : BillPayPagesBaseVm
    {
        /// <summary>
        /// Initializes a new instance of the ReminderDisplay class.
        /// </summary>
        public ReminderDisplay()
        {
            SeeHistoryCommand = new DelegateCommand(OnSeeHistoryCommand);
            LinkUnlinkCommand = new DelegateCommand(OnLinkUnlinkCommand);
            RefreshFromBillerCommand = new DelegateCommand(OnRefreshFromBillerCommand);
            CreditCardSwitchCommand = new DelegateCommand(OnCreditCardSwitchCommand);
        }

        #region Properties
        /// <summary>
        /// The reminder identifier
        /// </summary>
        public uint BillQid { get; set; }

        /// <summary>
        /// Gets or sets the account qid.
        /// </summary>
        public uint AccountQid { get; set; }

        /// <summary>
        /// Is this biller implicitly linked to the reminder?
        /// </summary>
        public bool IsImplicitBillerLinking { get; set; }

        /// <summary>
        /// Payee name
        /// </summary>
        public string PayeeName { get; set; }

        /// <summary>
        /// The amount
        /// </summary>
        public double Amount { get; set; }

        /// <summary>
        /// Gets the amount as string.
        /// </summary>
        public string AmountAsString
        {
            get
            {
                if (NoOnlineBill)
                {
                    // Reminders without an online bill show a waiting text instead of an amount.
                    return BillPayResource.AwaitingNextBill;
                }

                return string.Format("{0:C2}", Amount);
            }
        }

        /// <summary>
        /// The due date
        /// </summary>
        public DateTime DueDate { get; set; }

        /// <summary>
        /// Gets the due day.
        /// </summary>
        /// <value>
        /// The due day.
        /// </value>
        public string DueDay { get { return DueDate.Day.ToString(); } }

        /// <summary>
        /// Gets the due month.
        /// </summary>
        /// <value>
        /// The due month.
        /// </value>
        public string DueMonth { get { return DueDate.ToString("MMM"); } }

        /// <summary>
        /// Gets the due date as string.
        /// </summary>
        public string DueDateAsString
        {
            get
            {
                return DueDate.ToLongDateString();
            }
        }

        /// <summary>
        /// Gets or sets the biller identifier.
        /// </summary>
        /// <value>
        /// The biller identifier.
        /// </value>
        public uint BillerQid { get; set; }

        /// <summary>
        /// Current Biller status, not given when there's no bill
        /// </summary>
        public BillerStatus BillerStatus { get; set; }

        /// <summary>
        /// Additional amount to be paid on top of credit card minimum amount
        /// </summary>
        public double AdditionalAmount { get; set; }

        /// <summary>
        /// Should be only user created
        /// </summary>
        public ReminderType ReminderType { get; set; }

        /// <summary>
        /// Used to tell whether or not the datagrid should specify that the reminder has no online bill
        /// </summary>
        public bool NoOnlineBill { get; set; }

        /// <summary>
        /// Whether this account is a credit card. May be expected to be overpaid.
        /// </summary>
        public bool IsCreditCard { get; set; }

        /// <summary>
        /// Gets the display text for the additional amount usage button.
        /// This is used to indicate whether this user wanted us to pay additional amounts
        /// on top of minimum amounts for credit cards or not.
        /// </summary>
        public string CreditCardSwitchText { get; set; }

        /// <summary>
        /// Whether or not the user has asked us to use the additional amount
        /// </summary>
        public bool UseAdditionalAmount { get; set; }

        /// <summary>
        /// Tells whether or not the biller has any additional amount associated with it
        /// </summary>
        public bool HasAdditionalAmount
        {
            get { return !this.NoOnlineBill && this.IsCreditCard; }
        }

        /// <summary>
        /// Tells whether or not this reminder has any online bill associted with it.
        /// </summary>
        public bool HasAssocitedAccount
        {
            get { return !this.NoOnlineBill && !String.IsNullOrWhiteSpace(this.AccountName); }
        }

        /// <summary>
        /// Tells whether the reminder has a category specified
        /// </summary>
        public bool HasCategory
        {
            get { return !String.IsNullOrWhiteSpace(this.Category); }
        }

        /// <summary>
        /// The name of the category associated with the reminder. Currently used to lookup the green arrow icon which we'll replace with an SVG.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Gets AdditionalAmountAsString
        /// </summary>
        public string AdditionalAmountAsString
        {
            get
            {
                if (NoOnlineBill)
                {
                    return "";
                }

                if (IsCreditCard)
                {
                    return string.Format("{0:C2}", AdditionalAmount);
                }

                return "";
            }
        }

        /// <summary>
        /// Gets BillerStatusAsString
        /// </summary>
        public string BillerStatusAsString
        {
            get
            {
                if (NoOnlineBill)
                {
                    return "";
                }

                // If the balance due is zero, then the bill is paid.
                if (Math.Abs(Amount) <= 0)
                {
                    return BillPayResource.PaidStatusText;
                }

                switch (BillerStatus)
                {
                    case BillerStatus.NotDueYet:
                        return BillPayResource.UpcomingStatusText;
                    case BillerStatus.Overdue:
                        return BillPayResource.OverdueStatusText;
                    case BillerStatus.DueSoon:
                        return BillPayResource.DueStatusText;
                    case BillerStatus.DueToday:
                        return BillPayResource.DueTodayStatusText;
                    case BillerStatus.Paid:
                        return BillPayResource.PaidStatusText;
                    default:
                        // Statuses without a resource text fall back to the enum name in upper
                        // case.
                        return BillerStatus.ToString().ToUpper();
                }
            }
        }

        /// <summary>
        /// Gets the biller status foreground.
        /// </summary>
        public Brush BillerStatusForeground
        {
            get
            {
                if (NoOnlineBill)
                {
                    return Brushes.Black;
                }

                // If the balance due is zero, then the bill is paid.
                if (Math.Abs(Amount) <= 0)
                {
                    return Brushes.Green;
                }

                switch (BillerStatus)
                {
                    case BillerStatus.DueSoon:
                        return Brushes.Red;
                    case BillerStatus.DueToday:
                        return Brushes.Red;
                    case BillerStatus.Overdue:
                        return Brushes.Red;
                    case BillerStatus.Paid:
                        return Brushes.Green;
                    default:
                        return Brushes.Black;
                }
            }
        }

        /// <summary>
        /// Gets the color of the due date border brush can be considered gray if biller status is green - i.e. it has been paid
        /// </summary>
        public Brush DueDateBorderBrush
        {
            get
            {
                var brush = BillerStatusForeground;
                // This depends on BillerStatusForeground returning the shared Brushes.Green
                // instance.
                if (brush.Equals(Brushes.Green))
                {
                    return Brushes.DarkGray;
                }

                return brush;
            }
        }

        /// <summary>
        /// If biller is still due, meaning not paid, then show the button.
        /// </summary>
        public bool ShowPayButton
        {
            get
            {
                // The pay button depends only on the status. A zero amount with a status other
                // than Paid still shows it.
                return !this.NoOnlineBill && !(BillerStatus == BillerStatus.Paid);
            }
        }

        /// <summary>
        /// Last updated time of the Bill
        /// </summary>
        public string LastUpdatedDateTime { get; set; }

        /// <summary>
        /// Gets PayeeDisplayName
        /// </summary>
        public string PayeeDisplayName
        {
            get
            {
                string strDisplayName = PayeeName;

                // The lookup runs on every read of the binding. If no biller matches BillerQid,
                // the plain payee name is shown.
                var payee = BillPayHelper.Instance.Billers.TryGetValue(this.BillerQid);
                if (payee != null)
                {
                    strDisplayName = PayeeName + " (...." + payee.LastDigits + ")";
                }

                return strDisplayName;
            }
        }

        /// <summary>
        /// Gets the payee tooltip text.
        /// </summary>
        public string PayeeTooltipText
        {
            get
            {
                string strDisplayName = PayeeName;
                var biller = BillPayHelper.Instance.Billers.TryGetValue(this.BillerQid);
                if (biller != null)
                {
                    strDisplayName = biller.DisplayName + " - " + biller.ModelDisplayInternal;
                }

                return strDisplayName;
            }
        }

        /// <summary>
        /// Override ToString since we're using this specific object to shove items into lists in some places without extracting a pure string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.PayeeDisplayName + ", Due on " + this.DueDateAsString;
        }

        /// <summary>
        /// Display text for the link/unlink command
        /// </summary>
        public string LinkUnlinkText { get; set; }

        public DelegateCommand SeeHistoryCommand { get; set; }

        /// <summary>
        /// Gets or sets the Link unlink command.
        /// </summary>
        public DelegateCommand LinkUnlinkCommand { get; set; }

        /// <summary>
        /// Gets or sets the refresh from biller command.
        /// </summary>
        public DelegateCommand RefreshFromBillerCommand { get; set; }

        /// <summary>
        /// Gets the command to switch the credit card usage
        /// </summary>
        public DelegateCommand CreditCardSwitchCommand { get; set; }

        /// <summary>
        /// Gets or sets the name of the account associated with the reminder.
        /// </summary>
        public string AccountName { get; set; }
        #endregion

        #region RemindersClass

        /// <summary>
        /// We successfully pay the reminder when either of billerSuccessful or billerConfirmationPending are returned.
        /// Basically we need to update quicken to reflect that bill has been paid if its due and if overdue then nothing.
        /// </summary>
        public string ResultStatus { get; set; }

        /// <summary>
        /// Gets or sets the show error.
        /// </summary>
        public bool ShowError { get; set; }

        /// <summary>
        /// Biller account identifier set by quicken for the Biller
        /// </summary>
        public string BillerAccountId { get; set; }

        /// <summary>
        /// This is the biller unique id
        /// </summary>
        public string StaticBillerId { get; set; }

        /// <summary>
        /// Display Name for the biller eg: American Express, Shell, Citi Bank, Apple(iTunes)
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Model of the Biller eg: Bank, Utility, Credit, MedicalCredit
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Whether the MFA scenario has been discovered or not. Used only after the biller account refresh.
        /// </summary>
        public bool MFARefreshNeeded { get; set; }

        /// <summary>
        /// If there's an MFA scenario during connect, we should let the user know. Or blank otherwise.
        /// </summary>
        public string MFATooltip { get; set; }

        /// <summary>
        /// When see history command is executed in Bills tab, do not have to consider quick actions state as everything worksin OSU and transaction is already created.
        /// </summary>
        private void OnSeeHistoryCommand()
        {
            TrackEvent("BillsTab/SeeHistory");
            try
            {
                IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager").ShowReminderHistory(this.BillQid);
            }
            catch (Exception ex)
            {
                this.TrackEvent("Failed/ShowHistory");
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Exception in Showing reminder history" + ex.Message, logType.Error);
            }
        }

        private void OnLinkUnlinkCommand()
        {
            // IsImplicitBillerLinking chooses the action: implicit links open linking to a
            // reminder, and explicit links are unlinked.
            if (this.IsImplicitBillerLinking)
            {
                TrackEvent("BillsTab/LinkingToReminder");
                BillerDetails billerToLink = BillPayHelper.Instance.Billers.TryGetValue(this.BillerQid);
                if (billerToLink != null)
                {
                    Intuit.VALRENO.BillPay.Utility.Utility.LaunchLinkToReminder(billerToLink);
                }
            }
            else
            {
                TrackEvent("BillsTab/UnlinkingReminder");
                try
                {
                    // Disconnect Biller Account for the reminder
                    IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager").UnlinkBillerFromReminder(this.BillQid);
                }
                catch (Exception ex)
                {
                    this.TrackEvent("Failed/UnlinkBiller");
                    IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Exception in unlinking biller from reminder" + ex.Message, logType.Error);
                }
            }
        }

        /// <summary>
        /// When refresh biller command is executed, launch OSU in biller refresh mode
        /// </summary>
        private void OnRefreshFromBillerCommand()
        {
            TrackEvent("BillsTab/RefreshBiller");
            Intuit.VALRENO.BillPay.Utility.Utility.LaunchBillPayDialog(QuickActionsType.DashboardRefresh, BillerQid);
        }

        /// <summary>
        /// Toggles the additional amount to be added into pay operations
        /// </summary>
        private void OnCreditCardSwitchCommand()
        {
            TrackEvent("BillsTab/CreditCardSwitch");
            try
            {
                IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager").ReverseAdditionalAmountUsage(this.BillQid);
            }
            catch (Exception ex)
            {
                this.TrackEvent("Failed/ReverseForCreditCard");
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Exception in flipping credit card amount" + ex.Message, logType.Error);
            }
        }
        #endregion
    }
}
