// Stand-in for the engine's cloud-sync interface: it keeps the cloud user and the default sync
// choice it is given, and counts the valid accounts of the open data file.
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

        public int ValidAccounts { get; set; }

        public string CloudUser { get; private set; }

        public string CloudZip { get; private set; }

        public bool? DefCloudSyncPref { get; private set; }

        public int GetValidAccountsCount()
        {
            return ValidAccounts;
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
