namespace Intuit.VALRENO.BillPay.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Net;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using Intuit.VALRENO.BillPay.Helper;
    using Intuit.VALRENO.BillPay.Models;
    using Intuit.VALRENO.BillPay.Resource;
    using Intuit.VALRENO.BillPay.RestClient;
    using Intuit.VALRENO.BillPay.Views;
    using Intuit.Dalvevik.Quicken.Interface;
    using Intuit.Dalvevik.Quicken.Interface.Commanding;
    using Intuit.Dalvevik.Quicken.Interface.ErrorReport;

    /// <summary>
    ///   ViewModel for Biller search page
    /// </summary>
    internal class BillersSearchPageVm : BillPayPageNavigationVm
    {
        /// <summary>
        /// Current search text. Every assignment through SearchBiller restarts the debounce timer,
        /// including the one made in the constructor.
        /// </summary>
        private string searchBiller;
        private string searchBillerText;
        private string setUpYourBillsTextInSearchFlow;
        private readonly BillPayRestClientService restClient;
        // QID of the Reminder page from which we come in Biller Search Page.
        private readonly uint reminderQid;
        /// <summary>
        /// Debounce timer. It fires 500 ms after the last change to SearchBiller and then runs the
        /// search once. DispatcherTimer ticks on the UI thread, so the search and the collection
        /// updates run there too.
        /// </summary>
        private readonly DispatcherTimer queryTimer = new DispatcherTimer();
        /// <summary>
        /// Set only while the unfiltered list is loading. It caps PopulateAvailableBillersList at
        /// 15 entries, and that method clears it again.
        /// </summary>
        private bool openQuery;
        /// <summary>
        /// Set while the unfiltered list is being downloaded on the background thread.
        /// </summary>
        private bool downloadInProgress;
        private string errorMessageText;

        public BillersSearchPageVm(uint reminderQid)
        {
            TrackEvent("SearchBillerPage/Launched");
            AddSelectedBillerCommand = new DelegateCommand<object>(this.OnAddSelectedBillerExecuted);
            this.AvailableBillers = new ObservableCollection<StaticBillerDetail>();
            this.reminderQid = reminderQid;
            ReminderToBillerSearchFlow = false; // By basic assumption this is not a flow from reminder to Search Page, so value false.

            // Adding default values to display search results and ADD messages incase no search stuff is done.
            AddANewBillerText = BillPayResource.AddASearchedBillerText;
            AddASearchedBillerText = BillPayResource.AddANewBillerSearchText;
            this.queryTimer.Interval = TimeSpan.FromMilliseconds(500);
            this.queryTimer.Tick += this.QueryTimerElapsed;
            this.restClient = new BillPayRestClientService();
 
            // To check if coming from reminder page.
            if (!string.IsNullOrEmpty(BillPayHelper.Instance.BillerToSearch))
            {
                // Stays busy until the timer fires the search for the biller handed over by the
                // reminder page. No download is started on this path.
                IsBusy = true;
              SearchBiller = BillPayHelper.Instance.BillerToSearch;
                ReminderToBillerSearchFlow = true;
            }
            else
            {
                this.SearchBillerText = BillPayResource.PopulatBillersHeaderText;
                this.DownloadAndPopulateStaticBillersList();
            }

            // Formatted after the if/else, so in the reminder flow it includes the preset biller
            // name. Otherwise SearchBiller is still null and string.Format puts an empty string in
            // its place.
            setUpYourBillsTextInSearchFlow = string.Format(
                BillPayResource.SetUpYourBillsTextInSearchFlow,
                this.SearchBiller);
        }

        public bool ReminderToBillerSearchFlow 
        { 
            get; 
            set; 
        }

        public ObservableCollection<StaticBillerDetail> AvailableBillers 
        { 
            get; 
            set; 
        }
        public string AddASearchedBillerText 
        { 
            get; 
            set; 
        }
        public string AddANewBillerText 
        { 
            get; 
            set; 
        }

        public string SearchBiller
        {
            get
            {
                return this.searchBiller;
            }

            set
            {
                this.searchBiller = value;
                this.RaisePropertyChanged(() => this.SearchBiller);
                // Stop then Start resets the interval, so typing within 500 ms keeps pushing the
                // search back. Only a pause in typing reaches QueryTimerElapsed.
                if (this.queryTimer.IsEnabled)
                {
                    this.queryTimer.Stop();
                    this.queryTimer.Start();
                }
                else
                {
                    this.queryTimer.Start();
                }
            }
        }

        public string SearchBillerText
        {
            get { return this.searchBillerText; }
            set
            {
                this.searchBillerText = value;
                this.RaisePropertyChanged(() => this.SearchBillerText);
                // Any header change wipes the shown error. Because of this, the no-results branch
                // sets SearchBillerText before ErrorMessageText and never after it.
                this.ErrorMessageText = "";
            }
        }

        public string ErrorMessageText
        {
            get
            {
                return this.errorMessageText;
            }

            set
            {
                this.errorMessageText = value;
                this.RaisePropertyChanged(() => this.ErrorMessageText);
            }
        }

        public string SetUpYourBillsTextInSearchFlow
        {
            get
            {
                return setUpYourBillsTextInSearchFlow;
            }

            set
            {
                setUpYourBillsTextInSearchFlow = value;
                this.RaisePropertyChanged(() => this.SetUpYourBillsTextInSearchFlow);
            }
        }

        public bool ShowBackButton
        {
            get
            {
                return this.PreviousPage != null;
            }
        }

        public string SetUpYourBillsText
        {
            get
            {
                // When there is no previous page, the || short-circuits before PreviousPage is
                // dereferenced. The type is matched by its simple name only.
                if (!this.ShowBackButton || this.PreviousPage.GetType().Name.Equals("GetStartedPage"))
                {
                    return BillPayResource.SetUpYourBillsText2;
                }

                return BillPayResource.SetUpYourBillsText1;
            }
        }

        public bool ShowAddNewStaticBiller 
        { 
            get; 
            set; 
        }
        public StaticBillerDetail StaticBillerItem 
        { 
            get; 
            set; 
        }
        public DelegateCommand<object> AddSelectedBillerCommand 
        { 
            get; 
            set; 
        }

        /// <summary>
        /// Handle when user presses Add for a selected biller
        /// </summary>
        /// <param name="obj">StaticBillerDetail object</param>
        private void OnAddSelectedBillerExecuted(object obj)
        {
            // obj is the bound command parameter. If it is not a StaticBillerDetail, the setup
            // page receives null.
            MainModalWindow.Content = new BillerSetupPage(this.MainModalWindow, this.CurrentPage, obj as StaticBillerDetail, this.reminderQid);
        }

        /// <summary>
        /// Runs on a BackgroundWorker thread. It only fills the shared static list and sets the
        /// error; binding happens in OnStaticBillerDownloaded back on the UI thread.
        /// </summary>
        private void OnDownloadStaticBiller(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            this.ErrorMessage = "";
            if (!restClient.PopulateStaticBillersList(out this.errorMessage))
            {
              // These three codes are passed through unchanged. Any other failure is replaced by
              // the generic fetch-failed text. The raw code is logged either way.
              if (errorMessage != WebExceptionStatus.ConnectFailure.ToString() && errorMessage != "IntuitIdTokenNotAvailable" && errorMessage != "BPS0057_ERROR_CODE_ERROR")
                {
                    this.ErrorMessage = BillPayResource.FetchingBillersFailed;
                }
                else
                {
                    this.ErrorMessage = errorMessage;
                }

                this.LogData(errorMessage, logType.logError);
            }
        }

        private void DownloadAndPopulateStaticBillersList()
        {
            this.openQuery = true;
            var downloadStaticBiller = new BackgroundWorker();
            downloadStaticBiller.DoWork += this.OnDownloadStaticBiller;
            downloadStaticBiller.RunWorkerCompleted += this.OnStaticBillerDownloaded;
            IsBusy = true;
            this.downloadInProgress = true;
            downloadStaticBiller.RunWorkerAsync();
        }

        private void OnStaticBillerDownloaded(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after the background work ends, so adding to the bound
            // collection here happens on the thread that owns it.
            this.downloadInProgress = false;
            if (!string.IsNullOrWhiteSpace(this.SearchBiller))
            {
                // A search was entered meanwhile; the pending timer runs it now.
                this.openQuery = false;
                IsBusy = false;
                return;
            }

            this.PopulateAvailableBillersList();
            IsBusy = false;
        }

        private void PopulateAvailableBillersList()
        {
            int billersCount = 0;
            int billerIndex = 0;

            const string noStaticBillerId = "0";

            // If the helper reports the error as shown (returns true), the list is left as it is
            // and openQuery stays set.
            if (Utility.Utility.ShowErrorMessageOrIWillContinue(this.ErrorMessage, MainModalWindow, noStaticBillerId))
            {
                return;
            }
            List<StaticBillerDetail> searchResultBillerList = BillPayHelper.Instance.StaticBillerItemList;
            foreach (StaticBillerDetail item in searchResultBillerList)
            {
                // Only entries with a linked id are shown. Entries without one are skipped and do
                // not count toward the 15 cap.
                if (!string.IsNullOrEmpty(item.OptionalLinkedStaticBillerId))
                {
                    // A biller listed next to an entry with the same id is shown with its modal name
                    if (billerIndex > 0 && searchResultBillerList[billerIndex - 1].StaticBillerId == item.StaticBillerId)
                    {
                        // Neighbouring entries with the same StaticBillerId get the modal display
                        // name so they can be told apart. Only direct neighbours are compared, so
                        // duplicates must sit next to each other in the list.
                        item.DisplayName = item.DisplayNameWithModal;
                    }
                    else if (billerIndex + 1 < searchResultBillerList.Count && searchResultBillerList[billerIndex + 1].StaticBillerId == item.StaticBillerId)
                    {
                        item.DisplayName = item.DisplayNameWithModal;
                    }

                    AvailableBillers.Add(item);
                    billersCount++;
                }

                // The cap applies only to the unfiltered download. Search results are added in
                // full.
                if (this.openQuery && (billersCount >= 15))
                {
                    break;
                }

                // Not incremented on the break, but the loop ends then anyway. On every other pass
                // it tracks the position of item for the neighbour checks.
                billerIndex++;
            }

            this.openQuery = false;
            this.RaisePropertyChanged(() => this.AvailableBillers);
        }

        private void QueryTimerElapsed(object sender, EventArgs e)
        {
            // The timer keeps ticking, so the search runs once the download has finished.
            if (this.downloadInProgress)
            {
                return;
            }

            this.StartBillerSearching();
        }

        private void StartBillerSearching()
        {
            // Stopped first so this search runs once per pause, not every 500 ms.
            this.queryTimer.Stop();

            // Resetting Error Message from R-T service to String.Empty on every http request
            ErrorMessage = "";

            // Showing the Progress Bar
            IsBusy = true;

            // To Search for all billers in static servive when there is no search criteria entered
            if (string.IsNullOrWhiteSpace(this.SearchBiller))
            {
                AddANewBillerText = BillPayResource.AddASearchedBillerText;
                AddASearchedBillerText= BillPayResource.AddANewBillerSearchText;
                SearchBillerText = BillPayResource.PopulatBillersHeaderText;
                // Cleared before the download starts. The download refills the list when it
                // completes.
                AvailableBillers.Clear();
                // This path returns before the download finishes, so the IsBusy = false at the end
                // of this method hides the progress bar early. OnStaticBillerDownloaded clears it
                // again later.
                this.DownloadAndPopulateStaticBillersList();
            }
            else
            {
                TrackEvent("SearchBillerPage/Searching");

                // Performing Search for static Billers through RT
                AddANewBillerText = string.Format(BillPayResource.SearchBillerHeaderText, SearchBiller);
                // A single space, not empty, so this text still counts as set.
                AddASearchedBillerText = " ";
                SearchBillerText = string.Format(BillPayResource.SearchBillerHeaderText, this.SearchBiller);
                // A synchronous call on the UI thread. The page does not respond until the service
                // answers.
                this.restClient.SearchForStaticBiller(this.SearchBiller, out this.errorMessage);
                // The out parameter writes the backing field directly. This assignment raises
                // change notification through the ErrorMessage property.
                this.ErrorMessage = this.errorMessage;

                // Every time this.AvailableBillers is appended since there may be slow responses from HTTP calls
                // There may be a case that the first HTTP might be a slower response
                // and the second the faster response causing wrong display data
                // So clearing the billers before binding the new http response every time
                // This block of code relates to the previous header message for Add NEW Biller messages
                this.AvailableBillers.Clear();
                this.PopulateAvailableBillersList();
                // An empty result covers both "no matches" and a failed request. A service error
                // is appended below so it can still be seen.
                if (this.AvailableBillers.Count == 0)
                {
                    // Cleared before ErrorMessageText is set, because setting SearchBillerText
                    // would wipe the error message.
                    SearchBillerText = "";
                    this.ErrorMessageText = string.Format(
						BillPayResource.NoSearchResultsText,
                       SearchBiller);
                    if (!string.IsNullOrWhiteSpace(ErrorMessage))
                    {
                        // Appending Metadata or Error from RT to message for debugging
                        this.ErrorMessageText = string.Concat(
                         ErrorMessageText,
                            " Additional Error :",
							ErrorMessage);
                    }

                    this.LogData(BillPayResource.NoSearchResultsText, logType.logError);
                }
            }
            
            // Search Stops here after every RT Response or if there is no Search Criteria entered
            this.RaisePropertyChanged(() => this.AddANewBillerText);
            this.RaisePropertyChanged(() => this.AddASearchedBillerText);

            // Hiding Progress Bar After RT Response or if No search criteria entered.
            IsBusy = false;
        }

        protected override void OnNavigateForwardExecuted()
        {
            TrackEvent("SearchBillerPage/Closed");
            MainModalWindow.Close();
        }

        protected override void OnNavigateBackExecuted()
        {
            TrackEvent("SearchBillerPage/NavigateBack");
            MainModalWindow.Content = PreviousPage;
            // A dereference without a null check. This assumes Back is only offered when
            // PreviousPage is set, as ShowBackButton indicates.
            if (PreviousPage.GetType().Name.Equals("GetStartedPage"))
            {
                MainModalWindow.Title = "Link Bill";
            }
        }
    }
}
