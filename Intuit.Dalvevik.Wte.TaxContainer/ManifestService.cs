/*
 * Holds the container manifest in memory as a map from entity key to ManifestDocument plus a list
 * of ManifestRelationship entries. It converts that state to and from XML bytes through the
 * Manifest classes and XmlSerializer. PrepareManifest adds entries for new documents and
 * relationships to the current state and serializes all of it, while LoadManifestDocumentsList
 * replaces the state from existing manifest bytes. Calling Load before Prepare therefore keeps
 * previously stored documents and their attributes, adding only keys not already present.
 * GetDocumentId looks up a key by entity type.
 */
namespace Intuit.Dalvevik.Wte.TaxContainer
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Serialization;

    public class ManifestService
    {
        /// <summary>
        /// A publicly writable static field, shared by all instances.
        /// </summary>
        public static string ManifestName = "manifest.xml";
        
        /// <summary>
        /// Written to the XML only when non-empty, and overwritten on load only when the loaded
        /// value is non-empty.
        /// </summary>
        private string intuitIdentity = string.Empty;
        /// <summary>
        /// Keyed by entity key. PrepareManifest never replaces an existing entry; loading replaces
        /// the whole map.
        /// </summary>
        private Dictionary<string, ManifestDocument> entiyKeyToDocumentMap;
        private List<ManifestRelationship> manifestRelationshipList; 

        protected internal ManifestService()
        {
            this.entiyKeyToDocumentMap = new Dictionary<string, ManifestDocument>();
            this.manifestRelationshipList = new List<ManifestRelationship>();
        }

        public string IntuitIdentity
        {
            get
            {
                return this.intuitIdentity;
            }

            set
            {
                this.intuitIdentity = value;
            }
        }

        public Dictionary<string, ManifestDocument> EntiyKeyToDocumentMap
        {
            get
            {
                return this.entiyKeyToDocumentMap;
            }

            internal set
            {
                this.entiyKeyToDocumentMap = value;
            }
        }

        public List<ManifestRelationship> ManifestRelationshipList
        {
            get
            {
                return this.manifestRelationshipList;
            }

            internal set
            {
                this.manifestRelationshipList = value;
            }
        }

        /// <summary>
        /// Documents already in the map keep their stored type and attributes; only unseen
        /// EntityIds get a new entry with the context's DocumentType. Nothing is removed, so
        /// entries from earlier calls or a load stay in the output. Every document's version is
        /// restamped with the current time during serialization.
        /// </summary>
        protected internal byte[] PrepareManifest(List<DocumentContext> containerDocuments, List<RelationshipContext> containerRelationships)
        {
            Logger.Instance().Info("FileIO.ManifestService.PrepareManifest.Start");
            // Loop thru the Documents and create the manifest document entries
            ManifestDocument doc;
            // A null list throws here; an empty one just adds nothing.
            foreach (DocumentContext docCtx in containerDocuments)
            {
                doc = this.CreateDocument(docCtx.EntityId);

                if (doc != null)
                {
                    doc.EntityType = docCtx.DocumentType;

                    this.UpdateManifestDocumentsList(doc);
                }
            }

            // Loop thru the Relationships and create the manifest relationship entries
            foreach (RelationshipContext relationContext in containerRelationships)
            {
                // Relationships are de-duplicated on type and the From and To ids. From and To
                // must be non-null.
                this.UpdateManifestRelationsList(relationContext);

            }

            // Create the Manifest out of the Documents and Relationships
            Manifest mf = this.CreateManifestFromDocumentsList();

            Logger.Instance().Info("FileIO.ManifestService.PrepareManifest.End");
            return this.ManifestObjectToByteArray(mf);
        }

        /// <summary>
        /// Clears both collections only once the bytes deserialize to a Manifest. Malformed XML
        /// throws from XmlSerializer and leaves the current state untouched.
        /// </summary>
        protected internal void LoadManifestDocumentsList(byte[] manifestContent)
        {
            Logger.Instance().Info("FileIO.ManifestService.LoadManifestDocumentsList.Start");
            Manifest mf = ByteArrayToManifestObject(manifestContent);

            if (mf != null)
            {
                this.entiyKeyToDocumentMap.Clear();
                this.manifestRelationshipList.Clear();

                // Intuit identity is optional.
                if (!string.IsNullOrEmpty(mf.intuitIdentity))
                   this.intuitIdentity = mf.intuitIdentity;

                ManifestDocument mDoc = null;
                if (mf.documents != null)
                {
                    foreach (Document doc in mf.documents)
                    {
                        mDoc = new ManifestDocument();
                        mDoc.LoadDocument(doc);

                        // If the file repeats an entityKey, the last document read is kept.
                        this.entiyKeyToDocumentMap[doc.entityKey] = mDoc;
                    }
                }

                if(mf.relationships != null)
                {
                    foreach (Relationship relation in mf.relationships)
                    {
                        ManifestRelationship manifestRelationship = new ManifestRelationship();
                        manifestRelationship.LoadRelationship(relation);

                        this.manifestRelationshipList.Add(manifestRelationship);
                    }
                }
            }
            Logger.Instance().Info("FileIO.ManifestService.LoadManifestDocumentsList.End");
        }

        /// <summary>
        /// Linear scan that returns the first key whose EntityType matches, in dictionary
        /// enumeration order, or string.Empty when none does.
        /// </summary>
        protected internal string GetDocumentId(EntityType docType)
        {
            Logger.Instance().Info("FileIO.ManifestService.GetDocumentId.Start");
            foreach (KeyValuePair<string, ManifestDocument> kv in this.entiyKeyToDocumentMap)
            {
                if (kv.Value.EntityType == docType)
                {
                    Logger.Instance().Info("FileIO.ManifestService.GetDocumentId.ReturningKey: " + kv.Key);
                    return kv.Key;
                }
            }

            Logger.Instance().Info("FileIO.ManifestService.GetDocumentId.ReturningEmptyKey");
            return string.Empty;
        }

        /// <summary>
        /// Returns null for a key already in the map, which is how PrepareManifest skips existing
        /// documents.
        /// </summary>
        private ManifestDocument CreateDocument(string entityKey)
        {
            if (!this.entiyKeyToDocumentMap.ContainsKey(entityKey))
                return new ManifestDocument(entityKey);
            else
                return null;
        }

        /// <summary>
        /// Returns false only for null. An existing key is left as it is and still reports true.
        /// </summary>
        private bool UpdateManifestDocumentsList(ManifestDocument doc)
        {
            if (doc == null)
                return false;

             Logger.Instance().Info("FileIO.ManifestService.UpdateManifestDocumentsList.EntityKey: " + doc.EntityKey);
             if (!this.entiyKeyToDocumentMap.ContainsKey(doc.EntityKey))
                 this.entiyKeyToDocumentMap[doc.EntityKey] = doc;

            return true;
        }

        private void UpdateManifestRelationsList(RelationshipContext relationshipContext)
        {
            // Linear search, so adding n relationships costs O(n²) comparisons overall.
            ManifestRelationship relationItem = this.manifestRelationshipList.FirstOrDefault(item => item.RelationshipType == relationshipContext.RelationshipType && item.From == relationshipContext.From.EntityId && item.To == relationshipContext.To.EntityId);
            
            if (relationItem == null)
            {
                relationItem = new ManifestRelationship(relationshipContext.RelationshipType, relationshipContext.From.EntityId, relationshipContext.To.EntityId);
                this.manifestRelationshipList.Add(relationItem);
            }
        }

        private Manifest CreateManifestFromDocumentsList()
        {
            Logger.Instance().Info("FileIO.ManifestService.CreateManifestFromDocumentsList.Start");
            Manifest mf = new Manifest();

            // Intuit identity is optional.
            if (!string.IsNullOrEmpty(this.intuitIdentity))
                mf.intuitIdentity = this.intuitIdentity;

            // With no documents the array stays null, so XmlSerializer omits the documents element
            // instead of writing an empty one.
            if (this.entiyKeyToDocumentMap.Count > 0)
            {
                mf.documents = new Document[entiyKeyToDocumentMap.Count];
                int index = 0;

                foreach (KeyValuePair<string, ManifestDocument> doc in this.entiyKeyToDocumentMap)
                {
                    // SetDocument also updates each ManifestDocument's EntityVersion as a side
                    // effect.
                    mf.documents[index++] = doc.Value.SetDocument();
                }
            }
            this.CreateManifestRelation(mf);
            Logger.Instance().Info("FileIO.ManifestService.CreateManifestFromDocumentsList.End");
            return mf;
        }

        private void CreateManifestRelation(Manifest manifest)
        {
            // Same rule as for documents: with no relationships the array stays null and the
            // element is left out.
            if (this.manifestRelationshipList.Count > 0)
            {
                manifest.relationships = new Relationship[this.manifestRelationshipList.Count];
                int index = 0;
                foreach (ManifestRelationship manifestRelationship in this.manifestRelationshipList)
                {
                    manifest.relationships[index++] = manifestRelationship.SetRelationship();
                }
            }
        }

        private byte[] ManifestObjectToByteArray(Manifest obj)
        {
            Logger.Instance().Info("FileIO.ManifestService.ManifestObjectToByteArray.Start");
            byte[] bytes = null;
            using (MemoryStream stream = new MemoryStream())
            {
                XmlSerializer xmlSer = new XmlSerializer(typeof(Manifest));
                Logger.Instance().Info("FileIO.ManifestService.ManifestObjectToByteArray.XmlSerializer");
                // The whole XML document is buffered in memory before being copied to the returned
                // array.
                xmlSer.Serialize(stream, obj);
                bytes = stream.ToArray();
            }
            Logger.Instance().Info("FileIO.ManifestService.ManifestObjectToByteArray.End");
            return bytes;
        }

        private Manifest ByteArrayToManifestObject(byte[] bytes)
        {
            Logger.Instance().Info("FileIO.ManifestService.ByteArrayToManifestObject.Start");
            Manifest obj = null;
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                XmlSerializer xmlSer = new XmlSerializer(typeof(Manifest));
                Logger.Instance().Info("FileIO.ManifestService.ByteArrayToManifestObject.XmlSerializer");
                // A null result makes LoadManifestDocumentsList skip loading and keep its current
                // state.
                obj = xmlSer.Deserialize(stream) as Manifest;
            }
            Logger.Instance().Info("FileIO.ManifestService.ByteArrayToManifestObject.End");
            return obj;
        }
    }
}
