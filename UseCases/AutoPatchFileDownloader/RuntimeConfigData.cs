namespace UseCases.AutoPatchFileDownloader
{
    //Runtime config contains the parms that can change even after application is built. Use Runtime config to configure behavior of services. 
    public class RuntimeConfigData
    {
        /// <summary>
        /// By default no support message is shown and OIP is blocked during registration until
        /// runtime config overrides it.
        /// </summary>
        public RuntimeConfigData()
        {
            ShouldShowSupportMessage = false;
            SupportMessage = string.Empty;
            BlockOIPDuringReg = true;
        }

        public bool ShouldShowSupportMessage { get; set; }
        public string SupportMessage { get; set; }
        public bool BlockOIPDuringReg { get; set; }
    }
}
