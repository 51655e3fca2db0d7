// Stand-in for the engine's cloud-sync interface: it keeps the cloud user and the default sync
// choice it is given, and counts the accounts of the engine state (QMenu.txt).
using System.Linq;

namespace InsideQuicken
{
    public class CSyncInterface
    {
        private static CSyncInterface myInstance;

        public static CSyncInterface Instance()
        {
            if (null == myInstance)
            {
                myInstance = new CSyncInterface();
            }
            return myInstance;
        }

        public string CloudUser { get; private set; }

        public string CloudZip { get; private set; }

        public bool? DefCloudSyncPref { get; private set; }

        public int GetValidAccountsCount()
        {
            var menu = new QMenu();
            return menu.GetBankAccounts().Concat(menu.GetInvestingAccounts()).Concat(menu.GetHouseAccts())
                .Concat(menu.GetBizAccounts()).Concat(menu.GetRentalAccounts()).Count();
        }

        public void RegisterCloudUser(string user, string zip)
        {
            CloudUser = user;
            CloudZip = zip;
        }

        public void SetDefCloudSyncPref(bool enable)
        {
            DefCloudSyncPref = enable;
        }
    }
}
