namespace BraroLin.TSC.Printer.Labels {
    using System.Xml.Serialization;

    /// <summary>
    /// Запись форматирования поля этикетки.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class FormattingRecord {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FieldName {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Static {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValueSpecified {
            get;
            set;
        }
    }

    /// <summary>
    /// Запись форматирования поля, размещаемого на этикетке (размеры в мм, поворот 0, 90, 180 или 270 градусов).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class PositioningFormattingRecord : FormattingRecord {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Left {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Top {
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

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HeightSpecified {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ushort Orientation {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Formatting Formatting {
            get;
            set;
        }
    }

    /// <summary>
    /// Запись форматирования поля с рамкой.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class WithBorderFormattingRecord : PositioningFormattingRecord {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public LabelFieldBorder Border {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BorderSpecified {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public LabelFieldBorderStyle BorderStyle {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BorderStyleSpecified {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long BorderWidth {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BorderWidthSpecified {
            get;
            set;
        }
    }

    /// <summary>
    /// Текстовое поле (Text).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TextFormattingRecord : WithBorderFormattingRecord {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FontName {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FontNameSpecified {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int FontSize {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FontSizeSpecified {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public LabelFieldFontStyle FontStyle {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FontStyleSpecified {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Multiline {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public LabelHAlign Align {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public LabelVAlign VAlign {
            get;
            set;
        }
    }

    /// <summary>
    /// Поле штрихкода (Barcode).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class BarcodeFormattingRecord : PositioningFormattingRecord {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public BarcodeType Type {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CheckSymbol {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool PrintHRI {
            get;
            set;
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int FontSize {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FontSizeSpecified {
            get;
            set;
        }
    }

    /// <summary>
    /// Поле картинки (Image): картинка в кодировке Base64 в атрибуте Value или в записи этикетки.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ImageFormattingRecord : WithBorderFormattingRecord {
    }

    /// <summary>
    /// Поле пользовательских данных (UserData).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class UserDataFormattingRecord : FormattingRecord {
    }
}
