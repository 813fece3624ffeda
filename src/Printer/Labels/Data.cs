namespace BraroLin.TSC.Printer.Labels {
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// Пакет этикеток: описание форматирования шаблона (Formatting) и данные этикеток (Labels).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class Data {

        private static System.Xml.Serialization.XmlSerializer serializer;

        public Data() {
            this.Labels = new System.Collections.Generic.List<Label>();
        }

        [System.Xml.Serialization.XmlElementAttribute()]
        public Formatting Formatting {
            get;
            set;
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Label", IsNullable = false)]
        public System.Collections.Generic.List<Label> Labels {
            get;
            set;
        }

        public Formatting GetFormatting() {
            return this.Formatting;
        }

        public System.Collections.Generic.IEnumerable<Label> GetLabels() {
            return this.Labels;
        }

        /// <summary>
        /// Связывает записи форматирования с секцией Formatting, в которой они заданы.
        /// </summary>
        public Data ProcessNestedMembers() {
            if ((this.Formatting != null)) {
                foreach (var record in this.Formatting.GetFormattingRecords().OfType<PositioningFormattingRecord>()) {
                    record.Formatting = this.Formatting;
                }
            }
            return this;
        }

        private static System.Xml.Serialization.XmlSerializer Serializer {
            get {
                if ((serializer == null)) {
                    serializer = new System.Xml.Serialization.XmlSerializerFactory().CreateSerializer(typeof(Data));
                }
                return serializer;
            }
        }

        public static bool Deserialize(string input, out Data obj, out System.Exception exception) {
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

        public static Data Deserialize(string input) {
            System.IO.StringReader reader = null;
            try {
                reader = new System.IO.StringReader(input);
                return ((Data)(Serializer.Deserialize(System.Xml.XmlReader.Create(reader))));
            }
            finally {
                if ((reader != null)) {
                    reader.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Этикетка: значения полей (Record) и количество копий (Quantity).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Label {

        public Label() {
            this.Record = new System.Collections.Generic.List<LabelRecord>();
        }

        [System.Xml.Serialization.XmlElementAttribute("Record")]
        public System.Collections.Generic.List<LabelRecord> Record {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Quantity {
            get;
            set;
        }
    }

    /// <summary>
    /// Значение поля этикетки.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class LabelRecord {

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FieldName {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value {
            get;
            set;
        }
    }
}
