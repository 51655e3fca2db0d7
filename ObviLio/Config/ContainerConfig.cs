using System;
using System.IO;
using Intuit.Dalvevik.Map.Factories;
using Intuit.Dalvevik.Quicken.Capabilities.App;
using Intuit.Dalvevik.Quicken.Interface;
using Intuit.Dalvevik.Quicken.Interface.App;
using Intuit.Dalvevik.Quicken.Interface.ErrorReport;
using Intuit.Dalvevik.Quicken.Interface.Net;
using Intuit.Dalvevik.Services.Authentication;
using Intuit.VALRENO.BillPay.Helper;
using ObviLio.Helpers;
using ObviLio.ViewModels;
using QuickenInteropNS;

namespace ObviLio.Config
{
    /// <summary>
    /// Registers every service the parts resolve by key, the log first since the settings check
    /// right after uses it.
    /// </summary>
    public static class ContainerConfig
    {
        public static void ConfigureContainer()
        {
            string logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                          "ObviLio", "ObviLio.log");
            IoC.Register<IErrorReport>(typeof(IErrorReport).ToString(), new ErrorLog(logFile));
            IoC.Register<IQWAppManager>("Intuit.Dalvevik.Quicken.Interface.App.ICQWAppManager", CQWAppManager.Instance());
            // The engine hands its bill data to the bill-pay part now and after each change.
            CQWAppManager.Instance().BillPayDataChanged += BillPayHelper.Instance.ParseBillPayData;
            BillPayHelper.Instance.ParseBillPayData(CQWAppManager.Instance().GetBillPayData());
            IoC.Register<IAuth>("Intuit.Dalvevik.Quicken.Interface.Auth.IAuth", new EngineAuth());

            // Setting the version registers the OAuth service that other parts resolve directly.
            var authenticationServices = new AuthenticationServices();
            authenticationServices.OAuthVersion = AuthenticationServices.OAuthAPIVersion.OAuthVersion2;
            IoC.Register<IAuthenticationServices>("Intuit.Dalvevik.Services.Authentication.IAuthenticationServices", authenticationServices);
            IoC.Register<IBehaviorTracker>("Intuit.Dalvevik.Quicken.Interface.App.IBehaviorTracker", new BehaviorTrackerWrapper());
            IoC.Register<IWebResponse>(typeof(IWebResponse).ToString(), new WebResponse());
            IoC.Register("MainViewModelFactory",
                         new GenericFactory<MainViewModel>(() => new MainViewModel(authenticationServices)));
        }
    }
}
