namespace Intuit.VALRENO.BillPay.RestClient.ResponseObjects
{
    /// <summary>
    /// Erro Class
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]    
    internal class ErrorInfo
    {
        /// <summary>
        /// Gets or sets Code
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets Type
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets Message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets Detail
        /// </summary>
        public string Detail { get; set; }

        /// <summary>
        /// Gets or sets MoreInfo
        /// </summary>
        public string MoreInfo { get; set; }
    }
}
