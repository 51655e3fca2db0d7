using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Diagnostics.CodeAnalysis;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;

using Intuit.VALRENO.BillPay.Models;
using Intuit.VALRENO.BillPay.Resource;
using Intuit.VALRENO.BillPay.RestClient;
using Intuit.VALRENO.BillPay.Utility;
using Newtonsoft.Json;

namespace Intuit.VALRENO.BillPay.Helper
{
    #region EventArgs Classes

    /// <summary>
    /// Event arguments passed in bill pay events.
    /// </summary>
    public class BillPayArgs : EventArgs
    {
        #region Public Properties

        /// <summary>
        /// BillPayData is string data passed as required by BillPay plugin for notifying Quicken core
        /// of any event from BillPlugin
        /// </summary>
        public string BillPayData
        {
            get;
            set;
        }

        /// <summary>
        /// DataType of BillTransaction passed by plugin in string format
        /// </summary>
        public BillPayDataType DataType
        {
            get;
            set;
        }

        /// <summary>
        /// Result is the output value after the processing has been completed successfully. eg. In case of ParseBillDataXmlRequest,
        /// the result contains the total number of transactions parsed.
        /// </summary>
        public string Result
        {
            get;
            set;
        }

        #endregion
    }

    #endregion

    /// <summary>
    /// This class will act as a manager for maintaining bill pay data and its processing.
    /// The data various collections will be initialized at time of data parsing and only one copy will be 
    /// maintained throughout plugin life. Also this class to act as a bridge for notifying events to Quicken Core
    /// and facilitating QuickActions lauching from Quicken Caht.
    /// </summary>
    public class BillPayHelper
    {
        #region Private Variables

        /// <summary>
        /// Singleton instance of the class
        /// </summary>
        private static readonly BillPayHelper billPayHelper = new BillPayHelper();

        //Background selected from host color in REVERSED order and represented in Extended color representation (0bRR | 0bGG | 0bBB | 0xFF | 0x00 | 0x00 | 0x00 | 0x00))
        //Background color in .Net Color ((R<<24)+(G<<16)+B).
        private long backgroundColorForBottomPanel = 0xA3A3A3;

        #endregion

        #region Constructor

