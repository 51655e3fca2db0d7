using System;

namespace Intuit.Dalvevik.Quicken.Capabilities.App
{
    public partial interface IQWAppManager
    {
        /// <summary>Keeps the tax optimizer's user input (JSON); the last call wins.</summary>
        void StoreTaxOptimizerUserInfo(string userInfo);

        /// <summary>Writes QuickenPayload.xml for the partner page from the user input and household JSON.</summary>
        void GenerateTaxOptimizerPayload(string userInfo, string houseHoldData);

        void LocationAnalysisCompleted();

        void LocationAndAllocationDriftAlerts(bool alert);

        void SetTaxOptimizerAsPurchased(bool purchased);

        void DoEditTargetMix(int option);

        void DoQuickenHelp(IntPtr hwnd, int helpId);

        void DoQuickenMenu(IntPtr hwnd, int menuId);

        void SetManagedChildWindow(IntPtr hwnd);

        void DimWindow(bool undim);
    }
}
