namespace BraroLin.TSC.Printer {
    using System.Xml.Serialization;
    using BraroLin.TSC.Printer.Labels;

    /// <summary>
    /// Секция описания форматирования шаблона этикетки (Formatting), размеры в мм.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class Formatting {

        public Formatting() {
            this.Items = new System.Collections.Generic.List<FormattingRecord>();
        }

        [System.Xml.Serialization.XmlElementAttribute("Text", typeof(TextFormattingRecord))]
        [System.Xml.Serialization.XmlElementAttribute("Barcode", typeof(BarcodeFormattingRecord))]
        [System.Xml.Serialization.XmlElementAttribute("Image", typeof(ImageFormattingRecord))]
        [System.Xml.Serialization.XmlElementAttribute("UserData", typeof(UserDataFormattingRecord))]
        public System.Collections.Generic.List<FormattingRecord> Items {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Width {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Height {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ushort Orientation {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool OrientationSpecified {
            get;
            set;
        }

        /// <summary>
        /// Альбомная ориентация: этикетка шире, чем выше.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsLandscapeOrientation {
            get { return this.Width > this.Height; }
        }

        public System.Collections.Generic.IEnumerable<FormattingRecord> GetFormattingRecords() {
            return this.Items;
        }
    }
}
