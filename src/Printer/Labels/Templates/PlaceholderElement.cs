/*
 * Holds one placeholder within a template line: a field name, a static flag and a value, all set
 * once by the constructor because the setters are private.
 */
namespace BraroLin.TSC.Printer.Labels.Templates
{
    public class PlaceholderElement : ITemplateLineElement
    {
        public PlaceholderElement(string fieldName, bool isStatic, string value)
        {
            FieldName = fieldName;
            Static = isStatic;
            Value = value;
        }

        public string FieldName { get; private set; }

        public bool Static { get; private set; }

        public string Value { get; private set; }

        public override string ToString()
        {
            // The doubled braces print as literal braces around the three property values.
            return string.Format("PlaceholderElement{{FieldName={0},Static={1},Value={2}}}",
               FieldName, Static, Value);
        }
    }
}
