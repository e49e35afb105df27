/*
 * These classes give the shape of the XML that ImportXmlExport deserializes: a root element
 * holding repeated Leden elements, which are read into one array, and a generated timestamp
 * attribute.
 */
using System;
using System.Xml.Serialization;

namespace PrinoVex.Database.Models
{
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class dataroot {
    
        private datarootLeden[] ledenField;
    
        private System.DateTime generatedField;
    
        /// <summary>
        /// Because XmlElement is placed on an array, each Leden element appears directly under the
        /// root, with no wrapping element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Leden")]
        public datarootLeden[] Leden {
            get {
                return this.ledenField;
            }
            set {
                this.ledenField = value;
            }
        }
    
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime generated {
            get {
                return this.generatedField;
            }
            set {
                this.generatedField = value;
            }
        }
    }
}
