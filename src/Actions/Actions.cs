namespace BraroLin.TSC.Actions {
    using System.Xml.Serialization;

    /// <summary>
    /// Дополнительные действия компоненты (Actions.xml).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class Actions {

        private static System.Xml.Serialization.XmlSerializer serializer;

        public Actions() {
            this.Action = new System.Collections.Generic.List<Action>();
        }

        [System.Xml.Serialization.XmlElementAttribute("Action")]
        public System.Collections.Generic.List<Action> Action {
            get;
            set;
        }

        private static System.Xml.Serialization.XmlSerializer Serializer {
            get {
                if ((serializer == null)) {
                    serializer = new System.Xml.Serialization.XmlSerializerFactory().CreateSerializer(typeof(Actions));
                }
                return serializer;
            }
        }

        public static bool Deserialize(string input, out Actions obj, out System.Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = Deserialize(input);
                return true;
            }
            catch (System.Exception ex) {
                exception = ex;
                return false;
            }
        }

        public static Actions Deserialize(string input) {
            System.IO.StringReader reader = null;
            try {
                reader = new System.IO.StringReader(input);
                return ((Actions)(Serializer.Deserialize(System.Xml.XmlReader.Create(reader))));
            }
            finally {
                if ((reader != null)) {
                    reader.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Дополнительное действие.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Action {

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ActionName Name {
            get;
            set;
        }
    }
}
