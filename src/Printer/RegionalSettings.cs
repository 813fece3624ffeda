/*
 * Plain value pair of code page and country text, with no validation.
 */
using BraroLin.TSC.Printer.TSPL;

namespace BraroLin.TSC.Printer {
    struct RegionalSettings {
        public string CodePage { get; set; }
        public string Country { get; set; }
    }
}
