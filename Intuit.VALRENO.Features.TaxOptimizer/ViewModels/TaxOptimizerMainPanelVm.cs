namespace Intuit.VALRENO.Features.TaxOptimizer.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Net;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Intuit.VALRENO.Features.TaxOptimizer.Models;
    using Intuit.VALRENO.Features.TaxOptimizer.Views;
    using Intuit.Dalvevik.Quicken.Capabilities.App;
    using Intuit.Dalvevik.Quicken.Interface;
    using Intuit.Dalvevik.Quicken.Interface.App;
    using Intuit.Dalvevik.Quicken.Interface.Commanding;
    using Intuit.Dalvevik.Services.Authentication;
    using Newtonsoft.Json;

    /// <summary>
    /// This class exposes commands and data for executing Tax Optimizer
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class TaxOptimizerMainPanelVm : ViewModelBase
    {
        private const string AuthenticationServicesKey = "Intuit.Dalvevik.Services.Authentication.IAuthenticationServices";
        private const string AppManagerKey = "Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager";
        private const string BehaviorTrackerKey = "Intuit.Dalvevik.Quicken.Interface.App.IBehaviorTracker";

        private readonly IAuthenticationServices authenticationServices;
        private readonly TaxOptimizerMainPanel taxOptimizerMainPanel;
        private DispatcherTimer updateTimer;
        private readonly DispatcherTimer reinitiateSsoTimer;
        private int selectedTabIndex;
        private string buttonText = TaxOptimizer.Resources.TaxOptimizer.TaxOptimizerDashboardText;
        private string runAnalysisButtonText;
        private bool isBusy;
        private Uri ssoUrl;
        private bool showBrowser;
        private bool showNoSsoMessage;
        private bool ascending;
        private readonly bool hiddenWindow;
        private readonly CollectionViewSource listViewSource = new CollectionViewSource();
        private readonly InvestmentAccountModelCollection investmentAccountModelCollection =
            TaxOptimizerHelper.Instance.InvestmentAccountsData.InvestmentAccountModelList;
        private readonly UserInputModel userInputModel = TaxOptimizerHelper.Instance.InvestmentAccountsData.UserInputModel;
        private bool refreshNeeded;
        private bool isReconnecting;
        private HouseHoldData houseHoldData = TaxOptimizerHelper.Instance.InvestmentAccountsData.HouseHoldData;
        private bool runningSSO;

        /// <summary>
        /// Initializes a new instance of the <see cref="TaxOptimizerMainPanelVm"/> class.
        /// </summary>
        public TaxOptimizerMainPanelVm(TaxOptimizerMainPanel taxOptimizerMainPanel, bool hiddenWindow)
        {
            this.taxOptimizerMainPanel = taxOptimizerMainPanel;

            // The OAuth version is set to its default value on the resolved service before it is
            // stored; the service is resolved a second time for the field below.
            var authSvc = IoC.Resolve<IAuthenticationServices>(AuthenticationServicesKey);
            authSvc.OAuthVersion = default(AuthenticationServices.OAuthAPIVersion);
            this.authenticationServices = IoC.Resolve<IAuthenticationServices>(AuthenticationServicesKey);

            // SelectedTabIndex is set before any account change marks a refresh, so this first
            // assignment never writes user info.
            this.SelectedTabIndex = 0;
            // RunningSSO starts true so the setup view stays hidden until the subscription poll
            // confirms a status.
            RunningSSO = true;
            this.ShowNoSsoMessage = false;
            this.RunAnalysisButtonText = this.buttonText;

            this.hiddenWindow = hiddenWindow;
            // Commands must exist before sign-on starts, because IsBusy's setter calls
            // RunGoToDashboardCommand.RaiseCanExecuteChanged.
            this.InitializeCommands();
            // The poll timer is created before the sign-on worker so OnSingleSignOnCompleted can
            // always start it.
            this.InitializeTimerForSubscriptionStatusCheck();
            this.StartBackgroundWorkerForSso();

            this.InitializeAllocationTabelData();

            // Only accounts already in the collection are hooked here; accounts added later are
            // hooked in OnAccountModelCollectionChanged through their NewlyAdded flag.
            this.investmentAccountModelCollection.CollectionChanged += this.OnAccountModelCollectionChanged;

            foreach (var account in this.investmentAccountModelCollection)
            {
                account.CollectionChanged += this.OnAccountsInfoChanged;
            }

            // The session check timer is created here but only started after a sign-on URL is
            // obtained.
            this.reinitiateSsoTimer = new DispatcherTimer
                                          {
                                              Interval = TimeSpan.FromMinutes(30)
                                          };

            this.reinitiateSsoTimer.Tick += this.OnReinitiateSsoTimerElapsed;
            taxOptimizerMainPanel.StartSsoEventHandler += this.OnStartSsoEventHandler;
            IsReconnecting = false;
        }

        /// <summary>
        /// This indicates if the running SSO or not
        /// </summary>
        public bool RunningSSO
        {
            get
            {
                return this.runningSSO;
            }

            set
            { 
                this.runningSSO = value;
                this.RaisePropertyChanged(() => this.RunningSSO);
                // ShowTaxOptimizerSetup depends on RunningSSO, so it is raised with it.
                this.RaisePropertyChanged(() => this.ShowTaxOptimizerSetup);
            }
        }

        /// <summary>
        /// This indicates if the Tax Optimizer Setup should be shown or not
        /// </summary>
        public bool ShowTaxOptimizerSetup
        {
            get
            {
                // The setup is visible only when sign-on is finished and the dashboard browser is
                // hidden.
                return (!this.runningSSO && !this.showBrowser);
            }
        }
        /// <summary>
        /// Gets or sets the assetall AssetAllocation
        /// </summary>
        public ObservableCollection<AssetAllocationData> AssetAllocation { get; set; }
        
        /// <summary>
        /// Gets or sets the run analysis button text
        /// </summary>
        public string RunAnalysisButtonText
        {
            get
            {
                return this.runAnalysisButtonText;
            }

            set
            {
                this.runAnalysisButtonText = value;
                RaisePropertyChanged(() => this.RunAnalysisButtonText);
            }
        }

        /// <summary>
        /// Gets a value indicating whether ShowNoSsoMessage Show/Hide.
        /// </summary>
        public bool ShowNoSsoMessage
        {
            get
            {
                return this.showNoSsoMessage;
            }

            set
            {
                this.showNoSsoMessage = value;
                this.RaisePropertyChanged(() => this.ShowNoSsoMessage);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is reconnecting.
        /// </summary>
        public bool IsReconnecting
        {
            get
            {
                return this.isReconnecting;
            }

            set
            {
                this.isReconnecting = value;
                this.RaisePropertyChanged(() => this.IsReconnecting);
            }
        }

        /// <summary>
        /// Gets a value indicating whether IsBusy Show/Hide.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }

            set
            {
                this.isBusy = value;
                this.RaisePropertyChanged(() => this.IsBusy);
                // CanRunGoToDashboard reads IsBusy, so the command is re-queried on every change.
                this.RunGoToDashboardCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets the SSO URL.
        /// </summary>
        public Uri SsoUrl
        {
            get
            {
                return this.ssoUrl;
            }

            set
            {
                this.ssoUrl = value;
                this.RaisePropertyChanged(() => this.SsoUrl);
            }
        }

        /// <summary>
        /// Gets a value indicating whether ShowBrowser Show/Hide.
        /// </summary>
        public bool ShowBrowser
        {
            get
            {
                return this.showBrowser;
            }

            set
            {
                this.showBrowser = value;
                this.RaisePropertyChanged(() => this.ShowBrowser);
                // ShowTaxOptimizerSetup depends on ShowBrowser, so it is raised with it.
                this.RaisePropertyChanged(() => this.ShowTaxOptimizerSetup);
            }
        }

        /// <summary>
        /// Gets a value indicating whether place holders exist
        /// </summary>
        public bool PlaceHoldersExist
        {
            get
            {
                // True if any account has placeholders; false for an empty collection.
                return this.investmentAccountModelCollection.Aggregate(
                    false, (current, account) => current | account.HasPlaceholders);
            }
        }

        /// <summary>
        /// Gets or sets the Resolve All Placeholders command.
        /// </summary>
        public DelegateCommand ResolveAllPlaceHoldersCommand { get; set; }

        /// <summary>
        /// Gets or sets the Learn More About Placeholders command.
        /// </summary>
        public DelegateCommand LearnMoreAboutPlaceHoldersCommand { get; set; }

        /// <summary>
        /// Gets or sets the Accounts Continue command.
        /// </summary>
        public DelegateCommand AccountsContinueCommand { get; set; }

        /// <summary>
        /// Gets or sets the Tax Rates Continue command.
        /// </summary>
        public DelegateCommand TaxRatesContinueCommand { get; set; }

        /// <summary>
        /// Gets or sets the go to dashboard command.
        /// </summary>
        public DelegateCommand RunGoToDashboardCommand { get; set; }

        /// <summary>
        /// Gets or sets the Sort on account name command.
        /// </summary>
        public DelegateCommand SortOnAccountNameCommand { get; set; }

        /// <summary>
        /// Gets or sets the re-initiate SSO command.
        /// </summary>
        public DelegateCommand ReinitiateSsoCommand { get; set; }

        /// <summary>
        /// Gets or sets the target allocation link command
        /// </summary>
        public DelegateCommand TargetAllocationLinkCommand { get; set; }

        /// <summary>
        /// Gets or sets the user current portfolio command.
        /// </summary>
        public DelegateCommand UserCurrentCommand { get; set; }

        /// <summary>
        /// Gets or sets the Allocation Guide command.
        /// </summary>
        public DelegateCommand AllocationGuideCommand { get; set; }

        /// <summary>
        /// Gets or sets the script invoke type.
        /// </summary>
        public InvokeType ScriptInvokeType { get; set; }

        /// <summary>
        /// Gets a value indicating whether Select All Available accounts for analysis or not.
        /// </summary>
        public bool SelectAll
        {
            get
            {
                // True only if every account is included; an empty collection gives true.
                return this.investmentAccountModelCollection.Aggregate(
                    true, (current, account) => current & account.Include);
            }

            set
            {
                foreach (var account in this.investmentAccountModelCollection)
                {
                    // IncludeInternal is set on each account and one collection-changed event is
                    // raised afterwards, rather than one event per account.
                    account.IncludeInternal = value;
                }

                this.investmentAccountModelCollection.RaiseCollectionChangedEvent();

                this.RaisePropertyChanged(() => this.PlaceHoldersExist);
            }
        }

        /// <summary>
        /// Gets the available accounts for Tax Optimizer to run analysis on.
        /// </summary>
        public ListCollectionView AvailableAccounts
        {
            get
            {
                // The view is rebuilt lazily: OnAccountsInfoChanged sets Source to null, and the
                // next read restores the source and the ascending sort by account name.
                if (this.listViewSource.Source == null)
                {
                    this.listViewSource.Source = this.investmentAccountModelCollection;
                    this.listViewSource.SortDescriptions.Clear();
                    this.listViewSource.SortDescriptions.Add(
                                                        new SortDescription("AccountName", ListSortDirection.Ascending));
                    this.Ascending = true;
                }

                // PlaceHoldersExist is raised on every read, because the list is re-read after
                // account changes.
                this.RaisePropertyChanged(() => this.PlaceHoldersExist);
                return (ListCollectionView)this.listViewSource.View;
            }
        }

        /// <summary>
        /// Gets or sets the selected tab index.
        /// </summary>
        public int SelectedTabIndex
        {
            get
            {
                return this.selectedTabIndex;
            }

            set
            {
                this.selectedTabIndex = value;
                this.RaisePropertyChanged(() => this.SelectedTabIndex);

                // The selection is saved only when accounts changed since the last save; the model
                // is serialized to JSON and handed to the host app.
                if (this.refreshNeeded)
                {
                    this.userInputModel.SelectedAccounts.Clear();

                    foreach (var account in this.investmentAccountModelCollection)
                    {
                        if (account.Include)
                        {
                            this.userInputModel.SelectedAccounts.Add(account.AccountQid);
                        }
                    }

                    var qWAppManager = IoC.Resolve<IQWAppManager>(AppManagerKey);
                    qWAppManager.StoreTaxOptimizerUserInfo(JsonConvert.SerializeObject(this.userInputModel));
                    this.refreshNeeded = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating sorting order on account list.
        /// </summary>
        public bool Ascending
        {
            get
            {
                return this.ascending;
            }

            set
            {
                this.ascending = value;
                this.RaisePropertyChanged(() => this.Ascending);
            }
        }

        /// <summary>
        /// Gets or sets the ordinary tax rate.
        /// </summary>
        public string OridinaryIncomeTaxRate
        {
            get
            {
                return this.userInputModel.OridinaryIncomeTaxRate;
            }

            set
            {
                this.userInputModel.OridinaryIncomeTaxRate = value;
            }
        }

        /// <summary>
        /// Gets or sets long term capital gains tax rate.
        /// </summary>
        public string LongTermCapitalGainsTaxRate
        {
            get
            {
                return this.userInputModel.LongTermCapitalGainsTaxRate;
            }

            set
            {
                this.userInputModel.LongTermCapitalGainsTaxRate = value;
            }
        }

        /// <summary>
        /// Gets or sets short term capital gains tax rate.
        /// </summary>
        public string ShortTermCapitalGainsTaxRate
        {
            get
            {
                return this.userInputModel.ShortTermCapitalGainsTaxRate;
            }

            set
            {
                this.userInputModel.ShortTermCapitalGainsTaxRate = value;
            }
        }

        /// <summary>
        /// Gets or sets the Inflation rate.
        /// </summary>
        public string InflationRate
        {
            get
            {
                return this.userInputModel.InflationRate;
            }

            set
            {
                this.userInputModel.InflationRate = value;
            }
        }

        /// <summary>
        /// Gets or sets the Target cash.
        /// </summary>
        public double TargetCash
        {
            get
            {
                return this.houseHoldData.TargetCash;
            }

            set
            {
                this.houseHoldData.TargetCash = value;
            }
        }

        /// <summary>
        /// Gets or sets the domestic bond.
        /// </summary>
        public double TargetDomesticBond
        {
            get
            {
                return this.houseHoldData.TargetDomesticBond;
            }

            set
            {
                this.houseHoldData.TargetDomesticBond = value;
            }
        }

        /// <summary>
        /// Gets or sets the target global bonds.
        /// </summary>
        public double TargetGlobalBonds
        {
            get
            {
                return this.houseHoldData.TargetGlobalBonds;
            }

            set
            {
                this.houseHoldData.TargetGlobalBonds = value;
            }
        }

        /// <summary>
        /// Gets or sets the target international.
        /// </summary>
        public double TargetInternational
        {
            get
            {
                return this.houseHoldData.TargetInternational;
            }

            set
            {
                this.houseHoldData.TargetInternational = value;
            }
        }

        /// <summary>
        /// Gets or sets the target large cap.
        /// </summary>
        public double TargetLargeCap
        {
            get
            {
                return this.houseHoldData.TargetLargeCap;
            }

            set
            {
                this.houseHoldData.TargetLargeCap = value;
            }
        }

        /// <summary>
        /// Gets or sets the target others.
        /// </summary>
        public double TargetOthers
        {
            get
            {
                return this.houseHoldData.TargetOthers;
            }

            set
            {
                this.houseHoldData.TargetOthers = value;
            }
        }

        /// <summary>
        /// Gets or sets the target small cap.
        /// </summary>
        public double TargetSmallCap
        {
            get
            {
                return this.houseHoldData.TargetSmallCap;
            }

            set
            {
                this.houseHoldData.TargetSmallCap = value;
            }
        }

        /// <summary>
        /// Gets or sets the target unclassified.
        /// </summary>
        public double TargetUnclassified
        {
            get
            {
                return this.houseHoldData.TargetUnclassified;
            }

            set
            {
                this.houseHoldData.TargetUnclassified = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether No Actual Asset Allocations.
        /// </summary>
        public bool NoActualAssetAllocations
        {
            get
            {
                // Sum of balances of included accounts; zero when none are included.
                var totalAmount = this.investmentAccountModelCollection.Where(account => account.Include).
                    Sum(account => account.Balance);

                // Nothing is shown when all eight actual shares are zero or when the included
                // total is zero or negative, for example two included accounts of 500 and -500.
                return (Math.Abs(this.ActualCash) <= 0 && Math.Abs(this.ActualDomesticBond) <= 0 &&
                        Math.Abs(this.ActualGlobalBonds) <= 0 && Math.Abs(this.ActualInternational) <= 0
                        && Math.Abs(this.ActualLargeCap) <= 0 && Math.Abs(this.ActualSmallCap) <= 0
                        && Math.Abs(this.ActualOthers) <= 0 && Math.Abs(this.ActualUnclassified) <= 0)
                       || totalAmount <= 0;
            }
        }

        /// <summary>
        /// Gets or sets the actual cash.
        /// </summary>
        public double ActualCash
        {
            get
            {
                return this.houseHoldData.ActualCash;
            }

            set
            {
                this.houseHoldData.ActualCash = value;
            }
        }

        /// <summary>
        /// Gets or sets the actual domestic bond.
        /// </summary>
        public double ActualDomesticBond
        {
            get
            {
                return this.houseHoldData.ActualDomesticBond;
            }

            set
            {
                this.houseHoldData.ActualDomesticBond = value;
            }
        }

        /// <summary>
        /// Gets or sets the actual GLobal bonds.
        /// </summary>
        public double ActualGlobalBonds
        {
            get
            {
                return this.houseHoldData.ActualGlobalBonds;
            }

            set
            {
                this.houseHoldData.ActualGlobalBonds = value;
            }
        }

        /// <summary>
        /// Gets or sets the actual International.
        /// </summary>
        public double ActualInternational
        {
            get
            {
                return this.houseHoldData.ActualInternational;
            }

            set
            {
                this.houseHoldData.ActualInternational = value;
            }
        }

        /// <summary>
        /// Gets or sets the actual large cap.
        /// </summary>
        public double ActualLargeCap
        {
            get
            {
                return this.houseHoldData.ActualLargeCap;
            }

            set
            {
                this.houseHoldData.ActualLargeCap = value;
            }
        }

        /// <summary>
        /// Gets or sets the actual others.
        /// </summary>
        public double ActualOthers
        {
            get
            {
                return this.houseHoldData.ActualOthers;
            }

            set
            {
                this.houseHoldData.ActualOthers = value;
            }
        }

        /// <summary>
        /// Gets or sets the actual small cap.
        /// </summary>
        public double ActualSmallCap
        {
            get
            {
                return this.houseHoldData.ActualSmallCap;
            }

            set
            {
                this.houseHoldData.ActualSmallCap = value;
            }
        }

        /// <summary>
        /// Gets or sets the actual unclassified.
        /// </summary>
        public double ActualUnclassified
        {
            get
            {
                return this.houseHoldData.ActualUnclassified;
            }

            set
            {
                this.houseHoldData.ActualUnclassified = value;
            }
        }

        // Tool tip properties

        /// <summary>
        /// Gets the target cash tool tip.
        /// </summary>
        public string TargetCashTooltip
        {
            get
            {
                // Shares are stored as fractions and shown as percentages, for example 0.25 gives
                // 25.
                return string.Format(
                    TaxOptimizer.Resources.TaxOptimizer.AllocationPieTooltipFormat,
                    TaxOptimizer.Resources.TaxOptimizer.CashText,
                    this.houseHoldData.TargetCash *100);
            }
        }

        /// <summary>
        /// Gets the target domestic bond tool tip.
        /// </summary>
        public string TargetDomesticBondTooltip
        {
            get
            {
                return string.Format(
                    TaxOptimizer.Resources.TaxOptimizer.AllocationPieTooltipFormat,
                    TaxOptimizer.Resources.TaxOptimizer.DomesticBondsText,
                    this.houseHoldData.TargetDomesticBond * 100);
            }
        }

        /// <summary>
        /// Gets the target global bonds tool tip.
        /// </summary>
        public string TargetGlobalBondsTooltip
        {
            get
            {
                return string.Format(
                    TaxOptimizer.Resources.TaxOptimizer.AllocationPieTooltipFormat,
                    TaxOptimizer.Resources.TaxOptimizer.GlobalBondsText,
                    this.houseHoldData.TargetGlobalBonds * 100);
            }
        }

        /// <summary>
        /// Gets the target international.
        /// </summary>
        public string TargetInternationalTooltip
        {
            get
            {
                return string.Format(
                    TaxOptimizer.Resources.TaxOptimizer.AllocationPieTooltipFormat,
                    TaxOptimizer.Resources.TaxOptimizer.InternationalStocksText,
                    this.houseHoldData.TargetInternational * 100);
            }
        }

        /// <summary>
        /// Gets the target large cap tool tip.
        /// </summary>
        public string TargetLargeCapTooltip
        {
            get
            {
                return string.Format(
                    TaxOptimizer.Resources.TaxOptimizer.AllocationPieTooltipFormat,
                    TaxOptimizer.Resources.TaxOptimizer.LargeCapStocksText,
                    this.houseHoldData.TargetLargeCap * 100);
            }
        }

        /// <summary>
        /// Gets the target others tool tip.
        /// </summary>
        public string TargetOthersTooltip
        {
            get
            {
                return string.Format(
                    TaxOptimizer.Resources.TaxOptimizer.AllocationPieTooltipFormat,
                    TaxOptimizer.Resources.TaxOptimizer.OthersText,
                    this.houseHoldData.TargetOthers * 100);
            }
        }

        /// <summary>
        /// Gets the target small cap tool tip.
        /// </summary>
        public string TargetSmallCapTooltip
        {
            get
            {
                return string.Format(
                    TaxOptimizer.Resources.TaxOptimizer.AllocationPieTooltipFormat,
                    TaxOptimizer.Resources.TaxOptimizer.SmallCapStocksText,
                    this.houseHoldData.TargetSmallCap * 100);
            }
        }

        /// <summary>
        /// Gets the target unclassified tool tip.
        /// </summary>
        public string TargetUnclassifiedTooltip
        {
            get
            {
                return string.Format(
                    TaxOptimizer.Resources.TaxOptimizer.AllocationPieTooltipFormat,
                    TaxOptimizer.Resources.TaxOptimizer.UnclassifiedText,
                    this.houseHoldData.TargetUnclassified * 100);
            }
        }

        /// <summary>
        /// Gets the actual cash tool tip.
        /// </summary>
        public string ActualCashTooltip
        {
            get
            {
                return string.Format(
                    TaxOptimizer.Resources.TaxOptimizer.AllocationPieTooltipFormat,
                    TaxOptimizer.Resources.TaxOptimizer.CashText,
                    this.houseHoldData.ActualCash * 100);
            }
        }

        public string ActualDomesticBondTooltip
        {
            get
            {
                return string.Format(
                    TaxOptimizer.Resources.TaxOptimizer.AllocationPieTooltipFormat,
                    TaxOptimizer.Resources.TaxOptimizer.DomesticBondsText,
                    this.houseHoldData.ActualDomesticBond * 100);
            }
        }

        /// <summary>
        /// Gets the actual global bonds tool tip.
        /// </summary>
        public string ActualGlobalBondsTooltip
        {
            get
            {
                return string.Format(
                    TaxOptimizer.Resources.TaxOptimizer.AllocationPieTooltipFormat,
                    TaxOptimizer.Resources.TaxOptimizer.GlobalBondsText,
                    this.houseHoldData.ActualGlobalBonds * 100);
            }
        }

        /// <summary>
        /// Gets the actual international tool tip.
        /// </summary>
        public string ActualInternationalTooltip
        {
            get
            {
                return string.Format(
                    TaxOptimizer.Resources.TaxOptimizer.AllocationPieTooltipFormat,
                    TaxOptimizer.Resources.TaxOptimizer.InternationalStocksText,
                    this.houseHoldData.ActualInternational * 100);
            }
        }

        /// <summary>
        /// Gets the actual large cap tool tip.
        /// </summary>
        public string ActualLargeCapTooltip
        {
            get
            {
                return string.Format(
                    TaxOptimizer.Resources.TaxOptimizer.AllocationPieTooltipFormat,
                    TaxOptimizer.Resources.TaxOptimizer.LargeCapStocksText,
                    this.houseHoldData.ActualLargeCap * 100);
            }
        }

        /// <summary>
        /// Gets the actual others tool tip.
        /// </summary>
        public string ActualOthersTooltip
        {
            get
            {
                return string.Format(
                    TaxOptimizer.Resources.TaxOptimizer.AllocationPieTooltipFormat,
                    TaxOptimizer.Resources.TaxOptimizer.OthersText,
                    this.houseHoldData.ActualOthers * 100);
            }
        }

        /// <summary>
        /// Gets the actual small cap tool tip.
        /// </summary>
        public string ActualSmallCapTooltip
        {
            get
            {
                return string.Format(
                    TaxOptimizer.Resources.TaxOptimizer.AllocationPieTooltipFormat,
                    TaxOptimizer.Resources.TaxOptimizer.SmallCapStocksText,
                    this.houseHoldData.ActualSmallCap * 100);
            }
        }

        /// <summary>
        /// Gets the actual unclassified tool tip.
        /// </summary>
        public string ActualUnclassifiedTooltip
        {
            get
            {
                return string.Format(
                    TaxOptimizer.Resources.TaxOptimizer.AllocationPieTooltipFormat, 
                    TaxOptimizer.Resources.TaxOptimizer.UnclassifiedText,
                    this.houseHoldData.ActualUnclassified * 100);
            }
        }
        /// <summary>
        /// Total amount in Target analysis
        /// </summary>
        public string TotalAmount
        {
            get
            {
                return
                    string.Format(
                        TaxOptimizer.Resources.TaxOptimizer.TotalInDollarsText,
                        this.investmentAccountModelCollection.Where(account => account.Include)
                            .Sum(account => account.Balance));
            }
        }

        /// <summary>
        /// Gets a value indicating whether Target Allocation is unclassified.
        /// </summary>
        public bool TargetAllocationIsUnclassified
        {
            get
            {
                // True only when the unclassified target share is exactly 1, meaning the whole
                // target is unclassified.
                return Math.Abs(this.TargetUnclassified - 1) <= 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to show target allocation options
        /// </summary>
        public bool ShowTargetAllocationOptions
        {
            get
            {
                // The choice between setting a target and using the current mix is offered only
                // while the target is fully unclassified and the user has not chosen the current
                // mix, flagged as 1.
                return this.TargetAllocationIsUnclassified && userInputModel.UserWantsHisCurrentAsTargetAllocation == 0;
            }
        }

        /// <summary>
        /// Starts the background worker for Single Sign on.
        /// </summary>
        public void StartBackgroundWorkerForSso()
        {
            WebHeaderCollection webHeader;

            // The auth header request runs on the calling thread before the worker starts; its
            // header result is not used here.
            this.authenticationServices.RequestAuthHeadersManaged(out webHeader, false);

            var backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += this.DoSingleSignOnForTaxOptimizer;
            backgroundWorker.RunWorkerCompleted += this.OnSingleSignOnCompleted;

            // IsBusy disables the dashboard button until SetSubscription clears it, or until
            // sign-on fails.
            this.IsBusy = true;
            this.ShowNoSsoMessage = false;

            // The worker gets a DoWorkEventArgs wrapping the service, but
            // DoSingleSignOnForTaxOptimizer reads the field instead of its argument.
            backgroundWorker.RunWorkerAsync(new DoWorkEventArgs(this.authenticationServices));
        }

        /// <summary>
        /// This method initializes timer for Subscription status check.
        /// </summary>
        private void InitializeTimerForSubscriptionStatusCheck()
        {
            // A 5-second poll interval; the timer is started only after sign-on and on reconnect.
            this.updateTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
            this.updateTimer.Tick += this.OnQueryTimerElapsed;
        }

        /// <summary>
        /// This method initializes commands.
        /// </summary>
        private void InitializeCommands()
        {
            this.ResolveAllPlaceHoldersCommand = new DelegateCommand(this.OnResolveAllPlaceHolders);
            this.LearnMoreAboutPlaceHoldersCommand = new DelegateCommand(this.OnLearnMoreAboutPlaceHolders);
            this.AccountsContinueCommand = new DelegateCommand(this.OnAccountsContinue);
            this.TaxRatesContinueCommand = new DelegateCommand(this.OnTaxRatesContinue);
            this.RunGoToDashboardCommand = new DelegateCommand(this.OnRunGoToDashboard, this.CanRunGoToDashboard);
            this.SortOnAccountNameCommand = new DelegateCommand(this.OnSortOnAccountName);
            this.ReinitiateSsoCommand = new DelegateCommand(this.OnReinitiateSso);
            this.TargetAllocationLinkCommand = new DelegateCommand(this.OnTargetAllocationLink);
            this.UserCurrentCommand = new DelegateCommand(this.OnUserCurrentCommand);
            this.AllocationGuideCommand = new DelegateCommand(this.OnAllocationGuideCommand);
        }

        /// <summary>
        /// Handles Navigation to Tax Optimizer Allocation Guide.
        /// </summary>
        private void OnAllocationGuideCommand()
        {
            IoC.Resolve<IBehaviorTracker>(BehaviorTrackerKey).TrackFeatureEvent("TaxOptimizer/SettingTargetAllocation");
            var appManager = IoC.Resolve<IQWAppManager>(AppManagerKey);
            appManager.DoEditTargetMix(0);
        }

        /// <summary>
        /// Handles the event triggered by User current command.
        /// </summary>
        private void OnUserCurrentCommand()
        {
            // Setting the flag to 1 hides the target allocation options, which can enable the
            // dashboard button.
            this.userInputModel.UserWantsHisCurrentAsTargetAllocation = 1;
            this.RaisePropertyChanged(() => this.TargetAllocationIsUnclassified);
            this.RaisePropertyChanged(() => this.ShowTargetAllocationOptions);
            this.RunGoToDashboardCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Target Allocation Link.
        /// </summary>
        private void OnTargetAllocationLink()
        {
            IoC.Resolve<IBehaviorTracker>(BehaviorTrackerKey).TrackFeatureEvent("TaxOptimizer/SettingTargetAllocation");
            var appManager = IoC.Resolve<IQWAppManager>(AppManagerKey);
            // The target mix editor is opened with argument 1, where the allocation guide uses 0;
            // afterwards the dependent flags and the button state are refreshed.
            appManager.DoEditTargetMix(1);
            this.RaisePropertyChanged(() => this.TargetAllocationIsUnclassified);
            this.RaisePropertyChanged(() => this.ShowTargetAllocationOptions);
            this.RunGoToDashboardCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// This method handles Re-initiates Sso command.
        /// </summary>
        private void OnReinitiateSso()
        {
            IoC.Resolve<IBehaviorTracker>(BehaviorTrackerKey).TrackFeatureEvent("TaxOptimizer/ReinitiateSso");
            this.StartBackgroundWorkerForSso();
        }

        /// <summary>
        /// Handles sorting request on account list
        /// </summary>
        private void OnSortOnAccountName()
        {
            // Each call flips the sort direction of the account list by name, and Ascending tracks
            // which way it now runs.
            this.listViewSource.SortDescriptions.Clear();

            if (this.Ascending)
            {
                this.listViewSource.SortDescriptions.Add(
                                                    new SortDescription("AccountName", ListSortDirection.Descending));
                this.Ascending = false;
            }
            else
            {
                this.listViewSource.SortDescriptions.Add(new SortDescription("AccountName", ListSortDirection.Ascending));
                this.Ascending = true;
            }
        }

        /// <summary>
        /// This method handles Accounts Continue process.
        /// </summary>
        private void OnAccountsContinue()
        {
            this.SelectedTabIndex = 1;
        }

        /// <summary>
        /// This method handles Tax Rates Continue process.
        /// </summary>
        private void OnTaxRatesContinue()
        {
            this.SelectedTabIndex = 2;
        }

        /// <summary>
        /// This method handles the event triggered by query timer.
        /// This checks the status of Tax Optimizer subscription.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnQueryTimerElapsed(object sender, EventArgs e)
        {
            this.updateTimer.Stop();
         
            // Each tick stops the timer first and restarts it only while the page is not ready or
            // the subscription status call returns false, so polling ends once a status is
            // obtained and ticks never overlap.
            if (this.taxOptimizerMainPanel.IsBrowserReadyToRunningScripts())
            { 
                var status = this.taxOptimizerMainPanel.InvokeScriptForGetSubscriptionStatus();
                // A false status means the page could not answer yet; the check is retried on the
                // next 5-second tick and the browser stays hidden.
                if (!status)
                {
                    this.updateTimer.Start();
                }
                else if (this.ScriptInvokeType == InvokeType.InvokeAlerts)
                {
                    this.taxOptimizerMainPanel.InvokeScriptForLocationAnalysisRequest();
                    this.ScriptInvokeType = InvokeType.None;
                }
                else if (this.hiddenWindow)
                {
                    // Failures while building the payload or invoking the script are swallowed, so
                    // the code after this block still clears the reconnecting flag and shows the
                    // browser when status is true.
                    try
                    { 
                        this.userInputModel.SelectedAccounts.Clear();

                        foreach (var account in this.investmentAccountModelCollection)
                        {
                            if (account.Include)
                            {
                                this.userInputModel.SelectedAccounts.Add(account.AccountQid);
                            }
                        }
                        var qWAppManager = IoC.Resolve<IQWAppManager>(AppManagerKey);
                        qWAppManager.GenerateTaxOptimizerPayload(
                            JsonConvert.SerializeObject(this.userInputModel),
                            JsonConvert.SerializeObject(this.houseHoldData));
                        this.taxOptimizerMainPanel.InvokeScriptForLocationAnalysisRequest();
                    }
                    catch
                    {
                    }
                }

                // Reconnecting is cleared whenever the page was ready, whatever the status,
                // because the page has answered at least once after the sign-on.
                this.IsReconnecting = false;
                if (status)
                {
                    // RunningSSO and ShowBrowser are both set, so ShowTaxOptimizerSetup becomes
                    // false and the setup tabs give way to the dashboard.
                    this.RunningSSO = false;
                    this.ShowBrowser = true;
                }
            }
            else
            {
                this.updateTimer.Start();
            }
        }
        
        /// <summary>
        /// This method handles the event triggered after single sign on process.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnSingleSignOnCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // SsoUrl is set on the worker thread in DoSingleSignOnForTaxOptimizer; a null here
            // means the service returned an empty or blank string, so the busy state ends and the
            // no-sign-on message is shown.
            if (this.SsoUrl == null)
            {
                // IsBusy stays true on the success path; it is cleared later by SetSubscription
                // once the page reports the subscription.
                this.IsBusy = false;
                this.ShowNoSsoMessage = true;
            }
            else
            {
                // Status polling and the 30-minute session check start only after a sign-on URL
                // exists, because both talk to the page loaded from that URL.
                this.updateTimer.Start();
                this.reinitiateSsoTimer.Start();
            }
        }

        /// <summary>
        /// This method initiates single sign on for Tax Optimizer.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void DoSingleSignOnForTaxOptimizer(object sender, DoWorkEventArgs e)
        {
            // This runs on a BackgroundWorker thread, so the sign-on call does not block the UI;
            // the SsoUrl setter raises PropertyChanged from this thread.
            var result = this.authenticationServices.SingleSignOnForTaxOptimizer();

            // A null, empty or whitespace result leaves SsoUrl as it was, and
            // OnSingleSignOnCompleted treats a null SsoUrl as a failed sign-on.
            if (!string.IsNullOrWhiteSpace(result))
            {
                // new Uri throws on a string that is not an absolute URI; in a BackgroundWorker
                // that exception goes to RunWorkerCompletedEventArgs.Error, which
                // OnSingleSignOnCompleted does not read.
                this.SsoUrl = new Uri(result);
            }
        }
 
        /// <summary>
        /// This method checks if the go to dashboard button can run or not.
        /// Button should be disabled if obtaining SSO is in progress,
        /// if there is no internet connection, if there is no SSO
        /// or if there are unclassified target allocations.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool CanRunGoToDashboard()
        {
            // All four conditions must hold: no sign-on in progress, a sign-on URL obtained, no
            // no-sign-on message shown, and no choice still pending between an unclassified target
            // and the current mix.
            return !this.IsBusy && this.SsoUrl != null && this.ShowNoSsoMessage == false &&
                   !this.ShowTargetAllocationOptions;
        }

        /// <summary>
        /// This method handles the event triggered by Run Analysis button click.
        /// </summary>
        private void OnRunGoToDashboard()
        {
            var authSvc = IoC.Resolve<IAuthenticationServices>(AuthenticationServicesKey);

            // Offline, the no-sign-on message is shown and the button disabled through
            // CanRunGoToDashboard, and no payload is built.
            if (!authSvc.IsConnectedToInternet())
            {
                this.ShowNoSsoMessage = true;
                this.RunGoToDashboardCommand.RaiseCanExecuteChanged();
                return;
            }

            IoC.Resolve<IBehaviorTracker>(BehaviorTrackerKey).TrackFeatureEvent("TaxOptimizer/Dashboard");
            var errors = this.ValidateAllAccounts();

            // Issues are shown in a dialog, but the analysis goes ahead unless the dialog returns
            // false; a true or null result continues.
            if (errors.Count > 0 || this.PlaceHoldersExist || !this.userInputModel.IsTaxRatesValid())
            {
                // IsTaxRatesValid is negated so the dialog gets a flag that is true when the rates
                // are invalid.
                var taxOptimizerIssuesMessage = new TaxOptimizerMessage(this.buttonText, errors, this.PlaceHoldersExist, !this.userInputModel.IsTaxRatesValid(), false)
                                                    {
                                                        Owner = Application.Current.MainWindow
                                                    };

                var qWAppManager = IoC.Resolve<IQWAppManager>(AppManagerKey);
                // The dialog handle is registered with the host app and the main window dimmed
                // while it is shown; both are undone after ShowDialog returns, in reverse order.
                qWAppManager.SetManagedChildWindow(new WindowInteropHelper(taxOptimizerIssuesMessage).EnsureHandle());
                qWAppManager.DimWindow(false);

                // ShowDialog blocks until the dialog closes, so the undim and unregister steps
                // always follow it, on both the cancel and the continue path.
                var result = taxOptimizerIssuesMessage.ShowDialog();
                qWAppManager.DimWindow(true);
                qWAppManager.SetManagedChildWindow(IntPtr.Zero);

                if (result == false)
                {
                    return;
                }
            }

            // SelectedAccounts is rebuilt from the Include flags each time, so accounts deselected
            // since the last run are not sent.
            this.userInputModel.SelectedAccounts.Clear();

            foreach (var account in this.investmentAccountModelCollection)
            {
                if (account.Include)
                {
                    this.userInputModel.SelectedAccounts.Add(account.AccountQid);
                }
            }
            var qwAppManager = IoC.Resolve<IQWAppManager>(AppManagerKey);
            qwAppManager.GenerateTaxOptimizerPayload(
                JsonConvert.SerializeObject(this.userInputModel),
                JsonConvert.SerializeObject(this.houseHoldData));
            // The analysis is sent through a session-status check with the location-analysis
            // request type, so the page handles it once the session is confirmed.
            this.taxOptimizerMainPanel.InvokeScriptForSessionStatus(InvokeType.InvokeLocationAnalysisRequest);
            this.ShowBrowser = true;
        }

        /// <summary>
        /// Goes through all account models and validates whether they are valid for running analysis or not.
        /// </summary>
        /// <returns>
        /// The <see cref="List{T}"/>.
        /// </returns>
        private List<ValidationErrorsModel> ValidateAllAccounts()
        {
            // The first two checks return at once with a single critical error; the per-account
            // checks run only when at least one account with open lots or cash is selected.
            var validationErrors = new List<ValidationErrorsModel>();
            
            // Check if any account is selected for analysis
            var accountSelected =
                this.investmentAccountModelCollection.Aggregate(false, (current, account) => current | account.Include);

            if (!accountSelected)
            {
                var noAccountSelection = new ValidationErrorsModel
                                             {
                                                IsCritical = true, 
                                                ErrorMessage = TaxOptimizer.Resources.TaxOptimizer.NoAccountsSelectedMessage
                                             };

                validationErrors.Add(noAccountSelection);
                return validationErrors;
            }

            // Check if the atleast one of the selected accounts must have open lots or cash
            var openLotsExists = false;
            foreach (var account in this.investmentAccountModelCollection)
            {
                // Only included accounts count; one included account with open lots or a cash
                // balance is enough to pass this check.
                openLotsExists |= account.Include && (account.HasOpenLots || account.HasCashBalance);
            }

            if (!openLotsExists)
            {
                var noOpenLotsSelection = new ValidationErrorsModel
                                              {
                                                  IsCritical = true,
                                                  ErrorMessage = TaxOptimizer.Resources.TaxOptimizer.NoOpenLotsErrorMessage
                                              };

                validationErrors.Add(noOpenLotsSelection);
                return validationErrors;
            }

            // Go through every account that is selected and validate if they have 
            // open lots or valid securities
            var noMatchedSecuritiesAccountCount = this.investmentAccountModelCollection.Where(account => account.Include).
                Count(
                    account => account.Balance < 0 || Math.Abs(account.Balance) <= 0 || !account.AreThereValidSecurities);

            // True only when every included account fails the test above, for example 3 included
            // accounts of which 3 fail; with 3 included and 2 failing it is false. Each account
            // gets this flag when it builds its own validation error.
            var allSelectedAccountsInvalid =
                this.investmentAccountModelCollection.Where(account => account.Include).Count() ==
                noMatchedSecuritiesAccountCount;

            foreach (var account in this.investmentAccountModelCollection)
            {
                var validationError = account.GetValidationErrors(allSelectedAccountsInvalid);
                
                if (validationError != null)
                {
                    validationErrors.Add(validationError);
                }
            }

            return validationErrors;
        }

        /// <summary>
        /// This method handles the event triggered when account models info changes.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnAccountsInfoChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Marks the selection for saving; the SelectedTabIndex setter writes it out on the
            // next tab change.
            this.refreshNeeded = true;
            this.RaisePropertyChanged(() => this.SelectAll);

            //// To refresh place holder accounts section we have to reset source
            this.listViewSource.Source = null;
            this.RaisePropertyChanged(() => this.AvailableAccounts);
        }

        /// <summary>
        /// Opens up Q2007 help for place holders.
        /// </summary>
        private void OnLearnMoreAboutPlaceHolders()
        {
            var appManager = IoC.Resolve<IQWAppManager>(AppManagerKey);
            appManager.DoQuickenHelp(IntPtr.Zero, 56050);
        }

        /// <summary>
        /// Handle to resolve all placeholders command.
        /// </summary>
        private void OnResolveAllPlaceHolders()
        {
            IoC.Resolve<IBehaviorTracker>(BehaviorTrackerKey).TrackFeatureEvent("TaxOptimizer/ResolveAllPlaceholders");
            var appManager = IoC.Resolve<IQWAppManager>(AppManagerKey);

            // Q2007 menu option is supposed to open up resolve all placeholders window
            appManager.DoQuickenMenu(IntPtr.Zero, 7171);
        }

        /// <summary>
        /// This method sets the subscription.
        /// </summary>
        /// <param name="subscription">
        /// The subscription.
        /// </param>
        /// <param name="status">
        /// The status.
        /// </param>
        public void SetSubscription(string subscription, string status)
        {
            // The page reports the subscription here, which also ends the busy state set when
            // sign-on started.
            this.IsBusy = false;
            this.buttonText = TaxOptimizer.Resources.TaxOptimizer.TaxOptimizerDashboardText;

            // Only the exact strings Active and Inactive change the purchased flag; any other
            // status leaves it as it was.
            if (status == "Active")
            { 
                IoC.Resolve<IBehaviorTracker>(BehaviorTrackerKey).TrackFeatureEvent("TaxOptimizer/Active");
                IoC.Resolve<IQWAppManager>(AppManagerKey).SetTaxOptimizerAsPurchased(true);
            }
            else if (status == "Inactive")
            {
                IoC.Resolve<IBehaviorTracker>(BehaviorTrackerKey).TrackFeatureEvent("TaxOptimizer/Inactive");
                IoC.Resolve<IQWAppManager>(AppManagerKey).SetTaxOptimizerAsPurchased(false);
            }

            // Any value other than Subscribed is tracked as a trial.
            if (subscription == "Subscribed")
            {
                IoC.Resolve<IBehaviorTracker>(BehaviorTrackerKey).TrackFeatureEvent("TaxOptimizer/Subscribed");
            }
            else
            {
                IoC.Resolve<IBehaviorTracker>(BehaviorTrackerKey).TrackFeatureEvent("TaxOptimizer/Trial");
            }

            this.RunAnalysisButtonText = this.buttonText;
        }

        /// <summary>
        /// Initialize allocation tabel data.
        /// </summary>
        private void InitializeAllocationTabelData()
        {
            // Each row holds the actual, target and difference as percent strings with two
            // decimals, for example actual 0.4 and target 0.35 give 40.00%, 35.00% and 5.00%.
            this.AssetAllocation = new ObservableCollection<AssetAllocationData>
                                       {
                                           new AssetAllocationData
                                               {
                                                   AssetAllocationName = TaxOptimizer.Resources.TaxOptimizer.DomesticBondsText,

                                                   ActualAllocation = string.Format("{0:F}%", this.ActualDomesticBond * 100),

                                                   TargetAllocation = string.Format("{0:F}%", this.TargetDomesticBond * 100),

                                                   DifferenceInAllocation = string.Format(
                                                       "{0:F}%", (this.ActualDomesticBond - this.TargetDomesticBond) * 100),

                                                   AssetAllocationBrush =
                                                       new SolidColorBrush(
                                                           (Color)ColorConverter.ConvertFromString("#99CAE9")),
                                               },
                                           new AssetAllocationData
                                               {
                                                   AssetAllocationName = TaxOptimizer.Resources.TaxOptimizer.LargeCapStocksText,

                                                   ActualAllocation = string.Format("{0:F}%", this.ActualLargeCap * 100),

                                                   TargetAllocation = string.Format("{0:F}%", this.TargetLargeCap * 100),

                                                   DifferenceInAllocation = string.Format(
                                                       "{0:F}%", (this.ActualLargeCap - this.TargetLargeCap) * 100),

                                                   AssetAllocationBrush =
                                                       new SolidColorBrush(
                                                           (Color)ColorConverter.ConvertFromString("#DEC357")),
                                               },
                                           new AssetAllocationData
                                               {
                                                   AssetAllocationName = TaxOptimizer.Resources.TaxOptimizer.SmallCapStocksText,

                                                   ActualAllocation = string.Format("{0:F}%", this.ActualSmallCap * 100),

                                                   TargetAllocation = string.Format("{0:F}%", this.TargetSmallCap * 100),

                                                   DifferenceInAllocation = string.Format(
                                                       "{0:F}%", (this.ActualSmallCap - this.TargetSmallCap) * 100),

                                                   AssetAllocationBrush =
                                                       new SolidColorBrush(
                                                           (Color)ColorConverter.ConvertFromString("#FF5800")),
                                               },
                                           new AssetAllocationData
                                               {
                                                   AssetAllocationName = TaxOptimizer.Resources.TaxOptimizer.GlobalBondsText,

                                                   ActualAllocation = string.Format("{0:F}%", this.ActualGlobalBonds * 100),

                                                   TargetAllocation = string.Format("{0:F}%", this.TargetGlobalBonds * 100),

                                                   DifferenceInAllocation = string.Format(
                                                       "{0:F}%", (this.ActualGlobalBonds - this.TargetGlobalBonds) * 100),

                                                   AssetAllocationBrush =
                                                       new SolidColorBrush(
                                                           (Color)ColorConverter.ConvertFromString("#00A8B4")),
                                               },
                                           new AssetAllocationData
                                               {
                                                   AssetAllocationName = TaxOptimizer.Resources.TaxOptimizer.InternationalStocksText,

                                                   ActualAllocation = string.Format("{0:F}%", this.ActualInternational * 100),

                                                   TargetAllocation = string.Format("{0:F}%", this.TargetInternational * 100),

                                                   DifferenceInAllocation = string.Format(
                                                       "{0:F}%", (this.ActualInternational - this.TargetInternational) * 100),

                                                   AssetAllocationBrush =
                                                       new SolidColorBrush(
                                                           (Color)ColorConverter.ConvertFromString("#CD682D")),
                                               },
                                           new AssetAllocationData
                                               {
                                                   AssetAllocationName = TaxOptimizer.Resources.TaxOptimizer.OthersText,

                                                   ActualAllocation = string.Format("{0:F}%", this.ActualOthers * 100),

                                                   TargetAllocation = string.Format("{0:F}%", this.TargetOthers * 100),

                                                   DifferenceInAllocation = string.Format(
                                                       "{0:F}%", (this.ActualOthers - this.TargetOthers) * 100),

                                                   AssetAllocationBrush =
                                                       new SolidColorBrush(
                                                           (Color)ColorConverter.ConvertFromString("#66AFDF")),
                                               },
                                           new AssetAllocationData
                                               {
                                                   AssetAllocationName = TaxOptimizer.Resources.TaxOptimizer.CashText,

                                                   ActualAllocation = string.Format("{0:F}%", this.ActualCash * 100),

                                                   TargetAllocation = string.Format("{0:F}%", this.TargetCash * 100),

                                                   DifferenceInAllocation = string.Format(
                                                       "{0:F}%", (this.ActualCash - this.TargetCash) * 100),

                                                   AssetAllocationBrush =
                                                       new SolidColorBrush(
                                                           (Color)ColorConverter.ConvertFromString("#FECB00")),
                                               },
                                           new AssetAllocationData
                                               {
                                                   AssetAllocationName = TaxOptimizer.Resources.TaxOptimizer.UnclassifiedText,

                                                   ActualAllocation = string.Format("{0:F}%", this.ActualUnclassified * 100),

                                                   TargetAllocation = string.Format("{0:F}%", this.TargetUnclassified * 100),

                                                   DifferenceInAllocation = string.Empty,

                                                   AssetAllocationBrush =
                                                       new SolidColorBrush(
                                                           (Color)ColorConverter.ConvertFromString("#5C9123")),
                                               }
                                       };
        }
        
        /// <summary>
        /// Handles the CollectionChanged event on Account Models and subscribe for collection changed for new models.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnAccountModelCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only accounts flagged NewlyAdded are hooked, and the flag is cleared, so an account
            // already subscribed in the constructor or in an earlier call is not subscribed twice.
            foreach (var account in
                this.investmentAccountModelCollection.Where(account => account.NewlyAdded))
            {
                account.NewlyAdded = false;
                account.CollectionChanged += this.OnAccountsInfoChanged;
            }

            // Order matters: household data is reloaded before the allocation table is rebuilt,
            // because the table reads the Actual and Target values when it is built.
            this.refreshNeeded = true;
            this.RePopulateTargetAnalysisData();
            this.InitializeAllocationTabelData();
            this.RaisePropertyChanged(() => this.SelectAll);
            // AssetAllocation is an auto-property with no change notice, so the new collection
            // reaches the view only through this explicit raise.
            this.RaisePropertyChanged(() => this.AssetAllocation);
            this.RaisePropertyChanged(() => this.PlaceHoldersExist);
        }

        /// <summary>
        /// This method repopulates target analysis data whenever include file changes.
        /// </summary>
        private void RePopulateTargetAnalysisData()
        {
            // The household data is read again from the shared helper because that instance may
            // have been replaced; without this, bindings would keep showing the old object's
            // values.
            this.houseHoldData = TaxOptimizerHelper.Instance.InvestmentAccountsData.HouseHoldData;
            this.RaisePropertyChanged(() => this.ActualUnclassified);
            this.RaisePropertyChanged(() => this.ActualCash);
            this.RaisePropertyChanged(() => this.ActualOthers);
            this.RaisePropertyChanged(() => this.ActualInternational);
            this.RaisePropertyChanged(() => this.ActualGlobalBonds);
            this.RaisePropertyChanged(() => this.ActualSmallCap);
            this.RaisePropertyChanged(() => this.ActualLargeCap);
            this.RaisePropertyChanged(() => this.ActualDomesticBond);
            this.RaisePropertyChanged(() => this.TargetUnclassified);
            this.RaisePropertyChanged(() => this.TargetCash);
            this.RaisePropertyChanged(() => this.TargetOthers);
            this.RaisePropertyChanged(() => this.TargetInternational);
            this.RaisePropertyChanged(() => this.TargetGlobalBonds);
            this.RaisePropertyChanged(() => this.TargetSmallCap);
            this.RaisePropertyChanged(() => this.TargetLargeCap);
            this.RaisePropertyChanged(() => this.TargetDomesticBond);

            this.RaisePropertyChanged(() => this.ActualCashTooltip);
            this.RaisePropertyChanged(() => this.ActualDomesticBondTooltip);
            this.RaisePropertyChanged(() => this.ActualGlobalBondsTooltip);
            this.RaisePropertyChanged(() => this.ActualInternationalTooltip);
            this.RaisePropertyChanged(() => this.ActualLargeCapTooltip);
            this.RaisePropertyChanged(() => this.ActualSmallCapTooltip);
            this.RaisePropertyChanged(() => this.ActualOthersTooltip);
            this.RaisePropertyChanged(() => this.ActualUnclassifiedTooltip);

            this.RaisePropertyChanged(() => this.TargetCashTooltip);
            this.RaisePropertyChanged(() => this.TargetDomesticBondTooltip);
            this.RaisePropertyChanged(() => this.TargetGlobalBondsTooltip);
            this.RaisePropertyChanged(() => this.TargetInternationalTooltip);
            this.RaisePropertyChanged(() => this.TargetLargeCapTooltip);
            this.RaisePropertyChanged(() => this.TargetSmallCapTooltip);
            this.RaisePropertyChanged(() => this.TargetOthersTooltip);
            this.RaisePropertyChanged(() => this.TargetUnclassifiedTooltip);
            this.RaisePropertyChanged(() => this.TotalAmount);

            this.RaisePropertyChanged(() => this.NoActualAssetAllocations);
            this.RaisePropertyChanged(() => this.TargetAllocationIsUnclassified);
            this.RaisePropertyChanged(() => this.ShowTargetAllocationOptions);
            this.RunGoToDashboardCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// This method handles the event triggered by the reinitiate Sso timer.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnReinitiateSsoTimerElapsed(object sender, EventArgs e)
        {
            // Every 30 minutes the page is asked for its session status with no follow-up request;
            // the page can then raise StartSsoEventHandler to sign on again.
            this.taxOptimizerMainPanel.InvokeScriptForSessionStatus(InvokeType.None);
        }

        /// <summary>
        /// This method handles the event triggered by the web browser when the main panel requests for sso.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnStartSsoEventHandler(object sender, EventArgs e)
        {
            // The panel raises this event with BeginInvoke, so it runs on a thread-pool thread
            // where an exception would be lost; hence the URL is parsed without throwing.
            this.IsReconnecting = true;
            var result = this.authenticationServices.SingleSignOnForTaxOptimizer();
            // On a blank or malformed result the old SsoUrl is kept, and polling restarts in either case.
            Uri uri;
            if (Uri.TryCreate(result, UriKind.Absolute, out uri))
            {
                this.SsoUrl = uri;
            }

            // Restarting the poll lets OnQueryTimerElapsed clear IsReconnecting once the page
            // answers again.
            this.updateTimer.Start();
        }
    }
}
