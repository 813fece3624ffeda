namespace BraroLin.TSC.Settings
{
    using System.Linq;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Settings
    {
        private static System.Xml.Serialization.XmlSerializer _serializer;

        public System.Collections.Generic.IEnumerable<Parameter> GetParameters()
        {
            return GetGroups().SelectMany(g => g.GetParameters())
                .Concat(GetPages().SelectMany(p => p.GetParameters()))
                .Concat(GetRootParameters());
        }

        public System.Collections.Generic.IEnumerable<Parameter> GetRootParameters()
        {
            return Items.OfType<Parameter>();
        }

        public System.Collections.Generic.IEnumerable<Group> GetGroups()
        {
            return Items.OfType<Group>();
        }

        public System.Collections.Generic.IEnumerable<Page> GetPages()
        {
            return Items.OfType<Page>();
        }

        /// <remarks/>
        [XmlElement("Parameter", typeof(Parameter), Order = 0)]
        [XmlElement("Group", typeof(Group), Order = 0)]
        [XmlElement("Page", typeof(Page), Order = 0)]
        public System.Collections.Generic.List<object> Items
        {
            get { return _items; }
            set { _items = value; }
        }
        private System.Collections.Generic.List<object> _items = new System.Collections.Generic.List<object>();

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ItemsSpecified
        {
            get
            {
                return this._itemsFieldSpecified;
            }
            set
            {
                this._itemsFieldSpecified = value;
            }
        }

        private bool _itemsFieldSpecified;

        private static System.Xml.Serialization.XmlSerializer Serializer
        {
            get
            {
                if (_serializer == null)
                {
                    _serializer = new System.Xml.Serialization.XmlSerializer(typeof(Settings));
                }
                return _serializer;
            }
        }

        public virtual string Serialize()
        {
            using (var memoryStream = new System.IO.MemoryStream())
            {
                var writerSettings = new System.Xml.XmlWriterSettings();
                writerSettings.Indent = true;
                var xmlWriter = System.Xml.XmlWriter.Create(memoryStream, writerSettings);
                Serializer.Serialize(xmlWriter, this);
                memoryStream.Seek(0L, System.IO.SeekOrigin.Begin);
                using (var streamReader = new System.IO.StreamReader(memoryStream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }

        public static bool Deserialize(string input, out Settings obj, out System.Exception exception)
        {
            exception = null;
            obj = null;
            try
            {
                obj = Deserialize(input);
                return true;
            }
            catch (System.Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        public static bool Deserialize(string input, out Settings obj)
        {
            System.Exception exception;
            return Deserialize(input, out obj, out exception);
        }

        public static Settings Deserialize(string input)
        {
            using (var stringReader = new System.IO.StringReader(input))
            {
                return (Settings)Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader));
            }
        }

        public static Settings Deserialize(System.IO.Stream s)
        {
            return (Settings)Serializer.Deserialize(s);
        }

        public virtual bool SaveToFile(string fileName, out System.Exception exception)
        {
            exception = null;
            try
            {
                SaveToFile(fileName);
                return true;
            }
            catch (System.Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        public virtual void SaveToFile(string fileName)
        {
            string xml = Serialize();
            var fileInfo = new System.IO.FileInfo(fileName);
            using (var streamWriter = fileInfo.CreateText())
            {
                streamWriter.WriteLine(xml);
            }
        }

        public static bool LoadFromFile(string fileName, out Settings obj, out System.Exception exception)
        {
            exception = null;
            obj = null;
            try
            {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (System.Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        public static bool LoadFromFile(string fileName, out Settings obj)
        {
            System.Exception exception;
            return LoadFromFile(fileName, out obj, out exception);
        }

        public static Settings LoadFromFile(string fileName)
        {
            string xml;
            using (var fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            using (var streamReader = new System.IO.StreamReader(fileStream))
            {
                xml = streamReader.ReadToEnd();
            }
            return Deserialize(xml);
        }
    }
}
