/*
 * Holds one image field's place in a label template line. FieldName and Value are read through the
 * kept ImageFormattingRecord, so later edits to that record show here; Static and Dpi stay as
 * given at construction.
 */
namespace BraroLin.TSC.Printer.Labels.Templates
{
    public class ImagePlaceholderElement : ITemplateLineElement
    {
        public ImagePlaceholderElement(ImageFormattingRecord formattingRecord, bool isStatic, ushort dpi)
        {
            FormattingRecord = formattingRecord;
            Static = isStatic;
            Dpi = dpi;
        }

        public ImageFormattingRecord FormattingRecord { get; private set; }

        public string FieldName { get { return FormattingRecord.FieldName; } }

        public bool Static { get; private set; }

        public string Value { get { return FormattingRecord.Value; } }

        public ushort Dpi { get; private set; }

        public override string ToString()
        {
            // The doubled braces print literal braces around the field list.
            return string.Format("ImagePlaceholderElement{{FieldName={0},Static={1},Dpi={2}}}",
               FieldName, Static, Dpi);
        }
    }
}
