/*
 * Carries one document for the container. In ManifestService.PrepareManifest, EntityId becomes the
 * manifest entry key and DocumentType becomes its entity type; the manifest code does not read
 * DocumentContent.
 */
namespace Intuit.Dalvevik.Wte.TaxContainer
{
    public class DocumentContext
    {
        private string entityId;
        private byte[] documentContent;
        private EntityType docType;

        /// <summary>
        /// Also serves as the endpoint id when a RelationshipContext references this document.
        /// </summary>
        public string EntityId
        {
            get
            {
                return this.entityId;
            }

            set
            {
                this.entityId = value;
            }
        }

        public byte[] DocumentContent
        {
            get
            {
                return this.documentContent;
            }

            set
            {
                this.documentContent = value;
            }
        }

        public EntityType DocumentType
        {
            get
            {
                return this.docType;
            }

            set
            {
                this.docType = value;
            }
        }
    }
}
