/*
 * Static helpers that open the bill-pay modal windows, report outcomes to the host application,
 * and turn error strings or XML fault bodies into error pages or ErrorInfo values. Every window is
 * shown through the private ShowDialog. It registers the window handle with the host app manager,
 * calls DimWindow around the modal loop, and clears the registration once the window closes. The
 * reminder store, activation and redraw helpers catch host failures, send a Failed/ event through
 * TrackEvent and log remotely instead of rethrowing. The wait popup is kept in a static field so
 * HideWaitDialog can close the one ShowWaitDialog opened.
 */
using System;
using System.Text;
using System.Windows;
using Intuit.VALRENO.BillPay.Helper;
using System.Windows.Interop;
using Intuit.VALRENO.BillPay.Resource;
using Intuit.Dalvevik.Quicken.Capabilities.App;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics.CodeAnalysis;

namespace Intuit.VALRENO.BillPay.Utility
{
    static class Utility
    {
        /// <summary>
        /// Holds the most recently opened wait popup. ShowWaitDialog overwrites it on each call,
        /// and HideWaitDialog closes whatever it currently holds.
        /// </summary>
        private static Views.SpinningBarPopUp spinningBarPopUp;
        /// <summary>
        /// Stores reminder to qdb.
        /// </summary>
        /// <param name="reminder"></param>
        public static void Store(this Models.Reminders reminder)
        {
            // Serializes the reminder to JSON with Newtonsoft and passes the text to the host app
            // manager. Exceptions are swallowed after tracking and remote logging, so callers get
            // no signal on whether the store succeeded.
            try
            {
                IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager").StoreReminderInformation(Newtonsoft.Json.JsonConvert.SerializeObject(reminder));
            }
            catch (Exception ex)
            {
                //Analtyics Tracking event
                TrackEvent("Failed/ReminderStore");
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Exception in Storing reminders to qdb" + ex.Message, logType.RemoteLog);
            }
        }
        /// <summary>
        /// Method to Launch BillPay Windows 
        /// </summary>
        /// <param name="actionType">Action type</param>
        /// <param name="billPayData">Data required to launch BillPay Windows</param>
        [ExcludeFromCodeCoverage]
        public static void LaunchBillPayDialog(QuickActionsType actionType, uint billPayData = 0)
        {
            // Stays null for any action type without a case below, in which case no window is
            // shown.
            Window windowToRender = null;
            switch (actionType)
            {
                case QuickActionsType.AddBiller:
                    // Opens the window in Search mode and forwards billPayData unchanged.
                    windowToRender = new Views.BillerModalWindow(BillerWindowType.Search, billPayData)
                    {
                        Owner = Application.Current.MainWindow,
                    };
                    break;
                case QuickActionsType.LinkBillerToReminder:
                    windowToRender = new Views.BillerModalWindow(BillerWindowType.LinkToBiller, billPayData)
                    {
                        Title = "Link Biller",
                        Owner = Application.Current.MainWindow
                    };
                    break;
                case QuickActionsType.GetStarted:
                    // billPayData is ignored here and both branches pass 0. With no reminders
                    // (null or empty list) the window opens straight in Search mode; with one or
                    // more reminders it opens in GetStarted mode.
                    if (Helper.BillPayHelper.Instance.Reminders == null || Helper.BillPayHelper.Instance.Reminders.Count == 0)
                    {
                        windowToRender = new Views.BillerModalWindow(BillerWindowType.Search, 0)
                        {
                            Owner = Application.Current.MainWindow,
                        };
                    }
                    else
                    {
                        windowToRender = new Views.BillerModalWindow(BillerWindowType.GetStarted, 0)
                        {
                            Owner = Application.Current.MainWindow,
                        };
                    }
                    break;
                case QuickActionsType.EditBiller:
                    windowToRender = new Views.BillerModalWindow(BillerWindowType.EditBiller, billPayData)
                    {
                        Title = "Edit Biller",
                        Owner = Application.Current.MainWindow
                    };
                    break;
                // The account summary of the online update is the biller accounts page.
                case QuickActionsType.ManageFundingAccount:
                // ManageFundingAccount falls through to this case, so both action types open the
                // same biller accounts window.
                case QuickActionsType.ManageBillerAccount:
                    windowToRender = new Views.BillerModalWindow(BillerWindowType.ManageBillerAccount, billPayData)
                    {
                        Title = "Manage Biller Accounts",
                        Owner = Application.Current.MainWindow
                    };
                    break;
                case QuickActionsType.ManageBills:
                    // This is the only case that sets a fixed size, 500 high by 810 wide.
                    windowToRender = new Views.BillerModalWindow(BillerWindowType.ManageBills, billPayData)
                    {
                        Title = "Manage Bills",
                        Owner = Application.Current.MainWindow,
                        Height = 500,
                        Width = 810
                    };
                    break;
                case QuickActionsType.DashboardRefresh:
                    // The refresh progress window is borderless and transparent.
                    windowToRender = new Views.BillerModalWindow(BillerWindowType.BillerRefreshProgress, billPayData)
                    {
                        Owner = Application.Current.MainWindow,
                        WindowStyle = WindowStyle.None,
                        AllowsTransparency = true
                    };
                    break;
            }

            if (windowToRender != null)
            {
                ShowDialog(windowToRender);
            }
        }

