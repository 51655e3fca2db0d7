/*
 * Editable view of one directed manifest relationship: a type, source and target entity keys, and
 * string attributes. LoadRelationship fills it from a deserialized Relationship, and
 * SetRelationship turns it back into one for XML output. ManifestService keeps these in a list and
 * matches them on type, From and To.
 */
namespace Intuit.Dalvevik.Wte.TaxContainer
{
    using System.Collections.Generic;

    public class ManifestRelationship
    {
        private RelationshipType relationshipType;

        private string from;

        private string to;

        private Dictionary<string, string> attributes; 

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

        public string From
        {
            get
            {
                return this.from;
            }
            set
            {
                this.from = value;
            }
        }

        public string To
        {
            get
            {
                return this.to;
            }
            set
            {
                this.to = value;
            }
        }

        /// <summary>
        /// Publicly replaceable. GetAttribute, SetAttribute and RemoveAttribute all assume it is
        /// non-null, which both constructors ensure.
        /// </summary>
        public Dictionary<string, string> Attributes
        {
            get
            {
                return this.attributes;
            }
            set
            {
                this.attributes = value;
            }
        }

        public ManifestRelationship()
        {
           this.Attributes = new Dictionary<string, string>(); 
        }

        /// <summary>
        /// ManifestService passes DocumentContext.EntityId values here, the same keys used for
        /// manifest documents.
        /// </summary>
        public ManifestRelationship(RelationshipType relationshipType, string sourceEntityId, string targetEntityId)
        {
            this.Attributes = new Dictionary<string, string>();
            this.RelationshipType = relationshipType;
            this.from = sourceEntityId;
            this.to = targetEntityId;
        }

        /// <summary>
        /// Null when the key is absent.
        /// </summary>
        public string GetAttribute(string key)
        {
            return this.Attributes.ContainsKey(key) ? this.Attributes[key] : null;
        }

        public void SetAttribute(string key, string value)
        {
            this.Attributes[key] = value;
        }

        public void RemoveAttribute(string key)
        {
            if (this.Attributes.ContainsKey(key))
            {
                this.Attributes.Remove(key);
            }
        }

        /// <summary>
        /// An unrecognized relationshipType string makes StringEnum.Parse return null and the cast
        /// throw. Attributes merge into the existing dictionary rather than replacing it, so
        /// loading twice keeps earlier keys.
        /// </summary>
        protected internal void LoadRelationship(Relationship relationship)
        {
            this.RelationshipType = (RelationshipType)StringEnum.Parse(typeof(RelationshipType), relationship.relationshipType);
            this.from = relationship.from;
            this.to = relationship.to;

            if (relationship.attributes != null)
            {
                foreach (KeyValue pair in relationship.attributes)
                {
                    this.Attributes[pair.key] = pair.value;
                }
            }
        }

        protected internal Relationship SetRelationship()
        {

            // The braced block below only groups the three assignments and changes nothing about
            // scope.
            Relationship relation = new Relationship();
            {
                relation.@from = this.from;
                relation.to = this.to;
                relation.relationshipType = StringEnum.GetStringValue(this.RelationshipType);
            }

            // Array order follows dictionary enumeration; with no attributes the array is empty,
            // not null.
            relation.attributes = new KeyValue[this.Attributes.Count];

            int index = 0;
            foreach (KeyValuePair<string, string> pair in Attributes)
            {
                KeyValue kvPair = new KeyValue();
                kvPair.key = pair.Key;
                kvPair.value = pair.Value;

                relation.attributes[index++] = kvPair;
            }

            return relation;
        }
    }
}
