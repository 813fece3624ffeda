/*
 * Builds label packages from XML with LabelPrinter.GetLabelsPackage and turns their formatting
 * into a template with LabelTemplate.Create at 203 dpi. It then checks the TSPL text or the
 * rejection code that comes out. Package and Template wrap a Formatting fragment into a whole Data
 * document, so each test varies only the formatting. The expected numbers match 8 dots per
 * millimetre, and a label wider than high has its coordinates swapped. Rejections are read through
 * StateErrors.Of as the ErrorCode of the thrown StateException.
 */
using System.Linq;
using BraroLin.TSC.Printer;
using BraroLin.TSC.Printer.Labels;
using BraroLin.TSC.Printer.Labels.Templates;
using BraroLin.TSC.Printer.TSPL;
using Xunit;

namespace BraroLin.TSC.Tests
{
    /// <summary>
    /// PrintLabels up to LabelTemplate.GetLabelsTspl, which Mono cannot run: the package, the template and its TSPL.
    /// </summary>
    public class LabelTemplateTests
    {
        private static Data Package(string formatting)
        {
            // The empty Labels element completes the document around the formatting fragment.
            return LabelPrinter.GetLabelsPackage("<Data>" + formatting + "<Labels /></Data>");
        }

        private static string Template(string formatting)
        {
            // Passes 203 dpi and an empty string array, and returns the whole template as TSPL
            // text.
            return LabelTemplate.Create(203, new string[0], Package(formatting).GetFormatting()).ToString();
        }

        [Fact]
        public void PrintLabelsPackageGivesTheTemplateTspl()
        {
            var package = LabelPrinter.GetLabelsPackage(
                "<Data><Formatting Width=\"58\" Height=\"40\">" +
                "<Barcode FieldName=\"Code\" Type=\"EAN13\" Left=\"2\" Top=\"12\" Width=\"40\" Height=\"15\" PrintHRI=\"true\" /></Formatting>" +
                "<Labels><Label Quantity=\"2\"><Record FieldName=\"Code\" Value=\"4600000000008\" /></Label>" +
                "<Label Quantity=\"1\"><Record FieldName=\"Code\" Value=\"4600000000015\" /></Label></Labels></Data>");

            // Labels keep their document order, each with its own Quantity.
            Assert.Equal(new[] { 2, 1 }, package.GetLabels().Select(l => l.Quantity));
            Assert.Equal("4600000000015", package.GetLabels().Last().Record.Single().Value);

            // Worked numbers for the barcode below: y 16 is Left 2 mm × 8, and x 224 is the 40 mm
            // label height (320 dots) less Top 12 mm (96 dots). The height 120 is 15 mm × 8, and
            // the rotation becomes 90.
            var tspl = LabelTemplate.Create(203, new string[0], package.GetFormatting()).ToString();
            // Landscape (wider than high): the size turns, x runs from the label's height, y from Left.
            Assert.StartsWith("SIZE 40 mm, 58 mm\nGAP 2 mm, 0 mm\nDIRECTION 1,0\n", tspl);
            Assert.Contains("CLS\nCODEPAGE 1251", tspl);
            Assert.Contains("BARCODE 224,16,\"EAN13\",120,2,90,3,3,0,\"", tspl);
            Assert.Contains("PRINT ", tspl);
        }

        [Fact]
        public void GetLabelsPackageRejectsMalformedXmlAndXmlAgainstTheSchema()
        {
            // An unclosed document and a Label with neither attributes nor Record both fail with
            // XmlInvalid.
            Assert.Equal(ErrorCode.XmlInvalid, StateErrors.Of(() => LabelPrinter.GetLabelsPackage("<Data><Labels>")));
            Assert.Equal(ErrorCode.XmlInvalid, StateErrors.Of(() => LabelPrinter.GetLabelsPackage("<Data><Labels><Label /></Labels></Data>")));
        }

