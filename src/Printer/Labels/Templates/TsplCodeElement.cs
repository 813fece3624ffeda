/*
 * Wraps a fragment of TSPL printer code as one template line element; ToString gives the code
 * text, or an empty string when it is null.
 */
namespace BraroLin.TSC.Printer.Labels.Templates
{
    public class TsplCodeElement : ITemplateLineElement
    {
        public TsplCodeElement(string tsplCode)
        {
            TsplCode = tsplCode;
        }

        public string TsplCode { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}",
               TsplCode);
        }
    }
}
