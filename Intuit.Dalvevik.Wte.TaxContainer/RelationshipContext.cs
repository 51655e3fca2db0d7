/*
 * Describes a typed link from one DocumentContext to another. ManifestService.PrepareManifest
 * turns it into a manifest relationship keyed by the two documents' EntityId values.
 */
namespace Intuit.Dalvevik.Wte.TaxContainer
{
    public class RelationshipContext
    {
        private RelationshipType relationshipType;
        private DocumentContext fromDocument;
        private DocumentContext toDocument;

        public RelationshipType RelationshipType
        {
            get
            {
                return this.relationshipType;
            }

            set
            {
                this.relationshipType = value;
            }
        }

        /// <summary>
        /// Both From and To must be set before PrepareManifest, which dereferences them to read
        /// EntityId.
        /// </summary>
        public DocumentContext From
        {
            get
            {
                return this.fromDocument;
            }

            set
            {
                this.fromDocument = value;
            }
        }

        public DocumentContext To
        {
            get
            {
                return this.toDocument;
            }

            set
            {
                this.toDocument = value;
            }
        }
    }
}