        /// <summary>
        /// Method to Launch BillPay Windows 
        /// </summary>
        /// <param name="actionType">Action type</param>
        /// <param name="windowContent">Data required to launch BillPay Windows</param>
        [ExcludeFromCodeCoverage]
        public static void LaunchBillPayDialog(QuickActionsType actionType, object windowContent)
        {
            // Only ErrorPage is handled. windowContent goes to the BillerModalWindow constructor
            // as is, and any other action type shows nothing.
            Window windowToRender = null;
            switch (actionType)
            {
                case QuickActionsType.ErrorPage:
                    windowToRender = new Views.BillerModalWindow(windowContent)
                    {
                        Title = "Refresh Biller",
                        Owner = Application.Current.MainWindow,
                    };
                    break;
            }

            if (windowToRender != null)
            {
                ShowDialog(windowToRender);
            }
        }

        /// <summary>
        /// Launches biller edit dialog
        /// </summary>
        /// <param name="staticBillerDetail"></param>
        public static void LaunchBillerEditDialog(Models.StaticBillerDetail staticBillerDetail)
        {
            // Each of these launchers chooses a BillerModalWindow constructor overload by the
            // argument's type. It then shows the window modally, owned by the main window, through
            // ShowDialog.
            Views.BillerModalWindow editDialog = new Views.BillerModalWindow(staticBillerDetail)
            {
                Owner = Application.Current.MainWindow
            };

            ShowDialog(editDialog);
        }
        /// <summary>
        /// Launches biller edit dialog
        /// </summary>
        /// <param name="billerAccountResponse"></param>
        public static void LaunchBillerEditDialog(RestClient.ResponseObjects.BillerAccountResponse billerAccountResponse)
        {
            Views.BillerModalWindow editDialog = new Views.BillerModalWindow(billerAccountResponse)
            {
                Owner = Application.Current.MainWindow
            };

            ShowDialog(editDialog);
        }
        /// <summary>
        /// Launches error dialog
        /// </summary>
        /// <param name="errorMessage">Message to display</param>
        public static void LaunchErrorDialog(string errorMessage)
        {
            Views.BillerModalWindow errorDialog = new Views.BillerModalWindow(errorMessage)
            {
                Owner = Application.Current.MainWindow
            };

            ShowDialog(errorDialog);
        }

        /// <summary>
        /// Launches link to existing reminders
        /// </summary>
        /// <param name="billerDetails"></param>
        public static void LaunchLinkToReminder(Models.BillerDetails billerDetails)
        {
            Views.BillerModalWindow linkToRemindersWindow = new Views.BillerModalWindow(billerDetails)
            {
                Owner = Application.Current.MainWindow
            };
            ShowDialog(linkToRemindersWindow);
        }

        /// <summary>
        /// To show wait dialog
        /// </summary>
        /// <param name="messageToShow">Message to show in the dialog</param>
        public static void ShowWaitDialog(string messageToShow)
        {
            // The field is assigned before the popup is shown so HideWaitDialog can reach it.
            // ShowDialog blocks until the popup closes, so HideWaitDialog has to run while the
            // popup is displayed.
            spinningBarPopUp = new Views.SpinningBarPopUp(messageToShow)
            {
                Owner = Application.Current.MainWindow
            };
            ShowDialog(spinningBarPopUp);
        }

        /// <summary>
        /// Hides wait dialog
        /// </summary>
        public static void HideWaitDialog()
        {
            // Closing the stored popup ends its modal loop, which lets ShowDialog make its closing
            // host calls.
            spinningBarPopUp.Close();
        }

        /// <summary>
        /// Method to ativate BillPresentment
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static void ActivateBillPresentment()
        {
            // Does nothing when bill presentment is already active. Otherwise the activation event
            // is tracked before the host call, so it is recorded even if that call then fails.
            // Because TrackEvent adds BillPresentmentString again, the recorded path is
            // BillPresentmentString/BillPresentmentString/Activated.
            if (!Helper.BillPayHelper.Instance.BillPresentmentActive)
            {
                TrackEvent(BillPayResource.BillPresentmentString + "/Activated");
                try
                {
                    IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager").ActivateBillPresentment();
                }
                catch (Exception ex)
                {
                    //Analtyics Tracking event
                    TrackEvent("Failed/ActivateBillPresentment");
                    IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Exception in setting bill presentment activation" + ex.Message, logType.RemoteLog);
                }
            }
        }

