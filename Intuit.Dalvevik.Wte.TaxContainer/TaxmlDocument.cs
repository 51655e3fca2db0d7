/*
 * Entity types for stored documents and relationship types between them. Each member carries a
 * StringValue attribute holding a path-like string, so the type can be mapped to and from text.
 */
namespace Intuit.Dalvevik.Wte.TaxContainer
{
    public enum EntityType
    {
        [StringValue("/tax/income/individual/taxreturn/taxml")]
        TAXML,
        [StringValue("/tax/income/individual/taxreturn/po")]
        PO,
        [StringValue("/tax/income/individual/taxreturn/efile")]
        EFILE,
        [StringValue("/tax/income/individual/taxreturn/experience/turbotax/xml")]
        FUEGO_DASUE,
    }

    public enum RelationshipType
    {
        [StringValue("/relationship/taxreturn/turbotax/experience")]
        EXPERIENCE
    }
}
