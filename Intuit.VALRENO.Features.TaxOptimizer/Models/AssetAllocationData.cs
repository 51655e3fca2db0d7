/*
 * Plain row holder: the three allocation values arrive as ready-made text, so any formatting
 * happens before they are set, and the brush goes with the asset class.
 */
namespace Intuit.VALRENO.Features.TaxOptimizer.Models
{
    using System.Windows.Media;

    /// <summary>
    /// One row of the allocation table.
    /// </summary>
    public class AssetAllocationData
    {
        public string AssetAllocationName { get; set; }

        public string ActualAllocation { get; set; }

        public string TargetAllocation { get; set; }

        public string DifferenceInAllocation { get; set; }

        public Brush AssetAllocationBrush { get; set; }
    }
}
