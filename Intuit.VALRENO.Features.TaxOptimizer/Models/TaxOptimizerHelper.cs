namespace Intuit.VALRENO.Features.TaxOptimizer.Models
{
    /// <summary>
    /// Holds the investment data that the panel and the suitability check work on.
    /// </summary>
    public class TaxOptimizerHelper
    {
        private static readonly TaxOptimizerHelper instance = new TaxOptimizerHelper();

        private TaxOptimizerHelper()
        {
            this.InvestmentAccountsData = new InvestmentAccountsData();
        }

        public static TaxOptimizerHelper Instance
        {
            get
            {
                return instance;
            }
        }

        public InvestmentAccountsData InvestmentAccountsData { get; private set; }
    }

    /// <summary>
    /// The accounts, the user's input and the household allocation.
    /// </summary>
    public class InvestmentAccountsData
    {
        public InvestmentAccountsData()
        {
            this.InvestmentAccountModelList = new InvestmentAccountModelCollection();
            this.UserInputModel = new UserInputModel();
            this.HouseHoldData = new HouseHoldData();
        }

        public InvestmentAccountModelCollection InvestmentAccountModelList { get; private set; }

        public UserInputModel UserInputModel { get; private set; }

        public HouseHoldData HouseHoldData { get; set; }
    }
}
