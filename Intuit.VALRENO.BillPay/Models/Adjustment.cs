namespace Intuit.VALRENO.BillPay.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// Contains details of the adjustment made over the due date by biller
    /// </summary>
    public class Adjustment
    {
        /// <summary>
        /// Gets or sets adjustment date.
        /// </summary>
        /// <Example>
        /// Adjustment date example
        /// </remarks>
        /// "2016-01-12T04:30:00 "
        /// </Example>
        [JsonProperty("adjustmentDate")]
        public string AdjustmentDate { get; set; }

        /// <summary>
        /// Gets or sets adjustmentAmount.
        /// </summary>
        /// <Example>
        /// Adjustment Amount example
        /// </remarks>
        /// "adjustmentAmount": 0
        /// </Example>
        [JsonProperty("adjustmentAmount")]
        public double AdjustmentAmount { get; set; }

       /// <summary>
        /// Gets or sets adjustmentStatus.
        /// </summary>
        /// <Example>
        /// Adjustment Status example
        /// </remarks>
        /// "adjustmentStatus": "paid"
        /// </Example>
        [JsonProperty("adjustmentStatus")]
        public BillerStatus AdjustmentStatus { get; set; }
    }
}