        /// <summary>
        /// Method to redraw Pay Bills tab after the bill presentment activation
        /// </summary>
        public static void RedrawBillTabAfterBpActivation()
        {
            // Runs only when bill presentment is active, the opposite condition to
            // ActivateBillPresentment. Host failures are tracked and logged, not rethrown.
            if (BillPayHelper.Instance.BillPresentmentActive)
            {
                try
                {
                    IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager").RedrawBillTabAfterBPActivation();
                }
                catch (Exception ex)
                {
                    TrackEvent("Failed/RedrawBillTabAfterBpActivation");
                    IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Exception in redraw bills tab" + ex.Message, logType.RemoteLog);
                }
            }
        }

        /// <summary>
        /// Common function to track events
        /// </summary>
        /// <param name="eventData"></param>
        public static void TrackEvent(string eventData)
        {
            // Every event is prefixed with BillPresentmentString and a slash. For example, passing
            // Failed/ReminderStore records BillPresentmentString/Failed/ReminderStore.
            IoC.Resolve<IBehaviorTracker>("Intuit.Dalvevik.Quicken.Interface.App.IBehaviorTracker").TrackFeatureEvent(BillPayResource.BillPresentmentString + "/" + eventData);
        }

        /// <summary>
        /// To show popup for error message when biller erd response contains errorCode
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <param name="mainModalWindow"></param>
        public static bool ShowErrorMessageOrIWillContinue(string errorMessage, Window mainModalWindow, String staticId = "0")
        {
            // Returns false only for null, empty or whitespace text, meaning there is no error to
            // show. Every other path returns true after either closing the window or replacing its
            // content.
            if (string.IsNullOrWhiteSpace(errorMessage))
            {
                return false;
            }

            // For this code the window content is cleared and the window is closed, with no error
            // page shown.
            if (errorMessage == "IntuitIdTokenNotAvailable")
            {
                mainModalWindow.Content = null;
                mainModalWindow.Close();
                return true;
            }

            // WebExceptionStatus.ConnectFailure.ToString() yields "ConnectFailure". That exact
            // text maps to the connectivity page, and no raw message is passed on.
            if (errorMessage == System.Net.WebExceptionStatus.ConnectFailure.ToString())
            {
                    mainModalWindow.Content = new Views.ErrorMessagePage(mainModalWindow, "INTERNET_CONNECTIVITY_ERROR", staticId, null);
            }
            else if (errorMessage == "BPS0057_ERROR_CODE_ERROR")
            {
                mainModalWindow.Content = new Views.ErrorMessagePage(mainModalWindow, "BPS0057_ERROR_CODE_ERROR", staticId, errorMessage);
            }
            else
            {
                // Any other non-empty text, for example "TIMEOUT", shows the internal-error page
                // and passes the raw text as the last argument.
                mainModalWindow.Content = new Views.ErrorMessagePage(mainModalWindow, "INTERNAL_ERROR", staticId, errorMessage);
            }
            return true;
        }

        /// <summary>
        /// Method to perform BillerAccount response Handling
        /// </summary>
        /// <param name="accountResponse">Biller Account Response</param>
        /// <param name="billPayPageNavigationVm">ViewModel calling this method</param>
        internal static void ErrorBillerResponseHandling(RestClient.ResponseObjects.BillerAccountResponse accountResponse, ref ViewModel.BillPayPageNavigationVm billPayPageNavigationVm)
        {
            // A null response skips the error display, but the busy and entry flags below are
            // still reset.
            if (accountResponse != null)
            {
                bool isSafeToDisplayErrorinPopUp = true;
                // ResultStatus takes priority as the message. When it is null or empty, the
                // response's ErrorMessage is used if ResultsAvailable is true; otherwise the
                // literal INTERNAL_ERROR is used.
                billPayPageNavigationVm.ErrorMessage = accountResponse.BillerAccount.ResultStatus;
                if (string.IsNullOrEmpty(billPayPageNavigationVm.ErrorMessage))
                {
                    billPayPageNavigationVm.ErrorMessage = accountResponse.ResultsAvailable ? accountResponse.ErrorMessage : "INTERNAL_ERROR";
                }

                // Bad credentials replace the message with the resource text and set
                // ShowErrorMessage instead of replacing the window content. Example: ResultStatus
                // BAD_CREDENTIALS gives ErrorMessage = BadCredentialsUserMessage and
                // ShowErrorMessage = true, with no error page.
                if ("BAD_CREDENTIALS" == accountResponse.BillerAccount.ResultStatus)
                {
                    billPayPageNavigationVm.ErrorMessage = BillPayResource.BadCredentialsUserMessage;
                    isSafeToDisplayErrorinPopUp = false;
                }


                if (isSafeToDisplayErrorinPopUp)
                {
                    // For every other status, the window content becomes an error page built from
                    // the chosen message and the biller's StaticId.
                    Views.ErrorMessagePage errorMessagePage = new Views.ErrorMessagePage(billPayPageNavigationVm.MainModalWindow, billPayPageNavigationVm.ErrorMessage, accountResponse.BillerAccount.StaticId, null);
                    billPayPageNavigationVm.MainModalWindow.Content = errorMessagePage;
                }
                else
                {
                    billPayPageNavigationVm.ShowErrorMessage = true;
                }
            }

            // Runs on every call, including a null response, so the page leaves its busy state and
            // returns to entry mode.
            billPayPageNavigationVm.IsBusy = false;
            billPayPageNavigationVm.EntryMode = true;
        }

