/*
 * Turns a label layout and per-label field values into TSPL printer commands. Create builds an
 * ordered list of template lines once: a header sized from the layout, one line per formatting
 * record from TsplHelper.GetCommand, and a footer holding a label-count slot. GetLabelsTspl then
 * walks that list once per label. It draws each TextTemplateLine with WPF into a field-sized
 * image, reduces the image to one bit per pixel and emits it as a BITMAP command. It assembles
 * every other line from its elements by substituting field values, image data and the label
 * quantity. The formatting kept from Create is also used to reject label records whose FieldName
 * it doesn't define.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.Windows;
using Bitmap = System.Drawing.Bitmap;
using Rectangle = System.Drawing.Rectangle;
using BitmapData = System.Drawing.Imaging.BitmapData;
using ImageLockMode = System.Drawing.Imaging.ImageLockMode;

namespace BraroLin.TSC.Printer.Labels.Templates
{
/// <summary>
/// Instances come only from Create, so _lines always starts with the header line and ends with the
/// footer line. Nothing but Create writes to _lines, so one template can render any number of label
/// batches.
/// </summary>
public class LabelTemplate
    {
        /// <summary>
        /// Size in WPF units (1/96 inch) used when a record gives no FontSize. GetLabelsTspl scales
        /// it by dpi / 96 with integer division, so at 203 dpi it becomes 2842 / 96 = 29 dots,
        /// truncated.
        /// </summary>
        private const int DEFAULT_FONT_SIZE = 14;
        /// <summary>
        /// Border width in tenths of a millimetre, used when BorderWidthSpecified is false.
        /// GetLabelsTspl divides it by 10 before converting, so the default gives 0.1 mm.
        /// </summary>
        private const long DEFAULT_BORDER_WIDTH = 1;

        /// <summary>
        /// Template lines in output order: header, one per formatting record, then footer.
        /// </summary>
        private List<TemplateLine> _lines = new List<TemplateLine>();
        /// <summary>
        /// Layout the template was built from; GetLabelsTspl reads its records again to check each
        /// label's FieldNames.
        /// </summary>
        private Formatting _formatting;

        /// <summary>
        /// Private, so Create, which also fills _lines, is the only way to get an instance.
        /// </summary>
        private LabelTemplate(Formatting formatting)
        {
            _formatting = formatting;
        }

        /// <summary>
        /// Returns new instance of template
        /// </summary>
        /// <param name="formatting"></param>
        /// <returns></returns>
        public static LabelTemplate Create(ushort dpi, IEnumerable<string> fontFiles, Formatting formatting)
        {
            #region Orientation must not be present

            // A Formatting with an explicit Orientation is refused before anything is built; the
            // State error is turned into an exception and thrown.
            if (formatting.OrientationSpecified) throw State.GetFormattingInvalidError("Атрибут Orientation в секции Formatting не может присутствовать.").ToException();

            #endregion

            // The instance is filled in three stages, and their order is the output order: header,
            // field commands, footer.
            var template = new LabelTemplate(formatting);
            // When IsLandscapeOrientation is true, Height goes in as the first size and Width as
            // the second. With Width 100 and Height 50 that gives (50, 100) in landscape and (100,
            // 50) otherwise. The header text is followed by a newline and the shared _delimiter.
            template._lines.Add(new TemplateLine()
                .AddElement(new TsplCodeElement(TSPL.TsplHelper.GetTemplateHeader(formatting.IsLandscapeOrientation ? formatting.Height : formatting.Width, formatting.IsLandscapeOrientation ? formatting.Width : formatting.Height, formatting.Orientation)))
                .AddElement(new TsplCodeElement(Environment.NewLine))
                .AddElement(new TsplCodeElement(_delimiter)));

            // One command line per formatting record, in the order GetFormattingRecords yields
            // them. GetCommand may return a TextTemplateLine, which GetLabelsTspl renders as a
            // bitmap instead of copying its elements.
            foreach (var record in formatting.GetFormattingRecords())
            {
                // The dpi and fontFiles given to Create go to every record. GetLabelsTspl takes
                // its own dpi argument for drawing text fields.
                template._lines.Add(TSPL.TsplHelper.GetCommand(dpi, fontFiles, record));
            }

            // Footer: fixed footer text, then a LabelCountElement that GetLabelsTspl replaces with
            // each label's Quantity, then a newline.
            template._lines.Add(new TemplateLine().AddElement(new TsplCodeElement(TSPL.TsplHelper.GetTemplateFooter()))
                .AddElement(new LabelCountElement())
                .AddElement(new TsplCodeElement(Environment.NewLine)));

            return template;
        }
        /// <summary>
        /// Builds one string for all labels. It validates field names first, then emits the whole
        /// template once per label, with each copy followed by a blank line. An empty labels
        /// sequence passes validation and returns an empty string. An unknown FieldName throws
        /// before any output is produced.
        /// </summary>
        public string GetLabelsTspl(ushort dpi, IEnumerable<Label> labels)
        {
            #region Check FieldName presence
            // Checks every record of every label against the formatting's FieldNames. Only unknown
            // names are rejected. Formatting fields that a label leaves out are handled later,
            // either by falling back to the record's own Value or by skipping that field.
            for (int i = 0; i < labels.Count(); i++)
            {
                var recs = labels.ElementAt(i).Record;
                for (int j = 0; j < recs.Count; j++)
                {
                    var rec = recs[j];
                    // The error gives 1-based record and label positions and lists every known
                    // FieldName, quoted and comma-separated: records A and B give 'A', 'B'. The
                    // Aggregate adds a separator only once the accumulated text is non-empty.
                    if (!_formatting.GetFormattingRecords().Any(fr => fr.FieldName == rec.FieldName)) throw State.GetLabelInvalidError(String.Format("Значение '{0}' атрибута FieldName cекции Record #{1} в секции Label #{2} в секции набора данных для формирования этикеток (Labels) не найдено среди значений ({3}) атрибута FieldName в секции описания форматирования шаблона этикетки (Formatting)", rec.FieldName, j + 1, i + 1, _formatting.GetFormattingRecords().Aggregate(String.Empty, (workingSentence, next) => workingSentence + (String.IsNullOrEmpty(workingSentence) ? String.Empty : ", ") + String.Format("'{0}'", next.FieldName)))).ToException();
                }
            }
            #endregion

            // Collects the commands of every label and is returned once all labels are done.
            StringBuilder template = new StringBuilder();

            #region Main part

            // Labels are emitted in sequence order, each as a full pass over _lines.
            foreach (var label in labels)
            {
                foreach (var line in this._lines)
                {
                    // Text fields are rasterised separately for each label because their content
                    // differs per label. The resulting BITMAP command replaces the line's own
                    // elements entirely.
                    if (line is TextTemplateLine)
                    {
                        var fr = ((TextTemplateLine)line).FormattingRecord;
                        // The first label record with a matching FieldName wins; later records
                        // with the same name are ignored.
                        var lr = label.Record.FirstOrDefault(lr_ => lr_.FieldName == fr.FieldName);

                        string lrValue = null;
                        // A formatting Value acts as the fallback when the label lacks this field.
                        // It also wins outright for Static records.
                        if (fr.Value != null)
                        {
                            // Static records always show the formatting Value, even when the label
                            // supplies its own.
                            if (!fr.Static && lr != null)
                            {
                                lrValue = lr.Value;
                            }
                            else lrValue = fr.Value;
                        }
                        else
                        {
                            // With neither a formatting Value nor a label value, continue skips
                            // this field for this label only, drawing nothing; the other fields
                            // still render.
                            if (lr != null) lrValue = lr.Value;
                            else continue;
                        }

                        #region Non-TSPL Implementation

                        ///Non-TSPL Implementation
                        /// All measurements are in device-independent units (1/96th inch per unit)

                        ushort formattingRecord_WidthCorrected = TSPL.TsplHelper.Mm2Dots(dpi, fr.Width);
                        // Height, left and top pass through Mm2Dots with the call's dpi, like the
                        // width above. These dot values also become the bitmap's pixel size and
                        // the BITMAP position. The render target uses 96 DPI, so one drawing unit
                        // is one dot.
                        ushort formattingRecord_HeightCorrected = TSPL.TsplHelper.Mm2Dots(dpi, fr.Height);
                        ushort formattingRecord_LeftCorrected = TSPL.TsplHelper.Mm2Dots(dpi, fr.Left);
                        ushort formattingRecord_TopCorrected = TSPL.TsplHelper.Mm2Dots(dpi, fr.Top);
                        // Integer division: a Mm2Dots result of 8 gives 4 dots of padding, and an
                        // odd 7 gives 3.
                        int padding_Horizontal = TSPL.TsplHelper.Mm2Dots(dpi, 1m) / 2;      //padding of 1mm / 2
                        // Kept separate from the horizontal padding because the rotated cases swap
                        // which padding limits the wrap width and which limits the height.
                        int padding_Vertical = TSPL.TsplHelper.Mm2Dots(dpi, 1m) / 2;      //padding of 1mm / 2

                        #region Context initialization

                        // Each field gets its own DrawingVisual and is drawn in field-local
                        // coordinates with (0,0) at the field's top-left. The field's position on
                        // the label is applied only in the BITMAP command.
                        var drawingVisual = new DrawingVisual();
                        // This context must be closed (ctx.Close below) before the visual is
                        // rendered into the bitmap.
                        DrawingContext ctx = drawingVisual.RenderOpen();

                        #region Paint background with white colour

                        // Fills the whole field first, so areas not covered by text or borders
                        // come out opaque white rather than transparent in the Pbgra32 target.
                        ctx.DrawRectangle(Brushes.White, null, new Rect(
                            0,
                            0,
                            formattingRecord_WidthCorrected,
                            formattingRecord_HeightCorrected
                        ));

                        #endregion

                        #region Font

                        // The parameterless FontFamily is kept when no FontName is given.
                        FontFamily fontFamily = new FontFamily();
                        if (fr.FontNameSpecified)
                        {
                            fontFamily = new FontFamily(fr.FontName);
                        }

                        FontStyle fontStyle = FontStyles.Normal;
                        FontWeight fontWeight = FontWeights.Normal;
                        // Normal style and weight, with no decorations, stay in effect unless
                        // FontStyleSpecified is set.
                        TextDecorationCollection textDecorations = new TextDecorationCollection();
                        // FontStyle is treated as flags and each bit is tested on its own.
                        // Bold|Underline therefore sets the weight and adds one decoration, and
                        // Underline|StrikeOut adds both lines.
                        if (fr.FontStyleSpecified)
                        {
                            if ((fr.FontStyle & LabelFieldFontStyle.Bold) == LabelFieldFontStyle.Bold)
                            {
                                fontWeight = FontWeights.Bold;
                            }
                            if ((fr.FontStyle & LabelFieldFontStyle.Italic) == LabelFieldFontStyle.Italic)
                            {
                                fontStyle = FontStyles.Italic;
                            }
                            if ((fr.FontStyle & LabelFieldFontStyle.Underline) == LabelFieldFontStyle.Underline)
                            {
                                textDecorations.Add(TextDecorations.Underline);
                            }
                            if ((fr.FontStyle & LabelFieldFontStyle.StrikeOut) == LabelFieldFontStyle.StrikeOut)
                            {
                                textDecorations.Add(TextDecorations.Strikethrough);
                            }
                        }

                        // The stretch is always normal; only family, style and weight vary.
                        Typeface typeface = new Typeface(fontFamily, fontStyle, fontWeight, FontStretches.Normal);

                        #endregion

                        // Converts a size in 1/96-inch units to dots with integer arithmetic,
                        // truncating, so text keeps its physical size at any printer resolution.
                        // At 300 dpi a size of 14 gives 4200 / 96 = 43.
                        int fontSize = dpi * (fr.FontSizeSpecified ? fr.FontSize : DEFAULT_FONT_SIZE) / 96;

                        // Lays the value out left to right in black at the dot-based size, on the
                        // white background drawn above.
                        FormattedText formattedText = new FormattedText(
                            lrValue,
                            CultureInfo.CurrentUICulture,
                            FlowDirection.LeftToRight,
                            typeface,
                            fontSize,
                            Brushes.Black
                        );

                        // No ellipsis is inserted when the text doesn't fit.
                        formattedText.Trimming = TextTrimming.None;
                        formattedText.SetTextDecorations(textDecorations);

                        // For quarter turns the text's line direction runs along the field's
                        // height, so the width and height limits are exchanged below.
                        bool isOrientation090or270 = (fr.Orientation == 90 || fr.Orientation == 270);


                        // Only multiline fields get wrap limits. Single-line text keeps
                        // MaxTextWidth at 0, so WPF aligns it around the draw point itself: Center
                        // centres the text on the point and Right ends it there. The placement
                        // code below relies on this difference.
                        if (fr.Multiline)
                        {
                            // Example: a field of 400 x 120 dots with 4 dots of padding wraps at
                            // 392 when unrotated and at 112 at 90 or 270 degrees.
                            formattedText.MaxTextWidth = isOrientation090or270 ?
                                      (formattingRecord_HeightCorrected - 2 * padding_Vertical)
                                    : (formattingRecord_WidthCorrected  - 2 * padding_Horizontal);

                            // The height limit uses the other dimension. For the same 400 x 120
                            // field it is 112 unrotated and 392 at 90 or 270 degrees.
                            formattedText.MaxTextHeight = isOrientation090or270 ?
                                      (formattingRecord_WidthCorrected  - 2 * padding_Horizontal)
                                    : (formattingRecord_HeightCorrected - 2 * padding_Vertical);
                        }

                        // Measured after the wrap limits are set, because wrapping changes both
                        // sizes. Every centring offset and rotation pivot below is derived from
                        // these two values.
                        double formattedText_Width = formattedText.Width;
                        double formattedText_Height = formattedText.Height;

                        // Transforms are pushed in list order. A TranslateTransform listed after a
                        // rotation therefore moves the text in its unrotated frame before that
                        // rotation is applied.
                        var transformations = new List<Transform>();
                        // Default position: the top-left padding corner. The text is drawn here,
                        // unrotated and left-aligned, for any orientation other than 0, 90, 180 or
                        // 270.
                        Point point = new Point(padding_Horizontal, padding_Vertical);

                        #endregion
                        // Unrotated cases change only the draw point and alignment. Vertical
                        // centring uses h / 2 - textHeight / 2 with integer h / 2, so h = 101 and
                        // text height 30 give y = 35.
                        if (fr.Orientation == 0) //0 deg
                        {
                            if (fr.Align == LabelHAlign.Left && fr.VAlign == LabelVAlign.Top)
                            {
                                formattedText.TextAlignment = TextAlignment.Left;
                                point = new Point(padding_Horizontal, padding_Vertical);
                            }
                            else if (fr.Align == LabelHAlign.Left && fr.VAlign == LabelVAlign.Center)
                            {
                                formattedText.TextAlignment = TextAlignment.Left;
                                point = new Point(padding_Horizontal, (formattingRecord_HeightCorrected / 2) - (formattedText_Height / 2d));
                            }
                            else if (fr.Align == LabelHAlign.Left && fr.VAlign == LabelVAlign.Bottom)
                            {
                                formattedText.TextAlignment = TextAlignment.Left;
                                // Bottom alignment puts the text's lower edge at field height
                                // minus padding: h = 120, padding 4 and text height 30 give y =
                                // 86.
                                point = new Point(padding_Horizontal, formattingRecord_HeightCorrected - padding_Vertical - formattedText_Height);
                            }
                            else if (fr.Align == LabelHAlign.Center && fr.VAlign == LabelVAlign.Top)
                            {
                                formattedText.TextAlignment = TextAlignment.Center;
                                // For multiline text the wrap box is MaxTextWidth wide and starts
                                // at w / 2 - MaxTextWidth / 2. With w = 400 and padding 4 that is
                                // 200 - 196 = 4, so Center alignment works inside a box that runs
                                // from padding to padding. A single line is centred on x = w / 2
                                // directly.
                                if (fr.Multiline)
                                    point = new Point((formattingRecord_WidthCorrected / 2) - (formattedText.MaxTextWidth / 2d), padding_Vertical);
                                else
                                    point = new Point(formattingRecord_WidthCorrected / 2, padding_Vertical);
                            }
                            else if (fr.Align == LabelHAlign.Center && fr.VAlign == LabelVAlign.Center)
                            {
                                formattedText.TextAlignment = TextAlignment.Center;
                                if (fr.Multiline)
                                    point = new Point((formattingRecord_WidthCorrected / 2) - (formattedText.MaxTextWidth / 2d), (formattingRecord_HeightCorrected / 2) - (formattedText_Height / 2d));
                                else
                                    point = new Point((formattingRecord_WidthCorrected / 2), (formattingRecord_HeightCorrected / 2) - (formattedText_Height / 2d));
                            }
                            else if (fr.Align == LabelHAlign.Center && fr.VAlign == LabelVAlign.Bottom)
                            {
                                formattedText.TextAlignment = TextAlignment.Center;
                                if (fr.Multiline)
                                    point = new Point((formattingRecord_WidthCorrected / 2) - (formattedText.MaxTextWidth / 2d), formattingRecord_HeightCorrected - padding_Vertical - formattedText_Height);
                                else
                                    point = new Point((formattingRecord_WidthCorrected / 2), formattingRecord_HeightCorrected - padding_Vertical - formattedText_Height);
                            }
                            else if (fr.Align == LabelHAlign.Right && fr.VAlign == LabelVAlign.Top)
                            {
                                formattedText.TextAlignment = TextAlignment.Right;
                                // Multiline boxes start at w - padding - MaxTextWidth (400 - 4 -
                                // 392 = 4 in the example above), so right-aligned lines end at w -
                                // padding. A single line is drawn with its end at that x.
                                if (fr.Multiline)
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal - formattedText.MaxTextWidth, padding_Vertical);
                                else
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal, padding_Vertical);
                            }
                            else if (fr.Align == LabelHAlign.Right && fr.VAlign == LabelVAlign.Center)
                            {
                                formattedText.TextAlignment = TextAlignment.Right;
                                if (fr.Multiline)
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal - formattedText.MaxTextWidth, (formattingRecord_HeightCorrected / 2) - (formattedText_Height / 2d));

                                else
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal, (formattingRecord_HeightCorrected / 2) - (formattedText_Height / 2d));
                            }
                            else if (fr.Align == LabelHAlign.Right && fr.VAlign == LabelVAlign.Bottom)
                            {
                                formattedText.TextAlignment = TextAlignment.Right;
                                if (fr.Multiline)
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal - formattedText.MaxTextWidth, formattingRecord_HeightCorrected - padding_Vertical - formattedText_Height);
                                else
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal, formattingRecord_HeightCorrected - padding_Vertical - formattedText_Height);
                            }
                        }
                        else if (fr.Orientation == 270) //270 deg
                        {
                            // At 270 degrees each case rotates about a pivot and may add a
                            // translate that acts before the rotation. The vertical extent of the
                            // turned block equals the text width, and its horizontal extent equals
                            // the text height.
                            if (fr.Align == LabelHAlign.Left && fr.VAlign == LabelVAlign.Top)
                            {
                                if (fr.Multiline)
                                {
                                    formattedText.TextAlignment = TextAlignment.Left;
                                    point = new Point(padding_Horizontal, padding_Vertical);
                                    // Multiline Left/Top turns the wrapped block about its own
                                    // centre. The translate, applied first, shifts the block by d
                                    // = (textHeight - textWidth) / 2 in both axes. After the
                                    // quarter turn the centre is at (padding + textHeight / 2,
                                    // padding + textWidth / 2), so the turned block's top-left
                                    // corner sits on the padding corner.
                                    transformations.Add(new RotateTransform(270, padding_Horizontal + (formattedText_Width / 2d), padding_Vertical + (formattedText_Height / 2d)));
                                    transformations.Add(new TranslateTransform((formattedText_Height / 2d) - (formattedText_Width / 2d), (formattedText_Height / 2d) - (formattedText_Width / 2d)));
                                }
                                else
                                {
                                    // Right alignment makes the single line end at (padding,
                                    // padding). A 270-degree turn about that point lands the block
                                    // at x from padding to padding + textHeight and y from padding
                                    // to padding + textWidth, reading upward.
                                    formattedText.TextAlignment = TextAlignment.Right;
                                    point = new Point(padding_Horizontal, padding_Vertical);
                                    transformations.Add(new RotateTransform(270, padding_Horizontal, padding_Vertical));
                                }
                            }
                            else if (fr.Align == LabelHAlign.Left && fr.VAlign == LabelVAlign.Center)
                            {
                                if (fr.Multiline)
                                {
                                    formattedText.TextAlignment = TextAlignment.Left;
                                    point = new Point(padding_Horizontal, (formattingRecord_HeightCorrected / 2) - (formattedText_Height / 2d));
                                    // The pivot is the block's own centre, (padding + textWidth /
                                    // 2, h / 2). The y-only translate moves the turned centre to x
                                    // = padding + textHeight / 2, so the block's left edge lands
                                    // on padding and it stays centred on h / 2.
                                    transformations.Add(new RotateTransform(270, padding_Horizontal + (formattedText_Width / 2d), formattingRecord_HeightCorrected / 2));
                                    transformations.Add(new TranslateTransform(0, (formattedText_Height / 2d) - (formattedText_Width / 2d)));
                                }
                                else
                                {
                                    // Centre alignment puts the line's midpoint on (padding, h /
                                    // 2). Turning about that point keeps the text centred
                                    // vertically, with its left edge at padding.
                                    formattedText.TextAlignment = TextAlignment.Center;
                                    point = new Point(padding_Horizontal, (formattingRecord_HeightCorrected / 2));
                                    transformations.Add(new RotateTransform(270, padding_Horizontal, (formattingRecord_HeightCorrected / 2)));
                                }
                            }
                            else if (fr.Align == LabelHAlign.Left && fr.VAlign == LabelVAlign.Bottom)
                            {
                                // Single-line and multiline are handled alike here. The block
                                // turns about (padding, h - padding) and ends with its lower-left
                                // corner there, spanning x from padding to padding + textHeight.
                                // The zero translate changes nothing.
                                formattedText.TextAlignment = TextAlignment.Left;
                                point = new Point(padding_Horizontal, formattingRecord_HeightCorrected - padding_Vertical);
                                transformations.Add(new RotateTransform(270, padding_Horizontal, formattingRecord_HeightCorrected - padding_Vertical));
                                transformations.Add(new TranslateTransform(0, 0));
                            }
                            else if (fr.Align == LabelHAlign.Center && fr.VAlign == LabelVAlign.Top)
                            {
                                if (fr.Multiline)
                                {
                                    formattedText.TextAlignment = TextAlignment.Center;
                                    point = new Point((formattingRecord_WidthCorrected / 2) - (formattedText.MaxTextWidth / 2d), padding_Vertical);
                                    // The translate of (textHeight - textWidth) / 2 along x
                                    // becomes a vertical shift after the turn. The turned block
                                    // ends up centred on w / 2 with its top edge at padding.
                                    transformations.Add(new RotateTransform(270, (formattingRecord_WidthCorrected / 2), padding_Vertical + (formattedText_Height / 2d)));
                                    transformations.Add(new TranslateTransform((formattedText.Height / 2d) - (formattedText.Width / 2d), 0));
                                }
                                else
                                {
                                    // Right alignment ends the line at (w / 2, padding), and the
                                    // translate lifts it by half its height. After the turn it is
                                    // centred on w / 2 and spans y from padding to padding +
                                    // textWidth.
                                    formattedText.TextAlignment = TextAlignment.Right;
                                    point = new Point((formattingRecord_WidthCorrected / 2), padding_Vertical);
                                    transformations.Add(new RotateTransform(270, (formattingRecord_WidthCorrected / 2), padding_Vertical));
                                    transformations.Add(new TranslateTransform(0, -formattedText_Height / 2d));
                                }
                            }
                            else if (fr.Align == LabelHAlign.Center && fr.VAlign == LabelVAlign.Center)
                            {
                                formattedText.TextAlignment = TextAlignment.Center;
                                if (fr.Multiline)
                                    point = new Point((formattingRecord_WidthCorrected / 2) - (formattedText.MaxTextWidth / 2d), (formattingRecord_HeightCorrected / 2));
                                else
                                    point = new Point((formattingRecord_WidthCorrected / 2), (formattingRecord_HeightCorrected / 2));
                                // Both variants first centre the block on (w / 2, h / 2), with the
                                // translate lifting it by half its height. They then turn it about
                                // that same point, so the text stays centred in the field.
                                transformations.Add(new RotateTransform(270, (formattingRecord_WidthCorrected / 2), (formattingRecord_HeightCorrected / 2)));
                                transformations.Add(new TranslateTransform(0, -formattedText_Height / 2d));
                            }
                            else if (fr.Align == LabelHAlign.Center && fr.VAlign == LabelVAlign.Bottom)
                            {
                                if (fr.Multiline)
                                {
                                    formattedText.TextAlignment = TextAlignment.Center;
                                    point = new Point((formattingRecord_WidthCorrected / 2) - (formattedText.MaxTextWidth / 2d), formattingRecord_HeightCorrected - padding_Vertical - formattedText.Height);
                                    // The pivot is the block's centre, and the negative x
                                    // translate becomes a downward shift after the turn. The
                                    // turned block is centred on w / 2 with its bottom edge at h -
                                    // padding.
                                    transformations.Add(new RotateTransform(270, (formattingRecord_WidthCorrected / 2), formattingRecord_HeightCorrected - padding_Vertical - (formattedText_Height / 2d)));
                                    transformations.Add(new TranslateTransform(-((formattedText_Height / 2d) - (formattedText_Width / 2d)), 0));
                                }
                                else
                                {
                                    // Left alignment starts the line at (w / 2, h - padding), and
                                    // the translate lifts it by half its height. After the turn it
                                    // is centred on w / 2 with its bottom edge at h - padding.
                                    formattedText.TextAlignment = TextAlignment.Left;
                                    point = new Point((formattingRecord_WidthCorrected / 2), formattingRecord_HeightCorrected - padding_Vertical);
                                    transformations.Add(new RotateTransform(270, (formattingRecord_WidthCorrected / 2), formattingRecord_HeightCorrected - padding_Vertical));
                                    transformations.Add(new TranslateTransform(0, -formattedText_Height / 2d));
                                }
                            }
                            else if (fr.Align == LabelHAlign.Right && fr.VAlign == LabelVAlign.Top)
                            {
                                formattedText.TextAlignment = TextAlignment.Right;
                                if (fr.Multiline)
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal - formattedText.MaxTextWidth, padding_Vertical);
                                else
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal, padding_Vertical);
                                // In both variants the text's right end sits at the pivot (w -
                                // padding, padding), and the translate lifts it by its full
                                // height. The turned block spans x from w - padding - textHeight
                                // to w - padding and y from padding to padding + textWidth.
                                transformations.Add(new RotateTransform(270, (formattingRecord_WidthCorrected - padding_Horizontal), padding_Vertical));
                                transformations.Add(new TranslateTransform(0, -formattedText_Height));
                            }
                            else if (fr.Align == LabelHAlign.Right && fr.VAlign == LabelVAlign.Center)
                            {
                                if (fr.Multiline)
                                {
                                    formattedText.TextAlignment = TextAlignment.Right;
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal - formattedText.MaxTextWidth, (formattingRecord_HeightCorrected / 2) - formattedText.Height / 2d);
                                    // Multiline Right/Center turns the block about its own centre
                                    // with no translate. The turned block therefore keeps that
                                    // centre, (w - padding - textWidth / 2, h / 2).
                                    transformations.Add(new RotateTransform(270, formattingRecord_WidthCorrected - padding_Horizontal - formattedText.Width / 2d, (formattingRecord_HeightCorrected / 2)));
                                }
                                else
                                {
                                    formattedText.TextAlignment = TextAlignment.Center;
                                    // Centre alignment and the full-height lift put the turned
                                    // line with its right edge at w - padding, centred on h / 2.
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal, (formattingRecord_HeightCorrected / 2));
                                    transformations.Add(new RotateTransform(270, (formattingRecord_WidthCorrected - padding_Horizontal), (formattingRecord_HeightCorrected / 2)));
                                    transformations.Add(new TranslateTransform(0, -formattedText_Height));
                                }
                            }
                            else if (fr.Align == LabelHAlign.Right && fr.VAlign == LabelVAlign.Bottom)
                            {
                                if (fr.Multiline)
                                {
                                    formattedText.TextAlignment = TextAlignment.Right;
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal - formattedText.MaxTextWidth, formattingRecord_HeightCorrected - padding_Vertical - formattedText_Height);
                                    // The turn is about the block's centre, and the translate of
                                    // (textWidth - textHeight) / 2 in both axes moves the turned
                                    // centre to (w - padding - textHeight / 2, h - padding -
                                    // textWidth / 2). The block's bottom-right corner thus sits on
                                    // the padded corner.
                                    transformations.Add(new RotateTransform(270, formattingRecord_WidthCorrected - padding_Horizontal - formattedText_Width / 2d, formattingRecord_HeightCorrected - padding_Vertical - formattedText_Height / 2d));
                                    transformations.Add(new TranslateTransform((formattedText_Width / 2d) - (formattedText_Height / 2d), (formattedText_Width / 2d) - (formattedText_Height / 2d)));
                                }
                                else
                                {
                                    // Left alignment starts the line at the pivot (w - padding, h
                                    // - padding), and the translate lifts it by its height. After
                                    // the turn the block's bottom-right corner is at the pivot.
                                    formattedText.TextAlignment = TextAlignment.Left;
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal, formattingRecord_HeightCorrected - padding_Vertical);
                                    transformations.Add(new RotateTransform(270, (formattingRecord_WidthCorrected - padding_Horizontal), (formattingRecord_HeightCorrected - padding_Vertical)));
                                    transformations.Add(new TranslateTransform(0, -formattedText_Height));
                                }
                            }
                        }
                        else if (fr.Orientation == 180) //180 deg
                        {
                            // At 180 degrees the text is placed exactly as in the unrotated case.
                            // It is then turned about the centre of its own drawn box, the point
                            // plus half the text size in each axis, so it flips in place.
                            if (fr.Align == LabelHAlign.Left && fr.VAlign == LabelVAlign.Top)
                            {
                                formattedText.TextAlignment = TextAlignment.Left;
                                point = new Point(padding_Horizontal, padding_Vertical);
                                // Left cases have no multiline branch; both kinds use the same
                                // point and pivot.
                                transformations.Add(new RotateTransform(180, padding_Horizontal + (formattedText_Width / 2d), padding_Vertical + (formattedText_Height / 2d)));
                            }
                            else if (fr.Align == LabelHAlign.Left && fr.VAlign == LabelVAlign.Center)
                            {
                                formattedText.TextAlignment = TextAlignment.Left;
                                point = new Point(padding_Horizontal, (formattingRecord_HeightCorrected / 2) - (formattedText_Height / 2d));
                                transformations.Add(new RotateTransform(180, padding_Horizontal + (formattedText_Width / 2d), (formattingRecord_HeightCorrected / 2)));
                            }
                            else if (fr.Align == LabelHAlign.Left && fr.VAlign == LabelVAlign.Bottom)
                            {
                                formattedText.TextAlignment = TextAlignment.Left;
                                point = new Point(padding_Horizontal, formattingRecord_HeightCorrected - padding_Vertical - formattedText_Height);
                                transformations.Add(new RotateTransform(180, padding_Horizontal + (formattedText_Width / 2d), formattingRecord_HeightCorrected - padding_Vertical - (formattedText_Height / 2d)));
                            }
                            else if (fr.Align == LabelHAlign.Center && fr.VAlign == LabelVAlign.Top)
                            {
                                formattedText.TextAlignment = TextAlignment.Center;
                                if (fr.Multiline)
                                    point = new Point((formattingRecord_WidthCorrected / 2) - (formattedText.MaxTextWidth / 2d), padding_Vertical);
                                else
                                    point = new Point((formattingRecord_WidthCorrected / 2), padding_Vertical);
                                // A centre-aligned line spans w / 2 ± textWidth / 2, so w / 2 is
                                // its horizontal centre whether it is multiline or not.
                                transformations.Add(new RotateTransform(180, (formattingRecord_WidthCorrected / 2), padding_Vertical + (formattedText_Height / 2d)));
                            }
                            else if (fr.Align == LabelHAlign.Center && fr.VAlign == LabelVAlign.Center)
                            {
                                formattedText.TextAlignment = TextAlignment.Center;
                                if (fr.Multiline)
                                    point = new Point((formattingRecord_WidthCorrected / 2) - (formattedText.MaxTextWidth / 2d), (formattingRecord_HeightCorrected / 2) - (formattedText_Height / 2d));
                                else
                                    point = new Point((formattingRecord_WidthCorrected / 2), (formattingRecord_HeightCorrected / 2) - (formattedText_Height / 2d));
                                transformations.Add(new RotateTransform(180, (formattingRecord_WidthCorrected / 2), (formattingRecord_HeightCorrected / 2)));
                            }
                            else if (fr.Align == LabelHAlign.Center && fr.VAlign == LabelVAlign.Bottom)
                            {
                                formattedText.TextAlignment = TextAlignment.Center;
                                if (fr.Multiline)
                                    point = new Point((formattingRecord_WidthCorrected / 2) - (formattedText.MaxTextWidth / 2d), formattingRecord_HeightCorrected - padding_Vertical - formattedText_Height);
                                else
                                    point = new Point((formattingRecord_WidthCorrected / 2), formattingRecord_HeightCorrected - padding_Vertical - formattedText_Height);
                                transformations.Add(new RotateTransform(180, (formattingRecord_WidthCorrected / 2), formattingRecord_HeightCorrected - padding_Vertical - (formattedText_Height / 2d)));
                            }
                            else if (fr.Align == LabelHAlign.Right && fr.VAlign == LabelVAlign.Top)
                            {
                                formattedText.TextAlignment = TextAlignment.Right;
                                if (fr.Multiline)
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal - formattedText.MaxTextWidth, padding_Vertical);
                                else
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal, padding_Vertical);
                                transformations.Add(new RotateTransform(180, formattingRecord_WidthCorrected - padding_Horizontal - (formattedText_Width / 2d), padding_Vertical + (formattedText_Height / 2d)));
                            }
                            else if (fr.Align == LabelHAlign.Right && fr.VAlign == LabelVAlign.Center)
                            {
                                formattedText.TextAlignment = TextAlignment.Right;
                                if (fr.Multiline)
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal - formattedText.MaxTextWidth, (formattingRecord_HeightCorrected / 2) - (formattedText_Height / 2d));
                                else
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal, (formattingRecord_HeightCorrected / 2) - (formattedText_Height / 2d));
                                transformations.Add(new RotateTransform(180, formattingRecord_WidthCorrected - padding_Horizontal - (formattedText_Width / 2d), (formattingRecord_HeightCorrected / 2)));
                            }
                            else if (fr.Align == LabelHAlign.Right && fr.VAlign == LabelVAlign.Bottom)
                            {
                                formattedText.TextAlignment = TextAlignment.Right;
                                if (fr.Multiline)
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal - formattedText.MaxTextWidth, formattingRecord_HeightCorrected - padding_Vertical - formattedText_Height);
                                else
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal, formattingRecord_HeightCorrected - padding_Vertical - formattedText_Height);
                                transformations.Add(new RotateTransform(180, formattingRecord_WidthCorrected - padding_Horizontal - (formattedText_Width / 2d), formattingRecord_HeightCorrected - padding_Vertical - (formattedText_Height / 2d)));
                            }
                        }
                        else if (fr.Orientation == 90) //90 deg
                        {
                            // At 90 degrees every case leaves the turned block touching the padded
                            // edges named by Align and VAlign, or centred on the field's middle
                            // line for Center. The translate terms undo the pivot offset caused by
                            // the block's width and height trading places.
                            if (fr.Align == LabelHAlign.Left && fr.VAlign == LabelVAlign.Top)
                            {
                                if (fr.Multiline)
                                {
                                    formattedText.TextAlignment = TextAlignment.Left;
                                    point = new Point(padding_Horizontal, padding_Vertical);
                                    // The turn is about the block's centre, and the translate of
                                    // -(textHeight - textWidth) / 2 in both axes moves the turned
                                    // centre to (padding + textHeight / 2, padding + textWidth /
                                    // 2). The top-left corner therefore lands on the padding
                                    // corner.
                                    transformations.Add(new RotateTransform(90, padding_Horizontal + (formattedText_Width / 2d), padding_Vertical + (formattedText_Height / 2d)));
                                    transformations.Add(new TranslateTransform(-((formattedText_Height / 2d) - (formattedText_Width / 2d)), -((formattedText_Height / 2d) - (formattedText_Width / 2d))));
                                }
                                else
                                {
                                    formattedText.TextAlignment = TextAlignment.Left;
                                    point = new Point(padding_Horizontal, padding_Vertical);
                                    // The line is lifted by its height, then turned about
                                    // (padding, padding). It ends at x from padding to padding +
                                    // textHeight and y from padding to padding + textWidth,
                                    // reading downward.
                                    transformations.Add(new RotateTransform(90, padding_Horizontal, padding_Vertical));
                                    transformations.Add(new TranslateTransform(0, -formattedText_Height));
                                }
                            }
                            else if (fr.Align == LabelHAlign.Left && fr.VAlign == LabelVAlign.Center)
                            {
                                if (fr.Multiline)
                                {
                                    formattedText.TextAlignment = TextAlignment.Left;
                                    point = new Point(padding_Horizontal, (formattingRecord_HeightCorrected / 2) - (formattedText_Height / 2d));
                                    // The pivot is the block's centre, and the y translate becomes
                                    // a horizontal shift after the turn. The block's left edge
                                    // lands on padding, centred on h / 2.
                                    transformations.Add(new RotateTransform(90, padding_Horizontal + (formattedText_Width / 2d), (formattingRecord_HeightCorrected / 2)));
                                    transformations.Add(new TranslateTransform(0, -((formattedText_Height / 2d) - (formattedText_Width / 2d))));
                                }
                                else
                                {
                                    formattedText.TextAlignment = TextAlignment.Center;
                                    point = new Point(padding_Horizontal, (formattingRecord_HeightCorrected / 2));
                                    // Centre alignment and the full-height lift place the turned
                                    // line with its left edge at padding, centred on h / 2.
                                    transformations.Add(new RotateTransform(90, padding_Horizontal, (formattingRecord_HeightCorrected / 2)));
                                    transformations.Add(new TranslateTransform(0, -formattedText_Height));
                                }
                            }
                            else if (fr.Align == LabelHAlign.Left && fr.VAlign == LabelVAlign.Bottom)
                            {
                                if (fr.Multiline)
                                {
                                    formattedText.TextAlignment = TextAlignment.Left;
                                    point = new Point(padding_Horizontal, formattingRecord_HeightCorrected - padding_Vertical - formattedText_Height);
                                    transformations.Add(new RotateTransform(90, padding_Horizontal + (formattedText_Width / 2d), formattingRecord_HeightCorrected - padding_Vertical - (formattedText_Height / 2d)));
                                    transformations.Add(new TranslateTransform((formattedText_Height / 2d) - (formattedText_Width / 2d), (formattedText_Width / 2d) - (formattedText_Height / 2d)));
                                }
                                else
                                {
                                    formattedText.TextAlignment = TextAlignment.Right;
                                    point = new Point(padding_Horizontal, formattingRecord_HeightCorrected - padding_Vertical);
                                    transformations.Add(new RotateTransform(90, padding_Horizontal, formattingRecord_HeightCorrected - padding_Vertical));
                                    transformations.Add(new TranslateTransform(0, -formattedText_Height));
                                }
                            }
                            else if (fr.Align == LabelHAlign.Center && fr.VAlign == LabelVAlign.Top)
                            {
                                if (fr.Multiline)
                                {
                                    formattedText.TextAlignment = TextAlignment.Center;
                                    point = new Point((formattingRecord_WidthCorrected / 2) - (formattedText.MaxTextWidth / 2d), padding_Vertical);
                                    transformations.Add(new RotateTransform(90, (formattingRecord_WidthCorrected / 2), padding_Vertical + (formattedText_Height / 2d)));
                                    transformations.Add(new TranslateTransform(-((formattedText_Height / 2d) - (formattedText_Width / 2d)), 0));
                                }
                                else
                                {
                                    formattedText.TextAlignment = TextAlignment.Left;
                                    point = new Point((formattingRecord_WidthCorrected / 2), padding_Vertical);
                                    transformations.Add(new RotateTransform(90, (formattingRecord_WidthCorrected / 2), padding_Vertical));
                                    transformations.Add(new TranslateTransform(0, -formattedText_Height / 2d));
                                }
                            }
                            else if (fr.Align == LabelHAlign.Center && fr.VAlign == LabelVAlign.Center)
                            {
                                if (fr.Multiline)
                                {
                                    formattedText.TextAlignment = TextAlignment.Center;
                                    point = new Point((formattingRecord_WidthCorrected / 2) - (formattedText.MaxTextWidth / 2d), (formattingRecord_HeightCorrected / 2) - formattedText_Height / 2d);
                                    // The block is centred on (w / 2, h / 2) before turning about
                                    // that same point, so no translate is needed.
                                    transformations.Add(new RotateTransform(90, (formattingRecord_WidthCorrected / 2), (formattingRecord_HeightCorrected / 2)));
                                }
                                else
                                {
                                    formattedText.TextAlignment = TextAlignment.Center;
                                    point = new Point((formattingRecord_WidthCorrected / 2), (formattingRecord_HeightCorrected / 2));
                                    transformations.Add(new RotateTransform(90, (formattingRecord_WidthCorrected / 2), (formattingRecord_HeightCorrected / 2)));
                                    transformations.Add(new TranslateTransform(0, -formattedText_Height / 2d));
                                }
                            }
                            else if (fr.Align == LabelHAlign.Center && fr.VAlign == LabelVAlign.Bottom)
                            {
                                if (fr.Multiline)
                                {
                                    formattedText.TextAlignment = TextAlignment.Center;
                                    point = new Point((formattingRecord_WidthCorrected / 2) - (formattedText.MaxTextWidth / 2d), formattingRecord_HeightCorrected - padding_Vertical - formattedText_Height);
                                    // The x translate becomes a downward shift after the turn. The
                                    // block ends centred on w / 2 with its bottom edge at h -
                                    // padding.
                                    transformations.Add(new RotateTransform(90, (formattingRecord_WidthCorrected / 2), formattingRecord_HeightCorrected - padding_Vertical - (formattedText_Height / 2d)));
                                    transformations.Add(new TranslateTransform((formattedText_Height / 2d) - (formattedText_Width / 2d), 0));
                                }
                                else
                                {
                                    formattedText.TextAlignment = TextAlignment.Right;
                                    point = new Point((formattingRecord_WidthCorrected / 2), formattingRecord_HeightCorrected - padding_Vertical);
                                    transformations.Add(new RotateTransform(90, (formattingRecord_WidthCorrected / 2), (formattingRecord_HeightCorrected - padding_Vertical)));
                                    transformations.Add(new TranslateTransform(0, -formattedText_Height / 2d));
                                }
                            }
                            else if (fr.Align == LabelHAlign.Right && fr.VAlign == LabelVAlign.Top)
                            {
                                if (fr.Multiline)
                                {
                                    formattedText.TextAlignment = TextAlignment.Right;
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal - formattedText.MaxTextWidth, padding_Vertical);
                                    transformations.Add(new RotateTransform(90, formattingRecord_WidthCorrected - padding_Horizontal - (formattedText_Width / 2d), padding_Vertical + (formattedText_Height / 2d)));
                                    transformations.Add(new TranslateTransform(-((formattedText_Height / 2d) - (formattedText_Width / 2d)), (formattedText_Height / 2d) - (formattedText_Width / 2d)));
                                }
                                else
                                {
                                    formattedText.TextAlignment = TextAlignment.Left;
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal, padding_Vertical);
                                    transformations.Add(new RotateTransform(90, (formattingRecord_WidthCorrected - padding_Horizontal), padding_Vertical));
                                    // The left-aligned line starts at (w - padding, padding). A
                                    // 90-degree turn there places the block to the pivot's left,
                                    // with its top-right corner on the pivot, so the zero
                                    // translate is enough.
                                    transformations.Add(new TranslateTransform(0, 0));
                                }
                            }
                            else if (fr.Align == LabelHAlign.Right && fr.VAlign == LabelVAlign.Center)
                            {
                                if (fr.Multiline)
                                {
                                    formattedText.TextAlignment = TextAlignment.Right;
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal - formattedText.MaxTextWidth, (formattingRecord_HeightCorrected / 2) - (formattedText_Height / 2d));
                                    transformations.Add(new RotateTransform(90, formattingRecord_WidthCorrected - padding_Horizontal - (formattedText_Width / 2d), (formattingRecord_HeightCorrected / 2)));
                                    transformations.Add(new TranslateTransform(0, (formattedText_Height / 2d) - (formattedText_Width / 2d)));
                                }
                                else
                                {
                                    formattedText.TextAlignment = TextAlignment.Center;
                                    point = new Point((formattingRecord_WidthCorrected - padding_Horizontal), (formattingRecord_HeightCorrected / 2));
                                    transformations.Add(new RotateTransform(90, (formattingRecord_WidthCorrected - padding_Horizontal), (formattingRecord_HeightCorrected / 2)));
                                    transformations.Add(new TranslateTransform(0, 0));
                                }
                            }
                            else if (fr.Align == LabelHAlign.Right && fr.VAlign == LabelVAlign.Bottom)
                            {
                                if (fr.Multiline)
                                {
                                    formattedText.TextAlignment = TextAlignment.Right;
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal - formattedText.MaxTextWidth, formattingRecord_HeightCorrected - padding_Vertical - formattedText_Height);
                                    // The turn is about the block's centre. The translate of
                                    // (textHeight - textWidth) / 2 in both axes moves the turned
                                    // centre to (w - padding - textHeight / 2, h - padding -
                                    // textWidth / 2), putting the bottom-right corner on the
                                    // padded corner.
                                    transformations.Add(new RotateTransform(90, formattingRecord_WidthCorrected - padding_Horizontal - (formattedText_Width / 2d), formattingRecord_HeightCorrected - padding_Vertical - (formattedText_Height / 2d)));
                                    transformations.Add(new TranslateTransform((formattedText_Height / 2d) - (formattedText_Width / 2d), (formattedText_Height / 2d) - (formattedText_Width / 2d)));
                                }
                                else
                                {
                                    formattedText.TextAlignment = TextAlignment.Right;
                                    point = new Point(formattingRecord_WidthCorrected - padding_Horizontal, formattingRecord_HeightCorrected - padding_Vertical);
                                    transformations.Add(new RotateTransform(90, (formattingRecord_WidthCorrected - padding_Horizontal), (formattingRecord_HeightCorrected - padding_Vertical)));
                                    transformations.Add(new TranslateTransform(0, 0));
                                }
                            }
                        }

                        // Pushed in list order, so the rotation wraps the translate. Each push is
                        // matched by one Pop after drawing, so the borders below are drawn in
                        // plain field coordinates.
                        if (transformations.Count > 0)
                        {
                            foreach (var transformation in transformations)
                            {
                                ctx.PushTransform(transformation);
                            }
                        }

                        // The only text draw; the point and alignment chosen above match the
                        // pushed transforms.
                        ctx.DrawText(formattedText, point);

                        foreach (var item in transformations)
                        {
                            ctx.Pop();
                        }

                        #region Borders

                        // Borders are drawn after the transforms are popped. They are unrotated
                        // and follow the field's own edges whatever the Orientation.
                        if (fr.BorderSpecified)
                        {
                            // BorderWidth is in tenths of a millimetre: 3 becomes 0.3 mm and the
                            // default becomes 0.1 mm, before Mm2Dots turns it into a pen thickness
                            // in dots.
                            decimal borderWidth = ((decimal)((fr.BorderWidthSpecified) ? fr.BorderWidth : DEFAULT_BORDER_WIDTH)) / 10m;

                            ushort borderWidthDots = TSPL.TsplHelper.Mm2Dots(dpi, borderWidth);
                            DashStyle borderStyle = DashStyles.Solid;
                            // A dash pattern is used only when BorderStyle equals Dashed or Dotted
                            // exactly; Double is tested separately as a flag further down. WPF
                            // dash lengths are multiples of pen thickness. So {2, 2} means dashes
                            // and gaps two thicknesses long, and {0, 2} means zero-length dashes
                            // two thicknesses apart.
                            if (fr.BorderStyleSpecified)
                            {
                                if (fr.BorderStyle == LabelFieldBorderStyle.Dashed)
                                {
                                    borderStyle = new DashStyle(new double[] { 2, 2 }, 0);
                                }
                                else if (fr.BorderStyle == LabelFieldBorderStyle.Dotted)
                                {
                                    borderStyle = new DashStyle(new double[] { 0, 2 }, 0);
                                }
                            }
                            // The thickness is in dots, which equal drawing units in the 96-DPI
                            // render.
                            Pen borderPen = new Pen(Brushes.Black, borderWidthDots)
                            {
                                DashStyle = borderStyle
                            };

                            if (fr.Border.HasFlag(LabelFieldBorder.Top))
                            {
                                // Each edge line is inset by half the pen thickness so the whole
                                // stroke lies inside the bitmap. A stroke centred on the edge
                                // itself would lose half its width to clipping.
                                ctx.DrawLine(borderPen, new Point(0, borderPen.Thickness / 2d), new Point(formattingRecord_WidthCorrected, borderPen.Thickness / 2d));

                                // A double border adds a second line centred 2.5 thicknesses in.
                                // With thickness t the first stroke covers 0 to t and the second
                                // 2t to 3t, leaving a gap of one t.
                                if (fr.BorderStyleSpecified && fr.BorderStyle.HasFlag(LabelFieldBorderStyle.Double))
                                {
                                    ctx.DrawLine(borderPen, new Point(0, 2.5 * borderPen.Thickness), new Point(formattingRecord_WidthCorrected, 2.5 * borderPen.Thickness));
                                }
                            }
                            // The bottom edge mirrors the top, measured up from the field height:
                            // with h = 120 and t = 2 the lines are centred at 119 and 115.
                            if (fr.Border.HasFlag(LabelFieldBorder.Bottom))
                            {
                                ctx.DrawLine(borderPen, new Point(0, formattingRecord_HeightCorrected - borderPen.Thickness / 2d), new Point(formattingRecord_WidthCorrected, formattingRecord_HeightCorrected - borderPen.Thickness / 2d));

                                if (fr.BorderStyleSpecified && fr.BorderStyle.HasFlag(LabelFieldBorderStyle.Double))
                                {
                                    ctx.DrawLine(borderPen, new Point(0, formattingRecord_HeightCorrected - 2.5 * borderPen.Thickness), new Point(formattingRecord_WidthCorrected, formattingRecord_HeightCorrected - 2.5 * borderPen.Thickness));
                                }
                            }
                            // The left edge uses the same insets along x: the line is centred at t
                            // / 2, and the second line of a double border at 2.5 t.
                            if (fr.Border.HasFlag(LabelFieldBorder.Left))
                            {
                                ctx.DrawLine(borderPen, new Point(borderPen.Thickness / 2d, 0), new Point(borderPen.Thickness / 2d, formattingRecord_HeightCorrected));

                                if (fr.BorderStyleSpecified && fr.BorderStyle.HasFlag(LabelFieldBorderStyle.Double))
                                {
                                    ctx.DrawLine(borderPen, new Point(2.5 * borderPen.Thickness, 0), new Point(2.5 * borderPen.Thickness, formattingRecord_HeightCorrected));
                                }
                            }
                            // The right edge mirrors the left, measured back from the field width.
                            if (fr.Border.HasFlag(LabelFieldBorder.Right))
                            {
                                ctx.DrawLine(borderPen, new Point(formattingRecord_WidthCorrected - borderPen.Thickness / 2d, 0), new Point(formattingRecord_WidthCorrected - borderPen.Thickness / 2d, formattingRecord_HeightCorrected));

                                if (fr.BorderStyleSpecified && fr.BorderStyle.HasFlag(LabelFieldBorderStyle.Double))
                                {
                                    ctx.DrawLine(borderPen, new Point(formattingRecord_WidthCorrected - 2.5 * borderPen.Thickness, 0), new Point(formattingRecord_WidthCorrected - 2.5 * borderPen.Thickness, formattingRecord_HeightCorrected));
                                }
                            }
                        }

                        #endregion

                        // Closing commits the recorded drawing to drawingVisual, which has to
                        // happen before Render below.
                        ctx.Close();

                        //now convert to Bitmap

                        var renderBitmap = new RenderTargetBitmap((int)formattingRecord_WidthCorrected, (int)formattingRecord_HeightCorrected, 96d, 96d, PixelFormats.Pbgra32);
                        // The target is field-sized in dots at 96 DPI, so one drawing unit maps to
                        // one pixel; anything drawn outside the field is clipped.
                        renderBitmap.Render(drawingVisual);

                        // The WPF image is encoded as BMP in memory so System.Drawing can load it
                        // for the 1-bit conversion and LockBits.
                        MemoryStream bmpStream = new System.IO.MemoryStream();
                        BmpBitmapEncoder bmpEncoder = new BmpBitmapEncoder();
                        bmpEncoder.Frames.Add(BitmapFrame.Create(renderBitmap));
                        bmpEncoder.Save(bmpStream);

                        // GDI+ expects the source stream to stay open while a Bitmap created from
                        // it is in use.
                        Bitmap bitmap = new Bitmap(bmpStream);

                        #endregion

                        // The 32-bit bitmap is disposed when the using block ends, after
                        // ConvertTo1Bit has produced the new image that bitmap now refers to.
                        using (Bitmap rendered = bitmap)
                        {
                            bitmap = TSPL.TsplHelper.ConvertTo1Bit(rendered);
                        }

                        // Locks the converted image in its own pixel format to copy its raw rows.
                        BitmapData origDataLocked = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, bitmap.PixelFormat);

                        int origLength;
                        byte[] origData;
                        try
                        {
                            IntPtr origDataPtr = origDataLocked.Scan0;
                            // Stride is negative for bottom-up images, hence Math.Abs, and the
                            // copy includes each row's padding. If the image is 1 bit per pixel
                            // and 100 pixels wide, a row holds 13 bytes of pixels padded to a
                            // stride of 16. A 50-row image then copies 800 bytes.
                            origLength = Math.Abs(origDataLocked.Stride) * origDataLocked.Height;
                            origData = new byte[origLength];
                            Marshal.Copy(origDataPtr, origData, 0, origLength);
                        }
                        finally
                        {
                            // Releases the lock whether or not the copy succeeds.
                            bitmap.UnlockBits(origDataLocked);
                        }

                        // Bits are palette indices. When entry 0 is white, flipping every byte
                        // turns white pixels into 1s and pixels of the other entry into 0s;
                        // otherwise the data is kept as copied. Row padding bits are flipped as
                        // well.
                        if (bitmap.Palette.Entries[0].ToArgb() == System.Drawing.Color.White.ToArgb())
                        {
                            for (int i = 0; i < origData.Length; i++)
                            {
                                origData[i] = (byte)~origData[i];
                            }
                        }

                        // The pixels are already in origData, so the converted bitmap is released
                        // before the command is built.
                        bitmap.Dispose();

                        // The BITMAP command takes the field's left and top in dots, followed by
                        // the data string that Bitmap2TsplBitmapData builds from the copied bytes
                        // and the locked layout.
                        string cmd = "BITMAP " + String.Format("{0},{1},{2}",
                            formattingRecord_LeftCorrected,
                            formattingRecord_TopCorrected,
                            TSPL.TsplHelper.Bitmap2TsplBitmapData(origData, origDataLocked));

                        template.AppendLine(cmd);
                        // A blank line follows each bitmap command.
                        template.AppendLine();
                    }

                    else //if (line is TemplateLine)
                    {
                        // Non-text lines are built in a buffer so that a line can be discarded
                        // whole when a required value is missing.
                        StringBuilder formattedLine = new StringBuilder();
                        bool failed = false;

                        foreach (var element in line.Elements)
                        {
                            // After a failure the remaining elements are skipped, and the partly
                            // built line is discarded below.
                            if (failed) break;

                            if (element is PlaceholderElement)
                            {
                                PlaceholderElement elemAsPlaceholder = element as PlaceholderElement;
                                var lr = label.Record.FirstOrDefault(lr_ => lr_.FieldName == elemAsPlaceholder.FieldName);

                                // Same choice as for text fields. The element's Value serves as
                                // the fallback and as the fixed value for Static elements.
                                // Otherwise the label's value is used, and with neither the line
                                // fails.
                                if (elemAsPlaceholder.Value != null)
                                {
                                    if (!elemAsPlaceholder.Static && lr != null)
                                    {
                                        // Each double quote in the value is replaced with \["] so
                                        // it doesn't end the quoted string in the TSPL command.
                                        formattedLine.Append(lr.Value.Replace("\"", "\\[\"]"));
                                    }
                                    else formattedLine.Append(elemAsPlaceholder.Value.Replace("\"", "\\[\"]"));
                                }
                                else
                                {
                                    if (lr != null) formattedLine.Append(lr.Value.Replace("\"", "\\[\"]"));
                                    else failed = true;
                                }
                            }

                            else if (element is ImagePlaceholderElement)
                            {
                                // Image values are chosen by the same rule but are passed to
                                // GetImageData without quote escaping.
                                ImagePlaceholderElement elemAsImagePlaceholder = element as ImagePlaceholderElement;
                                var lr = label.Record.FirstOrDefault(lr_ => lr_.FieldName == elemAsImagePlaceholder.FieldName);

                                string lrValue = string.Empty;
                                if (elemAsImagePlaceholder.Value != null)
                                {
                                    if (!elemAsImagePlaceholder.Static && lr != null)
                                    {
                                        lrValue = lr.Value;
                                    }
                                    else lrValue = elemAsImagePlaceholder.Value;
                                }
                                else
                                {
                                    if (lr != null) lrValue = lr.Value;
                                    else failed = true;
                                }

                                if (!failed)
                                {
                                    // Uses the element's own Dpi and FormattingRecord, not this
                                    // method's dpi argument.
                                    formattedLine.Append(TSPL.TsplHelper.GetImageData(elemAsImagePlaceholder.Dpi, elemAsImagePlaceholder.FormattingRecord, lrValue));
                                }
                            }

                            else if (element is LabelCountElement)
                            {
                                // Fills the footer's count slot with this label's Quantity.
                                formattedLine.Append(label.Quantity);
                            }

                            else //if (element is TsplCodeElement)
                            {
                                // Any other element contributes its TSPL text unchanged.
                                formattedLine.Append((element as TsplCodeElement).TsplCode);
                            }

                        }

                        // A failed line is dropped entirely; the rest of the label still renders.
                        if (!failed) template.AppendLine(formattedLine.ToString());
                    }
                }
                // A blank line separates one label's command block from the next.
                template.AppendLine();
            }
            #endregion

            return template.ToString();
        }
        
        /// <summary>
        /// Lists the unfilled template: one line's ToString per output line, joined by newlines.
        /// The separator is added only once the accumulated text is non-empty, so leading lines
        /// whose text is empty produce no blank lines.
        /// </summary>
        public override string ToString()
        {
            return this._lines.Aggregate(String.Empty, (workingSentence, next) => workingSentence + (String.IsNullOrEmpty(workingSentence) ? String.Empty : Environment.NewLine) + next.ToString());
        }

        #region DEBUGGING

        /// <summary>
        /// Draws blue dot on given device-independent (96 DPI) coordinates 
        /// </summary>
        /// <param name="drawingContext"></param>
        /// <param name="centerX"></param>
        /// <param name="centerY"></param>
        private static void DrawBigBlueDot(DrawingContext drawingContext, int centerX, int centerY)
        {
            // Draws a blue circle of radius 3 units at the given point with a zero-width outline,
            // in the same field coordinates as the text drawing.
            drawingContext.DrawEllipse(Brushes.Blue, new Pen(Brushes.Black, 0d), new Point(centerX, centerY), 3d, 3d);
        }
        #endregion
        /// <summary>
        /// Create appends this after the header's newline. It is static, so every template shares
        /// the one value.
        /// </summary>
        private static string _delimiter = "";
    }
}
