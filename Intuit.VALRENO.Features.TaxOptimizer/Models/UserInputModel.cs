namespace Intuit.VALRENO.Features.TaxOptimizer.Models
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// What the user chose for the analysis; sent to the engine as JSON.
    /// </summary>
    public class UserInputModel
    {
        public UserInputModel()
        {
            this.SelectedAccounts = new List<uint>();
        }

        public ICollection<uint> SelectedAccounts { get; private set; }

        public string OridinaryIncomeTaxRate { get; set; }

        public string LongTermCapitalGainsTaxRate { get; set; }

        public string ShortTermCapitalGainsTaxRate { get; set; }

        public string InflationRate { get; set; }

        /// <summary>
        /// 1 when the user takes the current allocation as the target, else 0.
        /// </summary>
        public int UserWantsHisCurrentAsTargetAllocation { get; set; }

        /// <summary>
        /// Each rate must be a number from 0 to 100.
        /// </summary>
        public bool IsTaxRatesValid()
        {
            return new[] { this.OridinaryIncomeTaxRate, this.LongTermCapitalGainsTaxRate, this.ShortTermCapitalGainsTaxRate, this.InflationRate }
                .All(rate =>
                    {
                        double value;
                        return double.TryParse(rate, NumberStyles.Float, CultureInfo.CurrentCulture, out value) && value >= 0 && value <= 100;
                    });
        }
    }
}