        [Fact]
        public void CreateRejectsFormattingOrientationStaticFieldsWithoutValueUserDataAndLinearBarcodesWithoutHeight()
        {
            // Four separately invalid formattings: an Orientation on the Formatting itself, a
            // static Text without Value, a UserData with only a FieldName, and a Code128 barcode
            // without Height.
            Assert.Equal(ErrorCode.FormattingInvalid, StateErrors.Of(() => Template("<Formatting Width=\"40\" Height=\"58\" Orientation=\"90\" />")));
            Assert.Equal(ErrorCode.FormattingInvalid, StateErrors.Of(() => Template("<Formatting Width=\"40\" Height=\"58\"><Text FieldName=\"A\" Static=\"true\" /></Formatting>")));
            Assert.Equal(ErrorCode.FormattingInvalid, StateErrors.Of(() => Template("<Formatting Width=\"40\" Height=\"58\"><UserData FieldName=\"A\" /></Formatting>")));
            Assert.Equal(ErrorCode.FormattingInvalid, StateErrors.Of(() => Template("<Formatting Width=\"40\" Height=\"58\"><Barcode FieldName=\"A\" Type=\"Code128\" /></Formatting>")));
        }

        [Fact]
        public void BarcodeCommandsFollowTheirFamily()
        {
            var tspl = Template("<Formatting Width=\"40\" Height=\"58\">" +
                "<Barcode FieldName=\"A\" Type=\"Code128\" Left=\"2\" Top=\"3\" Height=\"10\" Orientation=\"180\" />" +
                "<Barcode FieldName=\"B\" Type=\"Code39\" CheckSymbol=\"true\" Left=\"2\" Top=\"3\" Height=\"10\" />" +
                "<Barcode FieldName=\"C\" Type=\"EAN13\" Value=\"4600000000008\" Left=\"2\" Top=\"3\" Width=\"26\" Height=\"10\" />" +
                "<Barcode FieldName=\"D\" Type=\"QRCode\" Left=\"2\" Top=\"3\" />" +
                "<Barcode FieldName=\"E\" Type=\"DataMatrix\" Left=\"2\" Top=\"3\" />" +
                "<Barcode FieldName=\"F\" Type=\"PDF417\" Left=\"2\" Top=\"3\" /></Formatting>");

            Assert.StartsWith("SIZE 40 mm, 58 mm\n", tspl);
            // The label is portrait, so x 16 and y 24 are Left 2 mm and Top 3 mm at 8 dots. The
            // 180° Code128 adds its 80-dot height to y, giving 104, and each family gets its own
            // type name and width numbers.
            Assert.Contains("BARCODE 16,104,\"128\",80,0,180,1,1,3,\"", tspl);
            Assert.Contains("BARCODE 16,24,\"39C\",80,0,0,1,3,0,\"", tspl);
            Assert.Contains("BARCODE 16,24,\"EAN13\",80,0,0,2,2,0,\"", tspl);
            // The two-dimensional codes take no height and get their own commands at the same
            // 16,24 origin.
            Assert.Contains("QRCODE 16,24,M,3,A,0,\"", tspl);
            Assert.Contains("DMATRIX 16,24,0,0,r0,\"", tspl);
            Assert.Contains("PDF417 16,24,0,0,0,\"", tspl);
        }

        [Fact]
        public void GetImageDataGivesTheBitmapAndRejectsTextThatIsNotBase64()
        {
            var image = Package("<Formatting Width=\"40\" Height=\"58\"><Image FieldName=\"Logo\" Left=\"1\" Top=\"1\" Width=\"4\" Height=\"4\" /></Formatting>")
                .GetFormatting().GetFormattingRecords().OfType<ImageFormattingRecord>().Single();
            // A Base64 PNG passed to GetImageData as the image content.
            const string png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";

            var data = TsplHelper.GetImageData(203, image, png);
            // The header is x 8 and y 8 (1 mm), 4 bytes per row for the 32-dot width, 32 rows and
            // mode 0. The length check proves exactly 4 × 32 bitmap bytes follow.
            Assert.StartsWith("8,8,4,32,0,", data);
            Assert.Equal("8,8,4,32,0,".Length + 4 * 32, data.Length);
            // Plain text in place of Base64 gives ImageInvalid.
            Assert.Equal(ErrorCode.ImageInvalid, StateErrors.Of(() => TsplHelper.GetImageData(203, image, "not an image")));

            // Landscape (wider than high): x runs back from the label's height less the turned image, y from Left.
            var turned = Package("<Formatting Width=\"58\" Height=\"40\"><Image FieldName=\"Logo\" Left=\"1\" Top=\"1\" Width=\"4\" Height=\"4\" /></Formatting>")
                .GetFormatting().GetFormattingRecords().OfType<ImageFormattingRecord>().Single();
            // 280 is the 320-dot label height less the 8-dot Top less the 32-dot turned image.
            Assert.StartsWith("280,8,4,32,0,", TsplHelper.GetImageData(203, turned, png));
        }
    }
}