        /// <summary>
        /// To parse Fault response.
        /// </summary>
        /// <param name="responseData"></param>
        /// <returns>Error information</returns>
        internal static RestClient.ResponseObjects.ErrorInfo ParseFailureResponse(string responseData)
        {
            // Created up front so an ErrorInfo is always returned. Fields not found in the XML
            // keep their defaults, and a parse exception returns the object as it stands after
            // tracking and remote logging.
            RestClient.ResponseObjects.ErrorInfo returnData = new RestClient.ResponseObjects.ErrorInfo();
            try
            {
                StringReader memStm = new StringReader(responseData);
                // DTDs are ignored and no XmlResolver is set, so no external entities or resources
                // are fetched while reading.
                System.Xml.XmlReaderSettings readerSettings = new System.Xml.XmlReaderSettings
                {
                    DtdProcessing = System.Xml.DtdProcessing.Ignore,
                    XmlResolver = null
                };
                System.Xml.XPath.XPathDocument doc = new System.Xml.XPath.XPathDocument(System.Xml.XmlReader.Create(memStm, readerSettings));
                System.Xml.XPath.XPathNavigator nav = doc.CreateNavigator();

                nav.MoveToRoot();
                // Moves from the document root to its first child. Fields are read only when that
                // node is an element named error that has children; otherwise every field stays at
                // its default.
                nav.MoveToFirstChild();
                if (nav.NodeType == System.Xml.XPath.XPathNodeType.Element
                    && nav.HasChildren
                    && nav.Name == "error")
                {
                    // errorNavigator is the same navigator object as nav, not a copy, so the moves
                    // below also move nav.
                    System.Xml.XPath.XPathNavigator errorNavigator = nav;
                    errorNavigator.MoveToFirstChild();
                    // Walks the children of the error element in document order. Unknown names are
                    // ignored, and a repeated name overwrites the earlier value. Example:
                    // <error><code>E1</code><message>Bad</message></error> gives Code E1 and
                    // Message Bad, leaving Type, Detail and MoreInfo unset.
                    do
                    {
                        if (errorNavigator.Name == "code")
                        {
                            returnData.Code = errorNavigator.Value;
                        }
                        else if (errorNavigator.Name == "type")
                        {
                            returnData.Type = errorNavigator.Value;
                        }
                        else if (errorNavigator.Name == "message")
                        {
                            returnData.Message = errorNavigator.Value;
                        }
                        else if (errorNavigator.Name == "detail")
                        {
                            returnData.Detail = errorNavigator.Value;
                        }
                        else if (errorNavigator.Name == "moreInfo")
                        {
                            returnData.MoreInfo = errorNavigator.Value;
                        }
                    } while (errorNavigator.MoveToNext());
                    errorNavigator.MoveToParent();
                }
            }
            catch (Exception ex)
            {
                //Analtyics Tracking event
                TrackEvent("Failed/ErrorInfoParseFailureResponse");
                IoC.Resolve<IErrorReport>("Intuit.Dalvevik.Quicken.Interface.ErrorReport.IErrorReport").LogData("Exception in deserializing error response" + ex.Message, logType.RemoteLog);
            }
            return returnData;
        }

        #region Private Members

        /// <summary>
        /// Ensures the window handle exists before showing so the host can be given the real handle
        /// as its managed child. DimWindow is called with false before the modal loop and with true
        /// after ShowDialog returns.
        /// </summary>
        private static void ShowDialog(Window windowToShow)
        {
            IQWAppManager appManager = IoC.Resolve<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager");
            // The handle is created before the window is shown, so the host gets the real one.
            appManager.SetManagedChildWindow(new WindowInteropHelper(windowToShow).EnsureHandle());
            appManager.DimWindow(false);
            windowToShow.ShowDialog();
            appManager.DimWindow(true);
            // Clears the managed child registration once the dialog has closed.
            appManager.SetManagedChildWindow(IntPtr.Zero);
        }
         #endregion
    }
}
