/*
 * Runs a symbol search dialog with a delay between typing and searching. Each change to
 * UserQueryString restarts a timer; when the timer ticks, the view model sends a blocking HTTP GET
 * to one of two lookup services and fills observable collections that the view binds to. Simple
 * mode flattens a single reply into QueryResults. Advanced mode is chosen in the constructor from
 * a country check or by the more-results link; it asks for one issue type per request, fills one
 * of four per-tab collections and queries again whenever the tab changes. Each selection-index
 * setter re-evaluates NextCommand. The Next, Cancel and AddManual commands store a
 * semicolon-separated result string and close the window, and the caller reads that string
 * afterwards through GetUserSelection.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using InsideQuicken;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface.Commanding;
using Newtonsoft.Json;
using QuickenInteropNS;
using System.Linq;
using System.Collections.Generic;


namespace UseCases.SymbolLookup
{

    /// <summary>
    /// The useAdvancedQuery flag decides which set is live: QueryResults with
    /// SimpleQuerySelectionIndex, or the four tab collections with their own selection indices and
    /// headers. The inactive set is left as it was.
    /// </summary>
    public class SymbolLookupViewModel : ViewModelBase
    {
        #region private fields

        #region constants
        private const string SimpleQueryUrl = "http://investing.finance.example/public/resources/asp/getSymbols.asp";
        private const string AdvancedQueryUrl = "http://investing.finance.example/public/resources/buffer/SymbolLookup.load.2.asp?";
        #endregion

        #region private field members

        /// <summary>
        /// Shared delay timer: the UserQueryString setter restarts it, and QueryTimerElapsed stops
        /// it before querying, so each pause in typing produces at most one request.
        /// </summary>
        private readonly DispatcherTimer queryTimer = new DispatcherTimer();

        private bool showAddManualOption;

        private bool showMoreResultsOption;

        private string userQueryString;

        /// <summary>
        /// Formatted as the third field of every selection string; it is only ever assigned false
        /// in this class, so that field reads "False".
        /// </summary>
        private bool bAddToWatchList;

        private bool showSimpleResults;

        private bool showAdvancedResults;

        private bool showNoResultsMessage;

        private bool queryInProgress;

        /// <summary>
        /// Each selection index uses -1 to mean no row is selected, and CanExecuteNextCommand and
        /// ExecuteNextCommand treat it that way.
        /// </summary>
        private int simpleQuerySelectionIndex;

        private int advancedTabSelectionIndex;

        private int stockResultsSelectionIndex;

        private int mfResultsSelectionIndex;

        private int etfResultsSelectionIndex;

        private int indexResultsSelectionIndex;

        /// <summary>
        /// Tab headers stay empty until the first advanced reply supplies the per-type counts.
        /// </summary>
        private string stockTabHeaderName;

        private string mfTabHeaderName;

        private string etfTabHeaderName;

        private string indexTabHeaderName;

        // Indicate which stock was selected
        private string userSelection;

        /// <summary>
        /// Set in the constructor from the country check and set to true by the more-results link;
        /// no code here sets it back to false.
        /// </summary>
        private bool useAdvancedQuery;

        private string resultErrorMessage;

        #endregion

        #endregion

        #region public method

        /// <summary>
        /// Simple-mode results; the view's SimpleQuerySelectionIndex indexes into this collection.
        /// </summary>
        public ObservableCollection<SymbolLookupSearchResults> QueryResults { get; set; }

        public ObservableCollection<SymbolLookupSearchResults> StockResults { get; set; }

        public ObservableCollection<SymbolLookupSearchResults> MfResults { get; set; }

        public ObservableCollection<SymbolLookupSearchResults> EtfResults { get; set; }

        public ObservableCollection<SymbolLookupSearchResults> IndexResults { get; set; }

        /// <summary>
        /// Depends only on ShowAddManualOption, so a dialog built with isInSelectionMode true shows
        /// the lookup title, and any other dialog shows the add-security title.
        /// </summary>
        public string DialogTitle
        {
            get
            {
                return this.ShowAddManualOption ? "Add Security to Garmevo" : "Security symbol lookup";
            }
        }

        public string UserQueryString
        {
            get
            {
                return this.userQueryString;
            }

            set
            {
                // The field is written before the timer is restarted, so the query that runs on
                // the next tick reads the latest text.
                this.userQueryString = value;
                this.RaisePropertyChanged(() => this.UserQueryString);

                // Typing three characters 200 ms apart restarts the timer on each one, so a single
                // query runs 500 ms after the third character.
                if (this.queryTimer.IsEnabled)
                {
                    // Since the user just typed something, stop the timer,
                    // reset it, and start it
                    this.queryTimer.Stop();
                    this.queryTimer.Start();
                }
                else
                {
                    // Otherwise, start a new timer
                    this.queryTimer.Start();
                }
            }
        }

        public bool ShowNoResultsMessage
        {
            get
            {
                return this.showNoResultsMessage;
            }

            set
            {
                this.showNoResultsMessage = value;
                this.RaisePropertyChanged(() => this.ShowNoResultsMessage);
            }
        }

        public bool ShowSimpleResults
        {
            get
            {
                return this.showSimpleResults;
            }

            set
            {
                this.showSimpleResults = value;
                this.RaisePropertyChanged(() => this.ShowSimpleResults);
            }
        }

        public bool ShowAdvancedResults
        {
            get
            {
                return this.showAdvancedResults;
            }

            set
            {
                this.showAdvancedResults = value;
                this.RaisePropertyChanged(() => this.ShowAdvancedResults);
            }
        }

        public int SimpleQuerySelectionIndex
        {
            get
            {
                return this.simpleQuerySelectionIndex;
            }

            set
            {
                this.simpleQuerySelectionIndex = value;
                this.RaisePropertyChanged(() => this.SimpleQuerySelectionIndex);
                // Selection changes can enable or disable Next, so the command is told to query
                // CanExecuteNextCommand again.
                this.NextCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Set to true before a request and back to false on success, on no results and in
        /// ShowRequestFailed.
        /// </summary>
        public bool QueryInProgress
        {
            get
            {
                return this.queryInProgress;
            }

            set
            {
                this.queryInProgress = value;
                this.RaisePropertyChanged(() => this.QueryInProgress);
            }
        }

        public string ResultErrorMessage
        {
            get
            {
                return this.resultErrorMessage;
            }

            set
            {
                this.resultErrorMessage = value;
                this.RaisePropertyChanged(() => this.ResultErrorMessage);
            }
        }

        /// <summary>
        /// Switching tabs in advanced mode starts a new request for that tab's issue type. There is
        /// no equality check, so assigning the same index still starts a query.
        /// </summary>
        public int AdvancedTabSelectionIndex
        {
            get
            {
                return this.advancedTabSelectionIndex;
            }

            set
            {
                this.advancedTabSelectionIndex = value;
                this.RaisePropertyChanged(() => this.AdvancedTabSelectionIndex);
                this.NextCommand.RaiseCanExecuteChanged();

                // The field is assigned before this check, so FireAdvancedQuery picks its issue
                // type from the new tab.
                if (true == this.useAdvancedQuery)
                {
                    this.FireAdvancedQuery();
                }
            }
        }

        public int StockResultsSelectionIndex
        {
            get
            {
                return this.stockResultsSelectionIndex;
            }

            set
            {
                this.stockResultsSelectionIndex = value;
                this.RaisePropertyChanged(() => this.StockResultsSelectionIndex);
                this.NextCommand.RaiseCanExecuteChanged();
            }
        }

        public int MfResultsSelectionIndex
        {
            get
            {
                return this.mfResultsSelectionIndex;
            }

            set
            {
                this.mfResultsSelectionIndex = value;
                this.RaisePropertyChanged(() => this.MfResultsSelectionIndex);
                this.NextCommand.RaiseCanExecuteChanged();
            }
        }

        public int EtfResultsSelectionIndex
        {
            get
            {
                return this.etfResultsSelectionIndex;
            }

            set
            {
                this.etfResultsSelectionIndex = value;
                this.RaisePropertyChanged(() => this.EtfResultsSelectionIndex);
                this.NextCommand.RaiseCanExecuteChanged();
            }
        }

        public int IndexResultsSelectionIndex
        {
            get
            {
                return this.indexResultsSelectionIndex;
            }

            set
            {
                this.indexResultsSelectionIndex = value;
                this.RaisePropertyChanged(() => this.IndexResultsSelectionIndex);
                this.NextCommand.RaiseCanExecuteChanged();
            }
        }

        public string StockTabHeaderName
        {
            get
            {
                return this.stockTabHeaderName;
            }

            set
            {
                this.stockTabHeaderName = value;
                this.RaisePropertyChanged(() => this.StockTabHeaderName);
            }
        }

        public string MfTabHeaderName
        {
            get
            {
                return this.mfTabHeaderName;
            }

            set
            {
                this.mfTabHeaderName = value;
                this.RaisePropertyChanged(() => this.MfTabHeaderName);
            }
        }

        public string EtfTabHeaderName
        {
            get
            {
                return this.etfTabHeaderName;
            }

            set
            {
                this.etfTabHeaderName = value;
                this.RaisePropertyChanged(() => this.EtfTabHeaderName);
            }
        }

        public string IndexTabHeaderName
        {
            get
            {
                return this.indexTabHeaderName;
            }

            set
            {
                this.indexTabHeaderName = value;
                this.RaisePropertyChanged(() => this.IndexTabHeaderName);
            }
        }

        /// <summary>
        /// The constructor sets this to the inverse of isInSelectionMode; DialogTitle and
        /// NextButtonContent are derived from it.
        /// </summary>
        public bool ShowAddManualOption
        {
            get
            {
                return this.showAddManualOption;
            }

            set
            {
                this.showAddManualOption = value;
                this.RaisePropertyChanged(() => this.ShowAddManualOption);
            }
        }

        public bool ShowMoreResultsOption
        {
            get
            {
                return this.showMoreResultsOption;
            }

            set
            {
                this.showMoreResultsOption = value;
                this.RaisePropertyChanged(() => this.ShowMoreResultsOption);
            }
        }

        /// <summary>
        /// The button reads "Next" in add mode and "Select" in selection mode.
        /// </summary>
        public string NextButtonContent
        {
            get
            {
                return this.ShowAddManualOption ? "Next" : "Select";
            }
        }

        /// <summary>
        /// Every command receives the dialog's Window as its parameter so it can close the dialog
        /// or find its handle.
        /// </summary>
        public DelegateCommand<Window> NextCommand { get; set; }

        public DelegateCommand<Window> CancelCommand { get; set; }

        public DelegateCommand<Window> HelpCommand { get; set; }

        public DelegateCommand<Window> AddManualCommand { get; set; }

        /// <summary>
        /// Bound to the link that ShowMoreResultsOption reveals after a simple query.
        /// </summary>
        public DelegateCommand MoreResultsLink { get; set; }

        public SymbolLookupViewModel(string securityName, bool isInSelectionMode = false)
        {
            // The commands are created first because the selection-index setters below call
            // NextCommand.RaiseCanExecuteChanged.
            this.NextCommand = new DelegateCommand<Window>(this.ExecuteNextCommand, this.CanExecuteNextCommand);
            this.CancelCommand = new DelegateCommand<Window>(this.ExecuteCancelCommand, this.CanExecuteCancelCommand);
            this.HelpCommand = new DelegateCommand<Window>(this.ExecuteHelpCommand);
            this.AddManualCommand = new DelegateCommand<Window>(this.ExecuteAddManualCommand);
            this.MoreResultsLink = new DelegateCommand(this.ExecuteMoreLinksCommand);

            this.ShowAddManualOption = !isInSelectionMode;
            this.QueryResults = new ObservableCollection<SymbolLookupSearchResults>();
            // useAdvancedQuery is still false at this point, so this assignment only raises
            // notifications and does not start a query.
            this.AdvancedTabSelectionIndex = -1;

            // Initialize the advanced-query lists
            this.StockResults = new ObservableCollection<SymbolLookupSearchResults>();
            this.StockResultsSelectionIndex = -1;
            this.StockTabHeaderName = "";
            this.MfResults = new ObservableCollection<SymbolLookupSearchResults>();
            this.MfResultsSelectionIndex = -1;
            this.MfTabHeaderName = "";
            this.EtfResults = new ObservableCollection<SymbolLookupSearchResults>();
            this.EtfResultsSelectionIndex = -1;
            this.EtfTabHeaderName = "";
            this.IndexResults = new ObservableCollection<SymbolLookupSearchResults>();
            this.IndexResultsSelectionIndex = -1;
            this.IndexTabHeaderName = "";

            // Assigning the initial name goes through the setter, so the timer starts and the
            // first search runs one interval later without any typing.
            this.UserQueryString = securityName;

            // Initialize
            this.SimpleQuerySelectionIndex = -1;
            this.ShowNoResultsMessage = false;

            // More results option is hidden by default
            this.ShowMoreResultsOption = false;

            // Have the timer delay the query by 500ms so it doesn't fire for every keypress
            this.queryTimer.Interval = TimeSpan.FromMilliseconds(500);
            this.queryTimer.Tick += this.QueryTimerElapsed;

            // Watchlist is off by default
            this.bAddToWatchList = false;

            InsideQuicken.QMenu qMenuDetails = new InsideQuicken.QMenu();

            // Use the advanced query for Canadian country settings
            this.useAdvancedQuery = qMenuDetails.Country_CA();

            // When the advanced mode was chosen above, this setter runs FireAdvancedQuery for the
            // stock tab right away; in simple mode it only raises notifications.
            this.AdvancedTabSelectionIndex = 0;
        }

        /// <summary>
        /// Callers read the outcome here after the dialog closes. Both a null field and the empty
        /// string set by an empty query return the cancel string.
        /// </summary>
        public string GetUserSelection()
        {
            if (false == String.IsNullOrEmpty(this.userSelection))
            {
                return this.userSelection;
            }

            // By default, we'll assume the user cancelled the operation
            return "OperationCancelled; ; ";
        }

        #endregion

        #region private methods

        /// <summary>
        /// DispatcherTimer raises Tick on its dispatcher thread, so the query and its collection
        /// updates run on that thread.
        /// </summary>
        private void QueryTimerElapsed(object sender, EventArgs e)
        {
            // Stop the timer
            this.queryTimer.Stop();
            // The mode is checked at tick time, so a switch made by the more-results link applies
            // to later typing as well.
            if (true == this.useAdvancedQuery)
            {
                this.FireAdvancedQuery();
            }
            else
            {
                this.FireSimpleQuery();
            }
        }

        /// <summary>
        /// Runs when the user asks for more results after a simple query.
        /// </summary>
        private void ExecuteMoreLinksCommand()
        {
            // Selecting this link will force advanced query to execute
            this.useAdvancedQuery = true;

            // This must come after the flag is set: only then does the AdvancedTabSelectionIndex
            // setter start the advanced query for the stock tab.
            this.AdvancedTabSelectionIndex = 0;
            this.SimpleQuerySelectionIndex = -1;
        }

        /// <summary>
        /// Builds the five-field selection string "symbol;name;watchlist;exchange;country". For
        /// example, "TSE:XYZ", "Xyz Ltd", exchange "X" and country "Y" give "XYZ;Xyz
        /// Ltd;False;X;Y".
        /// </summary>
        private void ExecuteNextCommand(object parameter)
        {
            // By default, we'll assume the user cancelled the operation
            this.userSelection = "OperationCancelled; ; ";

            // The cancel string is assigned first, so a tab index outside 0 to 3, or a tab with no
            // selected row, still closes the dialog as cancelled.
            if (true == this.useAdvancedQuery)
            {
                // Each case reads the collection and selection index of its own tab. A row is used
                // only when its index is not -1, which matches what CanExecuteNextCommand
                // required.
                switch(advancedTabSelectionIndex)
                {
                    case 0:
                        if(-1 != this.StockResultsSelectionIndex)
                        {
                            this.userSelection = string.Format("{0};{1};{2};{3};{4}", this.RemoveStockMarketEncodeForCanadaianStocks(this.StockResults[this.StockResultsSelectionIndex].Symbol), this.StockResults[this.StockResultsSelectionIndex].CompanyName, this.bAddToWatchList, this.StockResults[this.StockResultsSelectionIndex].Exchange, this.StockResults[this.StockResultsSelectionIndex].Country);
                        }
                        break;

                    case 1:
                        if(-1 != this.MfResultsSelectionIndex)
                        {
                            this.userSelection = string.Format("{0};{1};{2};{3};{4}", this.RemoveStockMarketEncodeForCanadaianStocks(this.MfResults[this.MfResultsSelectionIndex].Symbol), this.MfResults[this.MfResultsSelectionIndex].CompanyName, this.bAddToWatchList, this.MfResults[this.MfResultsSelectionIndex].Exchange, this.MfResults[this.MfResultsSelectionIndex].Country);
                        }
                        break;

                    case 2:
                        if(-1 != this.EtfResultsSelectionIndex)
                        {
                            this.userSelection = string.Format("{0};{1};{2};{3};{4}", this.RemoveStockMarketEncodeForCanadaianStocks(this.EtfResults[this.EtfResultsSelectionIndex].Symbol), this.EtfResults[this.EtfResultsSelectionIndex].CompanyName, this.bAddToWatchList, this.EtfResults[this.EtfResultsSelectionIndex].Exchange, this.EtfResults[this.EtfResultsSelectionIndex].Country);
                        }
                        break;

                    case 3:
                        if(-1 != this.IndexResultsSelectionIndex)
                        {
                            this.userSelection = string.Format("{0};{1};{2};{3};{4}", this.RemoveStockMarketEncodeForCanadaianStocks(this.IndexResults[this.IndexResultsSelectionIndex].Symbol), this.IndexResults[this.IndexResultsSelectionIndex].CompanyName, this.bAddToWatchList, this.IndexResults[this.IndexResultsSelectionIndex].Exchange, this.IndexResults[this.IndexResultsSelectionIndex].Country);
                        }
                        break;
                }
            }
            else
            {
                // Simple results fill only Symbol and CompanyName, so the exchange and country
                // fields carry whatever SymbolLookupSearchResults holds by default.
                if (-1 != this.SimpleQuerySelectionIndex)
                {
                    this.userSelection = string.Format("{0};{1};{2};{3};{4}", this.RemoveStockMarketEncodeForCanadaianStocks(this.QueryResults[this.SimpleQuerySelectionIndex].Symbol), this.QueryResults[this.SimpleQuerySelectionIndex].CompanyName, this.bAddToWatchList, this.QueryResults[this.SimpleQuerySelectionIndex].Exchange, this.QueryResults[this.SimpleQuerySelectionIndex].Country);
                }
            }

            // A parameter that is not a Window leaves the selection stored but does not close
            // anything.
            var window = parameter as Window;
            if (null != window)
            {
                window.Close();
            }
        }

        /// <summary>
        /// Removes each listed exchange tag anywhere in the text, not only at the start, by running
        /// Replace once per tag. For example, "TSE:XYZ" becomes "XYZ", and a symbol with no tag
        /// comes back unchanged.
        /// </summary>
        private string RemoveStockMarketEncodeForCanadaianStocks(string tickerSymbol)
        {
            string[] listOfStockMarketEncodeForCanadaianStocks = new string[] { "TSE:", "VSE:", "ME:", "CANOTC:", "WSE:", "MUTUAL:" };
            var newTickerSymbol = tickerSymbol;
            foreach (var stockMarketEncodeForCanadaianStocks in listOfStockMarketEncodeForCanadaianStocks)
                newTickerSymbol = newTickerSymbol.Replace(stockMarketEncodeForCanadaianStocks, "");

            return newTickerSymbol;
        }

        /// <summary>
        /// Stores the same cancel string that GetUserSelection falls back to, so a cancelled dialog
        /// and a never-completed one look the same to the caller.
        /// </summary>
        private void ExecuteCancelCommand(object parameter)
        {
            var window = parameter as Window;
            this.userSelection = "OperationCancelled; ; ";
            if (null != window)
            {
                window.Close();
            }
        }

        /// <summary>
        /// Passes the native handle of the dialog window with a fixed help id to the application's
        /// help call.
        /// </summary>
        private void ExecuteHelpCommand(object parameter)
        {
            var window = parameter as Window;
            var handle = new WindowInteropHelper(window).Handle;
            // Pop-up help
            CQWAppManager.Instance().DoQuickenHelp(handle, 56093);
        }

        /// <summary>
        /// A failed request shows the no-results message with the connection hint in place of the results.
        /// </summary>
        private void ShowRequestFailed()
        {
            // Only the flags and message change; the collections keep their contents, hidden
            // because both result panels are switched off.
            this.ResultErrorMessage = "Symbol lookup request did not succeed.\nPlease check your internet connection and try again.";
            this.QueryInProgress = false;
            this.ShowSimpleResults = false;
            this.ShowAdvancedResults = false;
            this.ShowNoResultsMessage = true;
        }

        /// <summary>
        /// Produces a two-field string, "OperationAddManually;" followed by the raw query text; for
        /// example, typing xyz gives "OperationAddManually;xyz".
        /// </summary>
        private void ExecuteAddManualCommand(object parameter)
        {
            var window = parameter as Window;
            this.userSelection = string.Format("OperationAddManually;{0}", this.userQueryString);
            if (null != window)
            {
                window.Close();
            }
        }

        /// <summary>
        /// Mirrors the switch in ExecuteNextCommand, so Next is enabled exactly when that method
        /// would find a selected row. A tab index outside 0 to 3 leaves it disabled.
        /// </summary>
        private bool CanExecuteNextCommand(object parameter)
        {
            bool canExecute = false;

            if (true == this.useAdvancedQuery)
            {
                switch(this.AdvancedTabSelectionIndex)
                {
                    case 0:
                        canExecute = (-1 != this.StockResultsSelectionIndex);
                        break;

                    case 1:
                        canExecute = (-1 != this.MfResultsSelectionIndex);
                        break;

                    case 2:
                        canExecute = (-1 != this.EtfResultsSelectionIndex);
                        break;

                    case 3:
                        canExecute = (-1 != this.IndexResultsSelectionIndex);
                        break;
                }
            }
            else
            {
                canExecute = (-1 != this.SimpleQuerySelectionIndex);
            }

            return canExecute;
        }

        /// <summary>
        /// Cancel is always available, even while a query is in progress.
        /// </summary>
        private bool CanExecuteCancelCommand(object parameter)
        {  
            return true;
        }

        /// <summary>
        /// Sends the typed text to the simple lookup service and fills QueryResults. It also sets
        /// ShowMoreResultsOption from the reply's flag.
        /// </summary>
        private void FireSimpleQuery()
        {
            // An empty query resets the simple list and hides every panel and message without
            // making any request.
            if (String.IsNullOrEmpty(UserQueryString))
            {
                QueryResults.Clear();
                SimpleQuerySelectionIndex = -1;
                userSelection = String.Empty;
                ShowSimpleResults = false;
                ShowAdvancedResults = false;
                ShowNoResultsMessage = false;
                return;
            }

            try
            {
                this.QueryInProgress = true;
                this.ShowSimpleResults = true;
                this.ShowAdvancedResults = false;
                this.ShowNoResultsMessage = false;

                // JsonConvert.ToString turns the text into a quoted JSON string literal, and
                // EscapeDataString makes it safe for the URL. For example, abc becomes "abc", then
                // %22abc%22, giving the query inputs={"q":%22abc%22}.
                var escapedQuery = Uri.EscapeDataString(JsonConvert.ToString(this.UserQueryString));
                var uriBuilder = new UriBuilder(SimpleQueryUrl)
                {
                    Query = string.Format("inputs={{\"q\":{0}}}", escapedQuery)
                };

                // GetResponse blocks until the reply arrives, and an HTTP error status surfaces as
                // a WebException that the catch below handles.
                var request = WebRequest.Create(uriBuilder.Uri);
                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    // Old results are cleared only after a response object exists; a request that
                    // throws leaves them in the collection but hidden.
                    this.QueryResults.Clear();
                    if (response == null || response.StatusCode != HttpStatusCode.OK)
                    {
                        this.ShowRequestFailed();
                        return;
                    }

                    var stream = response.GetResponseStream();
                    if (stream == null)
                    {
                        this.ShowRequestFailed();
                        return;
                    }

                    string result;
                    using (var reader = new StreamReader(stream))
                    {
                        result = reader.ReadToEnd();

                        // A reply wrapped in a callback is unwrapped. For example,
                        // symbolSearch.handleResults({...}) loses its prefix, and Remove then
                        // drops the final character, the closing parenthesis, leaving {...}.
                        if (result.StartsWith("symbolSearch"))
                        {
                            var unwrapped = result.Replace("symbolSearch.handleResults(", "");
                            result = unwrapped.Remove(unwrapped.Length - 1);
                        }
                    }

                    // A reply that is not valid JSON, or that lacks data, throws here or in the
                    // loop below, and the catch shows the connection message.
                    var simpleRoot = JsonConvert.DeserializeObject<MarkitRootObject>(result);

                    this.ShowMoreResultsOption = simpleRoot.showMoreLink;

                    // The data field is a list of lists; SelectMany flattens the groups in order,
                    // so two groups of 3 and 2 entries yield 5 rows.
                    foreach (var res in simpleRoot.data.SelectMany(res => res))
                    {
                        this.QueryResults.Add(new SymbolLookupSearchResults() 
                        {
                            Symbol = res.s,
                            CompanyName = res.n
                        });
                    }

                    // The Count is never negative, so this branch handles a reply that parsed but
                    // held no rows.
                    if (0 >= this.QueryResults.Count)
                    {
                        this.ResultErrorMessage = "No results containing your search terms were found";
                        this.QueryInProgress = false;
                        this.ShowSimpleResults = false;
                        this.ShowAdvancedResults = false;
                        this.ShowNoResultsMessage = true;
                        return;
                    }
                }
            
                // Reached only on success; the no-results and failure paths set QueryInProgress
                // themselves.
                this.QueryInProgress = false;
            }
            catch
            {
                // Any exception, whether from the network, the stream or parsing, ends the same
                // way.
                this.ShowRequestFailed();
            }
        }

        /// <summary>
        /// Requests one issue type, chosen by the current tab, from the advanced service and fills
        /// that tab's collection. The reply's counts set all four tab headers.
        /// </summary>
        private void FireAdvancedQuery()
        {
            // An empty query clears every collection and selection and hides every panel without
            // making any request.
            if (String.IsNullOrEmpty(UserQueryString))
            {
                QueryResults.Clear();
                StockResults.Clear();
                MfResults.Clear();
                EtfResults.Clear();
                IndexResults.Clear();
                SimpleQuerySelectionIndex = -1;
                StockResultsSelectionIndex = -1;
                MfResultsSelectionIndex = -1;
                EtfResultsSelectionIndex = -1;
                IndexResultsSelectionIndex = -1;
                userSelection = String.Empty;
                ShowSimpleResults = false;
                ShowAdvancedResults = false;
                ShowNoResultsMessage = false;
                return;
            }

            this.QueryInProgress = true;
            this.ShowSimpleResults = false;
            this.ShowAdvancedResults = true;
            this.ShowNoResultsMessage = false;
            this.ShowMoreResultsOption = false;
            // All four selections are reset, but only the current tab's list is cleared below; the
            // other tabs keep results from earlier queries.
            this.StockResultsSelectionIndex = -1;
            this.MfResultsSelectionIndex = -1;
            this.EtfResultsSelectionIndex = -1;
            this.IndexResultsSelectionIndex = -1;
            string issueType="EQ";
            // Tabs 0 to 3 map to EQ, MF, ETF and IN. Any other index keeps the default EQ and
            // clears no list, so rows are added to StockResults on top of what it already holds.
            switch(advancedTabSelectionIndex)
            {
                case 0:
                    issueType="EQ";  // Equity
                    this.StockResults.Clear();
                    break;
                case 1:
                    issueType="MF";  // Mutual Fund
                    this.MfResults.Clear();
                    break;
                case 2:
                    issueType="ETF"; // Exchange Traded Fund
                    this.EtfResults.Clear();
                    break;
                case 3:
                    issueType="IN";  // Index
                    this.IndexResults.Clear();                    
                    break;
            }
            var builder = new UriBuilder(AdvancedQueryUrl);
            var escapedQuery = Uri.EscapeDataString(JsonConvert.ToString(UserQueryString));
            // This produces, for example,
            // inputs={"searchStr":%22abc%22,"issueType":"MF","numRows":"10"}, which asks for at
            // most ten rows of one type.
            builder.Query = string.Format("inputs={{\"searchStr\":{0},\"issueType\":\"{1}\",\"numRows\":\"10\"}}", escapedQuery, issueType);
            var request = WebRequest.Create(builder.Uri);
            try
            {
            using (var response = request.GetResponse() as HttpWebResponse)
            {
                if (response == null || response.StatusCode != HttpStatusCode.OK)
                {
                    this.ShowRequestFailed();
                    return;
                }

                var stream = response.GetResponseStream();
                var reader = new StreamReader(stream);
                var result = reader.ReadToEnd();

                var completeRoot = JsonConvert.DeserializeObject<CompleteRootObject>(result);

                // The header counts come from the reply's issueCount, so each tab can show a total
                // even while only the current tab's rows are loaded.
                this.StockTabHeaderName = string.Format("Stocks ({0})",completeRoot.issueCount.EQ);
                this.MfTabHeaderName = string.Format("Mutual Funds ({0})",completeRoot.issueCount.MF);
                this.EtfTabHeaderName = string.Format("Etfs ({0})",completeRoot.issueCount.ETF);
                this.IndexTabHeaderName = string.Format("Indices ({0})",completeRoot.issueCount.IN);
                
                // A null resultList makes this loop throw, and the catch below then reports a
                // failed request.
                foreach (var res in completeRoot.resultList)
                {
                    SymbolLookupSearchResults searchResult = new SymbolLookupSearchResults()
                    {
                        Symbol  = res.Symbol,
                        CompanyName = res.Name,
                        Exchange = res.Exchange,
                        Country = res.Country
                    };

                    // Rows are routed by the issueType that was requested, not by each row's own
                    // IssueType field.
                    switch(issueType)
                    {                    
                        case "EQ":
                            this.StockResults.Add(searchResult);
                            break;
                        case "MF":
                            this.MfResults.Add(searchResult);
                            break;
                        case "ETF":
                            this.EtfResults.Add(searchResult);
                            break;
                        case "IN":
                            this.IndexResults.Add(searchResult);
                            break;
                    }
                }
            }
            }
            catch (Exception)
            {
                // A failed request throws here rather than answering with an error status, and so
                // does a reply that is not the expected JSON.
                this.ShowRequestFailed();
                return;
            }

            // Reached only when the request succeeded; the failure path returns before this point.
            this.QueryInProgress = false;
            // Every tab is checked, so rows left in another tab from an earlier query keep the
            // no-results message hidden.
            if(0 >= this.StockResults.Count && 0 >= this.MfResults.Count && 0 >= this.EtfResults.Count && 0 >= this.IndexResults.Count)
            {
                this.ResultErrorMessage = "No results containing your search terms were found";
                this.QueryInProgress = false;
                this.ShowSimpleResults = false;
                this.ShowAdvancedResults = false;
                this.ShowNoResultsMessage = true;
            }
        }
        #endregion
    }

    /// <summary>
    /// The shape of the simple reply. The data field holds groups of rows, and showMoreLink
    /// controls whether the more-results link is shown.
    /// </summary>
    internal class MarkitRootObject
    {
        public string query { get; set; }
        public List<List<MarkitResult>> data { get; set; }
        public bool showMoreLink { get; set; }
    }

    public class data
    {
        public List<MarkitResult> MarkitResult { get; set; }
    }

    /// <summary>
    /// Of these fields, only s and n are read here; they are copied into Symbol and CompanyName.
    /// </summary>
    public class MarkitResult
    {
        public string s { get; set; }
        public string d { get; set; }
        public int ft { get; set; }
        public string n { get; set; }
        public string c { get; set; }
        public string f { get; set; }
        public int id { get; set; }
    }

    /// <summary>
    /// One row of the advanced reply; its Symbol, Name, Exchange and Country are copied into a
    /// SymbolLookupSearchResults.
    /// </summary>
    public class CompleteResultList
    {
        public string Symbol { get; set; }
        public string Name { get; set; }
        public string Exchange { get; set; }
        public string IssueType { get; set; }
        public string Country { get; set; }
    }

    /// <summary>
    /// Per-type totals keyed by the same codes that FireAdvancedQuery sends as issueType; only EQ,
    /// MF, ETF and IN are read here, to build the tab headers.
    /// </summary>
    public class IssueCount
    {
        public int total { get; set; }
        public int EQ { get; set; }
        public int MF { get; set; }
        public int ETF { get; set; }
        public int IN { get; set; }
    }

    /// <summary>
    /// The shape of the advanced reply. resultList holds the rows for the requested type, and
    /// issueCount holds the totals for every type.
    /// </summary>
    public class CompleteRootObject
    {
        public List<CompleteResultList> resultList { get; set; }
        public IssueCount issueCount { get; set; }
        public object status { get; set; }
    }


    public class Result
    {
        public string symbol { get; set; }
        public string name { get; set; }
        public string exch { get; set; }
        public string type { get; set; }
        public string exchDisp { get; set; }
        public string typeDisp { get; set; }
    }

    public class ResultSet
    {
        public string Query { get; set; }
        public List<Result> Result { get; set; }
    }

    public class RootObject
    {
        public ResultSet ResultSet { get; set; }
    }
}
