/*
 * Editable view of one manifest document entry: an entity type, a key, a version timestamp and
 * free-form string attributes. ManifestService builds these either from caller data or through
 * LoadDocument from a deserialized Document. It turns them back into Document objects with
 * SetDocument when writing the manifest.
 */
namespace Intuit.Dalvevik.Wte.TaxContainer
{
    using System;
    using System.Collections.Generic;

    public class ManifestDocument
    {
        private EntityType entityType;
        private string entityKey;
        private DateTime entityVersion;
        private Dictionary<string, string> attributes;

        public ManifestDocument()
        {
            attributes = new Dictionary<string, string>();
        }

        /// <summary>
        /// The key can only be set here or by LoadDocument, since EntityKey has no setter.
        /// </summary>
        public ManifestDocument(string docKey)
        {
            attributes = new Dictionary<string, string>();
            this.entityKey = docKey;
        }

        public EntityType EntityType
        {
            get
            {
                return this.entityType;
            }

            set
            {
                this.entityType = value;
            }
        }

        public string EntityKey
        {
            get
            {
                return this.entityKey;
            }
        }

        public DateTime EntityVersion
        {
            get
            {
                return this.entityVersion;
            }
        }


        /// <summary>
        /// Returns null for an absent key; a null key throws ArgumentNullException from the
        /// dictionary.
        /// </summary>
        public string GetAttribute(string key)
        {
            return attributes.ContainsKey(key) ? attributes[key] : null;
        }

        public void SetAttribute(string key, string value)
        {
            attributes[key] = value;
        }

        public void RemoveAttribute(string key)
        {
            if(attributes.ContainsKey(key))
            {
                attributes.Remove(key);
            }
        }


        /// <summary>
        /// Throws if doc.entityType matches no StringValue on EntityType, because StringEnum.Parse
        /// then returns null and unboxing it fails. Attributes merge into any already present, and
        /// a later duplicate key wins.
        /// </summary>
        protected internal void LoadDocument(Document doc)
        {
            this.entityType = (EntityType)StringEnum.Parse(typeof (EntityType), doc.entityType);
            this.entityKey = doc.entityKey;
            this.entityVersion = doc.entityVer;

            if (doc.attributes != null)
            {
                foreach (KeyValue pair in doc.attributes)
                {
                    attributes[pair.key] = pair.value;
                }
            }
        }

        protected internal Document SetDocument()
        {
            // Writing stamps the version with the current local time, so every serialization
            // changes EntityVersion.
            this.entityVersion = DateTime.Now;

            Document doc = new Document();
            doc.entityKey = this.entityKey;
            doc.entityType = StringEnum.GetStringValue(this.entityType);
            doc.entityVer = this.entityVersion;
            doc.entityVerSpecified = true;

            // Always an array, empty when there are no attributes, so the XML gets an empty
            // attributes element rather than none.
            doc.attributes = new KeyValue[attributes.Count];

            int index = 0;
            foreach (KeyValuePair<string, string> pair in attributes)
            {
                KeyValue kvPair = new KeyValue();
                kvPair.key = pair.Key;
                kvPair.value = pair.Value;

                doc.attributes[index++] = kvPair;
            }

            return doc;
        }
    }
}
