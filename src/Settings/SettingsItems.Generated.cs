using System;
using System.Linq;
using System.Xml.Serialization;

namespace BraroLin.TSC.Settings {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Group {
        private static System.Xml.Serialization.XmlSerializer serializer;
        private System.Collections.Generic.List<Parameter> parameterField;
        private string captionField;
        private bool parameterSpecified;
        private bool captionSpecified;

        public System.Collections.Generic.IEnumerable<Parameter> GetParameters() {
            return this.Parameter;
        }

        [System.Xml.Serialization.XmlElementAttribute("Parameter", Order=0)]
        public System.Collections.Generic.List<Parameter> Parameter {
            get {
                return this.parameterField;
            }
            set {
                this.parameterField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Caption {
            get {
                return this.captionField;
            }
            set {
                this.captionField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ParameterSpecified {
            get {
                return this.parameterSpecified;
            }
            set {
                this.parameterSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CaptionSpecified {
            get {
                return this.captionSpecified;
            }
            set {
                this.captionSpecified = value;
            }
        }

        public Group() {
            this.parameterField = new System.Collections.Generic.List<Parameter>();
        }

        private static System.Xml.Serialization.XmlSerializer Serializer {
            get {
                if ((serializer == null)) {
                    serializer = new System.Xml.Serialization.XmlSerializerFactory().CreateSerializer(typeof(Group));
                }
                return serializer;
            }
        }

        public virtual string Serialize() {
            System.IO.StreamReader streamreader = null;
            System.IO.MemoryStream memorystream = null;
            try {
                memorystream = new System.IO.MemoryStream();
                System.Xml.XmlWriterSettings xmlwriterSettings = new System.Xml.XmlWriterSettings();
                xmlwriterSettings.Indent = true;
                System.Xml.XmlWriter xmlwriter = System.Xml.XmlWriter.Create(memorystream, xmlwriterSettings);
                Serializer.Serialize(xmlwriter, this);
                memorystream.Seek(0, System.IO.SeekOrigin.Begin);
                streamreader = new System.IO.StreamReader(memorystream);
                return streamreader.ReadToEnd();
            }
            finally {
                if ((streamreader != null)) {
                    streamreader.Dispose();
                }
                if ((memorystream != null)) {
                    memorystream.Dispose();
                }
            }
        }

        /// <summary>
        /// Deserializes workflow markup into an Group object
        /// </summary>
        /// <param name="input">string workflow markup to deserialize</param>
        /// <param name="obj">Output Group object</param>
        /// <param name="exception">output Exception value if deserialize failed</param>
        /// <returns>true if this XmlSerializer can deserialize the object; otherwise, false</returns>
        public static bool Deserialize(string input, out Group obj, out System.Exception exception) {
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

        public static bool Deserialize(string input, out Group obj) {
            System.Exception exception = null;
            return Deserialize(input, out obj, out exception);
        }

        public static Group Deserialize(string input) {
            System.IO.StringReader stringReader = null;
            try {
                stringReader = new System.IO.StringReader(input);
                return ((Group)(Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader))));
            }
            finally {
                if ((stringReader != null)) {
                    stringReader.Dispose();
                }
            }
        }

        public static Group Deserialize(System.IO.Stream s) {
            return ((Group)(Serializer.Deserialize(s)));
        }

        /// <summary>
        /// Serializes current Group object into file
        /// </summary>
        /// <param name="fileName">full path of outupt xml file</param>
        /// <param name="exception">output Exception value if failed</param>
        /// <returns>true if can serialize and save into file; otherwise, false</returns>
        public virtual bool SaveToFile(string fileName, out System.Exception exception) {
            exception = null;
            try {
                SaveToFile(fileName);
                return true;
            }
            catch (System.Exception e) {
                exception = e;
                return false;
            }
        }

        public virtual void SaveToFile(string fileName) {
            System.IO.StreamWriter streamWriter = null;
            try {
                string xmlString = Serialize();
                System.IO.FileInfo xmlFile = new System.IO.FileInfo(fileName);
                streamWriter = xmlFile.CreateText();
                streamWriter.WriteLine(xmlString);
                streamWriter.Close();
            }
            finally {
                if ((streamWriter != null)) {
                    streamWriter.Dispose();
                }
            }
        }

        /// <summary>
        /// Deserializes xml markup from file into an Group object
        /// </summary>
        /// <param name="fileName">string xml file to load and deserialize</param>
        /// <param name="obj">Output Group object</param>
        /// <param name="exception">output Exception value if deserialize failed</param>
        /// <returns>true if this XmlSerializer can deserialize the object; otherwise, false</returns>
        public static bool LoadFromFile(string fileName, out Group obj, out System.Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (System.Exception ex) {
                exception = ex;
                return false;
            }
        }

        public static bool LoadFromFile(string fileName, out Group obj) {
            System.Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }

        public static Group LoadFromFile(string fileName) {
            System.IO.FileStream file = null;
            System.IO.StreamReader sr = null;
            try {
                file = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                sr = new System.IO.StreamReader(file);
                string xmlString = sr.ReadToEnd();
                sr.Close();
                file.Close();
                return Deserialize(xmlString);
            }
            finally {
                if ((file != null)) {
                    file.Dispose();
                }
                if ((sr != null)) {
                    sr.Dispose();
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Page {
        private static System.Xml.Serialization.XmlSerializer serializer;
        private System.Collections.Generic.List<object> itemsField;
        private string captionField;
        private bool itemsSpecified;
        private bool captionSpecified;

        public System.Collections.Generic.IEnumerable<Parameter> GetParameters() {
            return this.GetGroups().SelectMany(g => g.GetParameters()).Concat(this.GetRootParameters());
        }

        public System.Collections.Generic.IEnumerable<Parameter> GetRootParameters() {
            return this.Items.OfType<Parameter>();
        }

        public System.Collections.Generic.IEnumerable<Group> GetGroups() {
            return this.Items.OfType<Group>();
        }

        [System.Xml.Serialization.XmlElementAttribute("Group", typeof(Group), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("Parameter", typeof(Parameter), Order=0)]
        public System.Collections.Generic.List<object> Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Caption {
            get {
                return this.captionField;
            }
            set {
                this.captionField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ItemsSpecified {
            get {
                return this.itemsSpecified;
            }
            set {
                this.itemsSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CaptionSpecified {
            get {
                return this.captionSpecified;
            }
            set {
                this.captionSpecified = value;
            }
        }

        public Page() {
            this.Items = new System.Collections.Generic.List<object>();
        }

        private static System.Xml.Serialization.XmlSerializer Serializer {
            get {
                if ((serializer == null)) {
                    serializer = new System.Xml.Serialization.XmlSerializerFactory().CreateSerializer(typeof(Page));
                }
                return serializer;
            }
        }

        public virtual string Serialize() {
            System.IO.StreamReader streamreader = null;
            System.IO.MemoryStream memorystream = null;
            try {
                memorystream = new System.IO.MemoryStream();
                System.Xml.XmlWriterSettings xmlwriterSettings = new System.Xml.XmlWriterSettings();
                xmlwriterSettings.Indent = true;
                System.Xml.XmlWriter xmlwriter = System.Xml.XmlWriter.Create(memorystream, xmlwriterSettings);
                Serializer.Serialize(xmlwriter, this);
                memorystream.Seek(0, System.IO.SeekOrigin.Begin);
                streamreader = new System.IO.StreamReader(memorystream);
                return streamreader.ReadToEnd();
            }
            finally {
                if ((streamreader != null)) {
                    streamreader.Dispose();
                }
                if ((memorystream != null)) {
                    memorystream.Dispose();
                }
            }
        }

        /// <summary>
        /// Deserializes workflow markup into an Page object
        /// </summary>
        /// <param name="input">string workflow markup to deserialize</param>
        /// <param name="obj">Output Page object</param>
        /// <param name="exception">output Exception value if deserialize failed</param>
        /// <returns>true if this XmlSerializer can deserialize the object; otherwise, false</returns>
        public static bool Deserialize(string input, out Page obj, out System.Exception exception) {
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

        public static bool Deserialize(string input, out Page obj) {
            System.Exception exception = null;
            return Deserialize(input, out obj, out exception);
        }

        public static Page Deserialize(string input) {
            System.IO.StringReader stringReader = null;
            try {
                stringReader = new System.IO.StringReader(input);
                return ((Page)(Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader))));
            }
            finally {
                if ((stringReader != null)) {
                    stringReader.Dispose();
                }
            }
        }

        public static Page Deserialize(System.IO.Stream s) {
            return ((Page)(Serializer.Deserialize(s)));
        }

        /// <summary>
        /// Serializes current Page object into file
        /// </summary>
        /// <param name="fileName">full path of outupt xml file</param>
        /// <param name="exception">output Exception value if failed</param>
        /// <returns>true if can serialize and save into file; otherwise, false</returns>
        public virtual bool SaveToFile(string fileName, out System.Exception exception) {
            exception = null;
            try {
                SaveToFile(fileName);
                return true;
            }
            catch (System.Exception e) {
                exception = e;
                return false;
            }
        }

        public virtual void SaveToFile(string fileName) {
            System.IO.StreamWriter streamWriter = null;
            try {
                string xmlString = Serialize();
                System.IO.FileInfo xmlFile = new System.IO.FileInfo(fileName);
                streamWriter = xmlFile.CreateText();
                streamWriter.WriteLine(xmlString);
                streamWriter.Close();
            }
            finally {
                if ((streamWriter != null)) {
                    streamWriter.Dispose();
                }
            }
        }

        /// <summary>
        /// Deserializes xml markup from file into an Page object
        /// </summary>
        /// <param name="fileName">string xml file to load and deserialize</param>
        /// <param name="obj">Output Page object</param>
        /// <param name="exception">output Exception value if deserialize failed</param>
        /// <returns>true if this XmlSerializer can deserialize the object; otherwise, false</returns>
        public static bool LoadFromFile(string fileName, out Page obj, out System.Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (System.Exception ex) {
                exception = ex;
                return false;
            }
        }

        public static bool LoadFromFile(string fileName, out Page obj) {
            System.Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }

        public static Page LoadFromFile(string fileName) {
            System.IO.FileStream file = null;
            System.IO.StreamReader sr = null;
            try {
                file = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                sr = new System.IO.StreamReader(file);
                string xmlString = sr.ReadToEnd();
                sr.Close();
                file.Close();
                return Deserialize(xmlString);
            }
            finally {
                if ((file != null)) {
                    file.Dispose();
                }
                if ((sr != null)) {
                    sr.Dispose();
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Parameter {
        private static System.Xml.Serialization.XmlSerializer serializer;
        private System.Collections.Generic.List<Item> choiceListField;
        private ParameterName nameField;
        private string captionField;
        private string descriptionField;
        private ParameterType typeValueField;
        private string fieldFormatField;
        private string defaultValueField;
        private bool readOnlyField;
        private bool readOnlySpecified;
        private string masterParameterNameField;
        private MasterParameterOperation masterParameterOperationField;
        private bool masterParameterOperationSpecified;
        private string masterParameterValueField;
        private bool choiceListSpecified;
        private bool nameSpecified;
        private bool captionSpecified;
        private bool descriptionSpecified;
        private bool typeValueSpecified;
        private bool fieldFormatSpecified;
        private bool defaultValueSpecified;
        private bool masterParameterNameSpecified;
        private bool masterParameterValueSpecified;

        public override string ToString() {
            return String.Format("Parameter{{Name={0}, Caption={1}, TypeValue={2}}}", this.Name, this.Caption, this.TypeValue);
        }

        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable = false)]
        [System.Xml.Serialization.XmlArrayAttribute(Order = 0)]
        public System.Collections.Generic.List<Item> ChoiceList {
            get {
                return this.choiceListField;
            }
            set {
                this.choiceListField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ParameterName Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Caption {
            get {
                return this.captionField;
            }
            set {
                this.captionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ParameterType TypeValue {
            get {
                return this.typeValueField;
            }
            set {
                this.typeValueField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FieldFormat {
            get {
                return this.fieldFormatField;
            }
            set {
                this.fieldFormatField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DefaultValue {
            get {
                return this.defaultValueField;
            }
            set {
                this.defaultValueField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ReadOnly {
            get {
                return this.readOnlyField;
            }
            set {
                this.readOnlyField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ReadOnlySpecified {
            get {
                return this.readOnlySpecified;
            }
            set {
                this.readOnlySpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MasterParameterName {
            get {
                return this.masterParameterNameField;
            }
            set {
                this.masterParameterNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public MasterParameterOperation MasterParameterOperation {
            get {
                return this.masterParameterOperationField;
            }
            set {
                this.masterParameterOperationField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MasterParameterOperationSpecified {
            get {
                return this.masterParameterOperationSpecified;
            }
            set {
                this.masterParameterOperationSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MasterParameterValue {
            get {
                return this.masterParameterValueField;
            }
            set {
                this.masterParameterValueField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ChoiceListSpecified {
            get {
                return this.choiceListSpecified;
            }
            set {
                this.choiceListSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NameSpecified {
            get {
                return this.nameSpecified;
            }
            set {
                this.nameSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CaptionSpecified {
            get {
                return this.captionSpecified;
            }
            set {
                this.captionSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DescriptionSpecified {
            get {
                return this.descriptionSpecified;
            }
            set {
                this.descriptionSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TypeValueSpecified {
            get {
                return this.typeValueSpecified;
            }
            set {
                this.typeValueSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FieldFormatSpecified {
            get {
                return this.fieldFormatSpecified;
            }
            set {
                this.fieldFormatSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DefaultValueSpecified {
            get {
                return this.defaultValueSpecified;
            }
            set {
                this.defaultValueSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MasterParameterNameSpecified {
            get {
                return this.masterParameterNameSpecified;
            }
            set {
                this.masterParameterNameSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MasterParameterValueSpecified {
            get {
                return this.masterParameterValueSpecified;
            }
            set {
                this.masterParameterValueSpecified = value;
            }
        }

        public Parameter() {
            this.choiceListField = new System.Collections.Generic.List<Item>();
        }

        private static System.Xml.Serialization.XmlSerializer Serializer {
            get {
                if ((serializer == null)) {
                    serializer = new System.Xml.Serialization.XmlSerializerFactory().CreateSerializer(typeof(Parameter));
                }
                return serializer;
            }
        }

        public virtual string Serialize() {
            System.IO.StreamReader streamreader = null;
            System.IO.MemoryStream memorystream = null;
            try {
                memorystream = new System.IO.MemoryStream();
                System.Xml.XmlWriterSettings xmlwriterSettings = new System.Xml.XmlWriterSettings();
                xmlwriterSettings.Indent = true;
                System.Xml.XmlWriter xmlwriter = System.Xml.XmlWriter.Create(memorystream, xmlwriterSettings);
                Serializer.Serialize(xmlwriter, this);
                memorystream.Seek(0, System.IO.SeekOrigin.Begin);
                streamreader = new System.IO.StreamReader(memorystream);
                return streamreader.ReadToEnd();
            }
            finally {
                if ((streamreader != null)) {
                    streamreader.Dispose();
                }
                if ((memorystream != null)) {
                    memorystream.Dispose();
                }
            }
        }

        /// <summary>
        /// Deserializes workflow markup into an Parameter object
        /// </summary>
        /// <param name="input">string workflow markup to deserialize</param>
        /// <param name="obj">Output Parameter object</param>
        /// <param name="exception">output Exception value if deserialize failed</param>
        /// <returns>true if this XmlSerializer can deserialize the object; otherwise, false</returns>
        public static bool Deserialize(string input, out Parameter obj, out System.Exception exception) {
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

        public static bool Deserialize(string input, out Parameter obj) {
            System.Exception exception = null;
            return Deserialize(input, out obj, out exception);
        }

        public static Parameter Deserialize(string input) {
            System.IO.StringReader stringReader = null;
            try {
                stringReader = new System.IO.StringReader(input);
                return ((Parameter)(Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader))));
            }
            finally {
                if ((stringReader != null)) {
                    stringReader.Dispose();
                }
            }
        }

        public static Parameter Deserialize(System.IO.Stream s) {
            return ((Parameter)(Serializer.Deserialize(s)));
        }

        /// <summary>
        /// Serializes current Parameter object into file
        /// </summary>
        /// <param name="fileName">full path of outupt xml file</param>
        /// <param name="exception">output Exception value if failed</param>
        /// <returns>true if can serialize and save into file; otherwise, false</returns>
        public virtual bool SaveToFile(string fileName, out System.Exception exception) {
            exception = null;
            try {
                SaveToFile(fileName);
                return true;
            }
            catch (System.Exception e) {
                exception = e;
                return false;
            }
        }

        public virtual void SaveToFile(string fileName) {
            System.IO.StreamWriter streamWriter = null;
            try {
                string xmlString = Serialize();
                System.IO.FileInfo xmlFile = new System.IO.FileInfo(fileName);
                streamWriter = xmlFile.CreateText();
                streamWriter.WriteLine(xmlString);
                streamWriter.Close();
            }
            finally {
                if ((streamWriter != null)) {
                    streamWriter.Dispose();
                }
            }
        }

        /// <summary>
        /// Deserializes xml markup from file into an Parameter object
        /// </summary>
        /// <param name="fileName">string xml file to load and deserialize</param>
        /// <param name="obj">Output Parameter object</param>
        /// <param name="exception">output Exception value if deserialize failed</param>
        /// <returns>true if this XmlSerializer can deserialize the object; otherwise, false</returns>
        public static bool LoadFromFile(string fileName, out Parameter obj, out System.Exception exception) {
            exception = null;
            obj = null;
            try {
                obj = LoadFromFile(fileName);
                return true;
            }
            catch (System.Exception ex) {
                exception = ex;
                return false;
            }
        }

        public static bool LoadFromFile(string fileName, out Parameter obj) {
            System.Exception exception = null;
            return LoadFromFile(fileName, out obj, out exception);
        }

        public static Parameter LoadFromFile(string fileName) {
            System.IO.FileStream file = null;
            System.IO.StreamReader sr = null;
            try {
                file = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                sr = new System.IO.StreamReader(file);
                string xmlString = sr.ReadToEnd();
                sr.Close();
                file.Close();
                return Deserialize(xmlString);
            }
            finally {
                if ((file != null)) {
                    file.Dispose();
                }
                if ((sr != null)) {
                    sr.Dispose();
                }
            }
        }
    }
}
