namespace Intuit.VALRENO.Features.TaxOptimizer.Models
{
    /// <summary>
    /// An issue found before the analysis; a critical one stops it.
    /// </summary>
    public class ValidationErrorsModel
    {
        public bool IsCritical { get; set; }

        public string ErrorMessage { get; set; }
    }
}
