namespace Intuit.Dalvevik.Wte.TaxContainer
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;
   
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.intuit.com/LocalCfpContainer.xsd")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.intuit.com/LocalCfpContainer.xsd", IsNullable=false)]
    public class Manifest
    {
        
        private string intuitIdentityField;
        
        private Document[] documentsField;
        
        private Relationship[] relationshipsField;
        
        public string intuitIdentity
        {
            get
            {
                return this.intuitIdentityField;
            }
            set
            {
                this.intuitIdentityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("document", IsNullable=false)]
        public Document[] documents
        {
            get
            {
                return this.documentsField;
            }
            set
            {
                this.documentsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("relationship", IsNullable=false)]
        public Relationship[] relationships
        {
            get
            {
                return this.relationshipsField;
            }
            set
            {
                this.relationshipsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.intuit.com/LocalCfpContainer.xsd")]
    public class Document
    {
        
        private string entityTypeField;
        
        private string entityKeyField;
        
        private System.DateTime entityVerField;
        
        private bool entityVerFieldSpecified;
        
        private KeyValue[] attributesField;
        
        public string entityType
        {
            get
            {
                return this.entityTypeField;
            }
            set
            {
                this.entityTypeField = value;
            }
        }
        
        public string entityKey
        {
            get
            {
                return this.entityKeyField;
            }
            set
            {
                this.entityKeyField = value;
            }
        }
        
        public System.DateTime entityVer
        {
            get
            {
                return this.entityVerField;
            }
            set
            {
                this.entityVerField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool entityVerSpecified
        {
            get
            {
                return this.entityVerFieldSpecified;
            }
            set
            {
                this.entityVerFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("attribute", IsNullable=false)]
        public KeyValue[] attributes
        {
            get
            {
                return this.attributesField;
            }
            set
            {
                this.attributesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.intuit.com/LocalCfpContainer.xsd")]
    public class KeyValue
    {
        
        private string keyField;
        
        private string valueField;
        
        public string key
        {
            get
            {
                return this.keyField;
            }
            set
            {
                this.keyField = value;
            }
        }
        
        public string value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.intuit.com/LocalCfpContainer.xsd")]
    public class Relationship
    {
        
        private string relationshipTypeField;
        
        private string fromField;
        
        private string toField;
        
        private KeyValue[] attributesField;
        
        public string relationshipType
        {
            get
            {
                return this.relationshipTypeField;
            }
            set
            {
                this.relationshipTypeField = value;
            }
        }
        
        public string from
        {
            get
            {
                return this.fromField;
            }
            set
            {
                this.fromField = value;
            }
        }
        
        public string to
        {
            get
            {
                return this.toField;
            }
            set
            {
                this.toField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("attribute", IsNullable=false)]
        public KeyValue[] attributes
        {
            get
            {
                return this.attributesField;
            }
            set
            {
                this.attributesField = value;
            }
        }
    }
}
