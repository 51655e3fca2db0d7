namespace TurboTaxImport
{
    public enum Owner
    {
        Taxpayer,
        Spouse
    }

    /// <summary>
    /// One value read from a tax return: its form field id, whose it is and the tax year.
    /// </summary>
    public class TurboTaxImportedData
    {
        public string FieldID { get; set; }

        public Owner Owner { get; set; }

        public string Value { get; set; }

        public int Year { get; set; }
    }
}
