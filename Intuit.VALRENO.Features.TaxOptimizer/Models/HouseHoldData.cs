/*
 * Plain holder of eight asset-class shares, once as the actual mix and once as the target mix; no
 * setter checks anything, so any double is kept and nothing here makes either set sum to 1.
 */
namespace Intuit.VALRENO.Features.TaxOptimizer.Models
{
    /// <summary>
    /// The household's actual and target allocation, each share a fraction from 0 to 1.
    /// </summary>
    public class HouseHoldData
    {
        public double ActualCash { get; set; }

        public double ActualDomesticBond { get; set; }

        public double ActualGlobalBonds { get; set; }

        public double ActualInternational { get; set; }

        public double ActualLargeCap { get; set; }

        public double ActualOthers { get; set; }

        public double ActualSmallCap { get; set; }

        public double ActualUnclassified { get; set; }

        /// <summary>
        /// The target shares list the same eight classes in the same order as the actual ones, so
        /// each Actual property has a Target twin.
        /// </summary>
        public double TargetCash { get; set; }

        public double TargetDomesticBond { get; set; }

        public double TargetGlobalBonds { get; set; }

        public double TargetInternational { get; set; }

        public double TargetLargeCap { get; set; }

        public double TargetOthers { get; set; }

        public double TargetSmallCap { get; set; }

        public double TargetUnclassified { get; set; }
    }
}
