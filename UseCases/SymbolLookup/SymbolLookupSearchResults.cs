/*
 * Plain data row for one symbol search hit: symbol, company name, exchange, country.
 */
namespace UseCases.SymbolLookup
{
    public class SymbolLookupSearchResults
    {
        public string Symbol { get; set; }
        public string CompanyName { get; set; }
        public string Exchange { get; set; }
        public string Country { get; set; }
    }
}