        /// <summary>
        /// Private constructor
        /// </summary>
        private BillPayHelper()
        {
            // Every list starts empty. ParseBillPayData later replaces BillPayLists as a whole.
            BillerListFromServer = new List<BillerDetails>();
            BillPayLists = new BillPayData();
            StaticBillerItemList = new List<StaticBillerDetail>();
            BillerToSearch = string.Empty;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Singleton instance of the class
        /// </summary>
        public static BillPayHelper Instance
        {
            get { return billPayHelper; }
        }

        /// <summary>
        /// Collection of BillPayLists which will contain four object lists
        /// AccountList,BillerList,RemindersList and BillDashboard
        /// AccountList contains FundingAccounts lists
        /// BillerList contains BillerDetails list
        /// RemindersList contains Reminders list
        /// BillDashboard contains BillDashboardData and LastRefreshDateTime
        /// </summary>
        internal BillPayData BillPayLists { get; set; }

        /// <summary>
        /// This is the list of all static billers which is fetched from the server.
        /// </summary>
        internal List<StaticBillerDetail> StaticBillerItemList { get; set; }

        /// <summary>
        /// This is a member returning FundingAccounts from the BillPayLists object
        /// If this property is null then we cannot do any operation so we need to have a check before
        /// accessing it.
        /// </summary>
        internal FundingAccountCollection Accounts
        {
            // These collection getters do not check for null. BillPayLists and its collections
            // must already have been parsed before they are used.
            get { return BillPayLists.BillPayDataCollections.Accounts; }
        }

        /// <summary>
        /// This is the Billers list from BillPayLists object
        /// If this property is null then we cannot do any operation so we need to have a check before
        /// accessing it.
        /// </summary>
        internal BillerDetailsCollection Billers
        {
            get { return BillPayLists.BillPayDataCollections.Billers; }
        }

        /// <summary>
        /// This is the RemindersList from BillPayLists object
        /// If this property is null then we cannot do any operation so we need to have a check before
        /// accessing it.
        /// </summary>
        internal RemindersCollection Reminders
        {
            get { return BillPayLists.BillPayDataCollections.Reminders; }
        }

        /// <summary>
        /// This is the last refresh time from BillPayLists object
        /// If this property is null then we cannot do any operation so we need to have a check before
        /// accessing it.
        /// </summary>
        internal string LastRefreshDateTime
        {
            get { return BillPayLists.BillPayDataCollections.LastRefreshDateTime; }
        }

        internal bool BillPresentmentActive
        {
            // Returns false instead of throwing when no data has been parsed yet.
            get { return BillPayLists != null && BillPayLists.BillPayDataCollections != null
                && BillPayLists.BillPayDataCollections.BillPresentmentActive; }
        }

        /// <summary>
        ///  Stores the result of current set up.
        /// </summary>

        internal Reminders Reminder
        {
            get;
            set;
        }

        /// <summary>
        /// Collection to store Biller returned from the server prior to edit.
        /// </summary>

        internal List<BillerDetails> BillerListFromServer
        {
            get;
            set;
        }

        /// <summary>
        /// Bill to search from the Bill Center
        /// </summary>
        public string BillerToSearch
        {
            get;
            set;
        }

        /// <summary>
        /// Height of the WPF window
        /// </summary>
        public int ControlHeight
        {
            get;
            set;
        }

        /// <summary>
        /// Width of the WPF window
        /// </summary>
        public int ControlWidth
        {
            get;
            set;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets up a bill according to the user selection
        /// </summary>
        /// <returns>
        /// returns the qid of the bill generated after set up.
        /// </returns>
        [ExcludeFromCodeCoverage]
        public ulong SetupBill(string billerInfo)
        {
            // Stores the reminder for the dialog, then launches it. The returned qid is read from
            // Reminder after the launch call returns, not from the input.
            Reminder = JsonConvert.DeserializeObject<Reminders>(billerInfo);
            Utility.Utility.LaunchBillPayDialog(QuickActionsType.AddBiller, 0);
            return Reminder.BillerQid;
        }

        /// <summary>
        /// Main entry function for parsing bill data. This function orchesterates the data parsing and calls the
        /// different functions depending on the datatypes
        /// </summary>
        /// <param name="billPayData">
        /// Actual bill tranasction data which needs to be parsed. form of tranasaction data depends on the dataType
        /// </param>
        public void ParseBillPayData(string billPayData)
        {
            // Replaces every list in one step before notifying subscribers. A JSON null payload
            // leaves BillPayLists null.
            BillPayLists = BillPayDataParser.ParseBillPayData(billPayData);
            OnBillPayDataRefresh();
        }

        /// <summary>
        /// Launches the get started dialog
        /// </summary>
        public void LaunchGetStartedPage()
        {
            //Record user click on Reminder to go to BD 
            //As reminders in Quicken Agenda follow same entry point to lauch BD
            Utility.Utility.TrackEvent(BillPayResource.BillPresentmentString + "/GetStarted-LinkReminderToOnlineBills");
            // Recorded because reminders in the agenda use this same entry point to reach the
            // dashboard.
            Utility.Utility.LaunchBillPayDialog(QuickActionsType.GetStarted, 0);
        }

        /// <summary>
        /// Sets the Bill Pay window position
        /// </summary>
        /// <param name="width">Width of the WPF window</param>>
        /// <param name="height">Height of the WPF window</param>>
        public void SetBillPayWindowPosition(int width, int height)
        {
            // Raises the resize event only when a dimension actually changed, and only once when
            // both changed.
            bool isChanged = false;

            if (ControlWidth != width)
            {
                ControlWidth = width;
                isChanged = true;
            }
            if (ControlHeight != height)
            {
                ControlHeight = height;
                isChanged = true;
            }

            if (isChanged)
            {
                OnBillPayWindowResized();
            }
        }

        /// <summary>
        /// Launch Manage Account Summary Dialog for BD OSU
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void LaunchAccountSummaryDialog()
        {
            Utility.Utility.LaunchBillPayDialog(QuickActionsType.ManageFundingAccount, 0);
        }

        /// <summary>
        /// Launch Add Biller Dialog for BD OSU
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void LaunchAddBillerDialog(uint reminderQid)
        {
            Utility.Utility.LaunchBillPayDialog(QuickActionsType.LinkBillerToReminder, reminderQid);
        }

        /// <summary>
        /// Calls BillPayDataProcessor to refresh the Billers and Reminders for OSU BD.
        /// </summary>
        /// <returns>bool indicating status of the auth refresh</returns>
        public bool FetchBillersAndRemindersForOSU()
        {
            var dataProcessor = new BillPayDataProcessor();
            return dataProcessor.FetchBillersAndRemindersForOSU();
        }

        /// <summary>
        /// Calls BillPayDataProcessor to refresh the Billers and Reminders for OSU BD.
        /// </summary>
        /// <returns>bool indicating status of the auth refresh</returns>
        public bool RefreshBillersAndRemindersForOSU()
        {
            var dataProcessor = new BillPayDataProcessor();
            return dataProcessor.RefreshBillersAndRemindersForOSU();
        }
        #endregion

        #region Public events

        /// <summary>
        /// Event raised when bill pay data is refreshed from back end.
        /// This will be raised only when bill pay lists has a non zero bill countand other object also need to created.
        /// </summary>
        public event EventHandler BillPayDataRefresh;

        /// <summary>
        /// Event raised when bill pay window size changes
        /// </summary>
        public event EventHandler BillPayWindowResized;

        #endregion

        #region Public wrapper methods for events related to UI and CV
        /// <summary>
        /// Function to refresh bill dashboard. This function should be used when all the activities should be
        /// done externally and just the UI needs to be refreshed.
        /// </summary>
        /// <param name="refreshTime">
        /// Refresh time to be shown on the UI.
        /// </param>
        public void RefreshBillDashBoard(string refreshTime)
        {
            // Requires BillPayLists and its collections to be non-null.
            BillPayLists.BillPayDataCollections.LastRefreshDateTime = refreshTime;
            OnBillPayDataRefresh();
        }

        #endregion

        #region Protected methods
        /// <summary>
        /// Raise BillPayDataRefresh event to the subscribers
        /// </summary>
        public void OnBillPayDataRefresh()
        {
            // Copying the handler to a local means a subscriber removed after the null check
            // cannot cause a null invocation.
            EventHandler handler = BillPayDataRefresh;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raise BillPayWindowResized event to the subscribers
        /// </summary>
        protected void OnBillPayWindowResized()
        {
            EventHandler handler = BillPayWindowResized;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        #endregion

        #region BillPay Color Related methods

        /// <summary>
        /// This property is used to retrieve the THEME selected from APP.
        /// Gets or sets the bill pay bottom background color. Host-> CVC -> Plugin.
        /// The Color value is Extended color format. (0bRR | 0bGG | 0bBB | 0xFF | 0x00 | 0x00 | 0x00 | 0x00)
        /// Eg: if the Color format is AABBCCDD (AA - Alpha, BB - Red, CC = Green, DD = Blue)
        /// Setting values to this prop need to be as DD | CC | BB | AA | 00 | 00 | 00 | 00
        /// </summary>
        /// <value>The color of the bill pay bottom background.</value>
        public long BackgroundColorForBottomPanel
        {
            get
            {
                return this.backgroundColorForBottomPanel;
            }

            set
            {
                this.backgroundColorForBottomPanel = value;
            }
        }

        /// <summary>
        /// Gets the background color for bottom panel in color.
        /// </summary>
        /// <value>The background color for bottom panel in color.</value>
        public static System.Windows.Media.Color BackgroundColorForBottomPanelInColor
        {
            get
            {
                ////Default Theme
                if (0xB42D00 == BillPayHelper.Instance.BackgroundColorForBottomPanel)
                {
                    return Color.FromRgb(223, 236, 244);
                }

                // GetBytes follows machine byte order. Reversing on big-endian machines keeps
                // bytes[0] as the lowest-order byte of the value.
                byte[] bytes = BitConverter.GetBytes(Instance.BackgroundColorForBottomPanel);
                if (!BitConverter.IsLittleEndian)
                {
                    Array.Reverse(bytes);
                }

                int lightenColorShade = 72;

                // The lowest byte feeds the red argument, the next the green argument and the
                // third the blue one. Example: 0x102030 gives red 120, green 104 and blue 88.
                byte red = (byte)Math.Min(bytes[0] + lightenColorShade, 255);
                byte green = (byte)Math.Min(bytes[1] + lightenColorShade, 255);
                byte blue = (byte)Math.Min(bytes[2] + lightenColorShade, 255);
                return Color.FromRgb(red, green, blue);
            }
        }

        #endregion
        #region RefreshTimeText Related Methods
        public string GetLastUpdateDateTime()
        {
            // Requires parsed data, because BillPayLists is not checked for null.
            string refreshTime = Instance.BillPayLists.BillPayDataCollections.LastRefreshDateTime;

            if (string.IsNullOrWhiteSpace(refreshTime))
            {
                return "";
            }

            DateTime time;
            if (!DateTime.TryParse(refreshTime, out time))
            {
                // An unparsable refresh time is shown as the current time.
                time = DateTime.Now;
            }

            // Formatted in the current culture. The prefix is fixed English text, not a resource
            // string.
            return "Last refreshed " + time.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }


        #endregion


    }
}
