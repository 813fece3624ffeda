/*
 * Builds TSPL printer command text for labels: a header that sets size, gap, direction and code
 * page; one command prefix per text, barcode or image field; a PRINT footer; and GETSETTING$/OUT
 * query strings for printer information and memory. Field positions and sizes given in millimetres
 * become printer dots through Mm2Dots at the printer's DPI. On landscape labels the axes swap: X
 * comes from label height minus Top, and Y comes from Left. GetOrientation remaps rotation
 * according to the static rotating direction, which the header's DIRECTION line also reads. Images
 * arrive as Base64 and are rotated, resized, dithered to 1 bit and written as raw bytes through
 * code page 1251. Invalid templates raise exceptions built by State.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Globalization;
using System.Runtime.InteropServices;
using BraroLin.TSC.Logging;
using BraroLin.TSC.Printer.Labels;
using BraroLin.TSC.Printer.Labels.Templates;
using PostSharp;

namespace BraroLin.TSC.Printer.TSPL
{
	public static class TsplHelper
	{
		/// <summary>
		/// Code page 1251, matching the CODEPAGE line of the header; Bitmap2TsplBitmapData uses it
		/// to turn raw bitmap bytes into characters, one byte per character.
		/// </summary>
		public static Encoding Encoding { get { return Encoding.GetEncoding(1251); } }

		#region General Methods

		/// <summary>
		/// Header lines are joined with AppendLine, but the last one is appended without a newline,
		/// so the caller decides what separates it from the next command.
		/// </summary>
		public static String GetTemplateHeader(decimal width, decimal height, UInt16 orientation)
		{
			StringBuilder sb = new StringBuilder();
			// A clone of the invariant format is used so the decimal width and height always print
			// with "." as the separator, whatever the current thread culture is. For example, 58.5
			// prints as "SIZE 58.5 mm, 40 mm" and never as "58,5".
			NumberFormatInfo clone = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();

			clone.NumberGroupSeparator = String.Empty;
			clone.NumberDecimalSeparator = ".";

			sb.AppendLine(String.Format(clone, "SIZE {0} mm, {1} mm", width, height));
			sb.AppendLine(String.Format("GAP 2 mm, 0 mm"));
			// DIRECTION is 1 for orientation 0 or 90 under clockwise rotation, or 0 or 270 under
			// counterclockwise rotation, and 0 otherwise. With the default clockwise setting,
			// orientation 90 gives "DIRECTION 1,0" and orientation 180 gives "DIRECTION 0,0".
			sb.AppendLine(String.Format("DIRECTION {0},0", ((orientation == 0 || orientation == 90) && _rotatingDirection == RotatingDirection.Clockwise)
			                                               || ((orientation == 0 || orientation == 270) && _rotatingDirection == RotatingDirection.Counterclockwise) ? 1 : 0));
			sb.AppendLine(String.Format("REFERENCE 0,0"));
			sb.AppendLine(String.Format("OFFSET 0 mm"));
			sb.AppendLine(String.Format("SET PEEL OFF"));
			sb.AppendLine(String.Format("SET CUTTER OFF"));
			sb.AppendLine(String.Format("SET PARTIAL_CUTTER OFF"));
			sb.AppendLine(String.Format("SET TEAR ON"));
			sb.AppendLine(String.Format("CLS"));
			sb.Append(String.Format("CODEPAGE 1251"));

			return sb.ToString();
		}

		/// <summary>
		/// Dispatches on the runtime type of the record and returns a TemplateLine made of literal
		/// TSPL elements and value placeholders. Any record type not handled here ends in the error
		/// at the bottom.
		/// </summary>
		public static TemplateLine GetCommand(UInt16 dpi, IEnumerable<String> fontFiles, FormattingRecord fr)
		{
			// This throws only when Static is true and Value is null. A non-static field passes
			// whatever its Value is.
			if (fr.Static && fr.Static == (fr.Value == null)) throw State.GetFormattingInvalidError(String.Format("Для значения атрибута Static={0} поля {1} атрибут Value в шаблоне этикетки должен {2}", fr.Static, fr.FieldName, fr.Value == null ? "присутствовать" : "отсутствовать")).ToException();

			TemplateLine tl = null;

			if (fr is TextFormattingRecord)
			{
				TextFormattingRecord tfr = fr as TextFormattingRecord;

				// Dashed and dotted borders are rewritten to Solid on the record itself, so the
				// caller's object is changed.
				if (tfr.BorderStyle.HasFlag(LabelFieldBorderStyle.Dashed)) tfr.BorderStyle = LabelFieldBorderStyle.Solid;
				if (tfr.BorderStyle.HasFlag(LabelFieldBorderStyle.Dotted)) tfr.BorderStyle = LabelFieldBorderStyle.Solid;

				bool isUnderline = tfr.FontStyle.HasFlag(LabelFieldFontStyle.Underline);
				bool isStrikeOut = tfr.FontStyle.HasFlag(LabelFieldFontStyle.StrikeOut);

				tl = new TextTemplateLine(tfr);
			}
			else if (fr is BarcodeFormattingRecord)
			{
				BarcodeFormattingRecord brfr = fr as BarcodeFormattingRecord;

				// The barcode command prefix ends with an opening quote, so the placeholder's
				// value lands between it and the closing quote added last.
				tl = new TemplateLine().AddElement(new TsplCodeElement(GetBarcodeCommand(dpi, brfr))).AddElement(new PlaceholderElement(brfr.FieldName, brfr.Static, brfr.Value)).AddElement(new TsplCodeElement("\""));
			}
			else if (fr is ImageFormattingRecord)
			{
				ImageFormattingRecord ifr = fr as ImageFormattingRecord;

				// Images get the same dashed/dotted-to-solid rewrite of the record as text fields.
				if (ifr.BorderStyle.HasFlag(LabelFieldBorderStyle.Dashed)) ifr.BorderStyle = LabelFieldBorderStyle.Solid;
				if (ifr.BorderStyle.HasFlag(LabelFieldBorderStyle.Dotted)) ifr.BorderStyle = LabelFieldBorderStyle.Solid;

				// Everything after "BITMAP " comes from the placeholder element, which is given
				// the record, its Static flag and the DPI.
				tl = new TemplateLine().AddElement(new TsplCodeElement("BITMAP ")).AddElement(new ImagePlaceholderElement(ifr, ifr.Static, dpi));
			}
			else if (fr is UserDataFormattingRecord)
			{
				UserDataFormattingRecord udfr = fr as UserDataFormattingRecord;

				// UserData fields are always rejected for this printer language.
				throw State.GetFormattingInvalidError(String.Format("Значение типа 'UserData' у поля {0} в шаблоне этикетки не поддерживается", udfr.FieldName)).ToException();
			}

			// tl stays null only when fr is none of the four handled record types.
			if (tl != null)
				return tl;
			else
				throw State.GetFormattingInvalidError(String.Format("Неверное значение типа в шаблоне этикетки '{0}' у поля {1}", fr.GetType(), fr.FieldName)).ToException();
		}

		/// <summary>
		/// The footer is returned with a trailing space and no count.
		/// </summary>
		public static String GetTemplateFooter()
		{
			return "PRINT ";
		}

		#endregion General Methods

		#region Background Methods

		/// <summary>
		/// When true, GetX4Image and GetY4Image pull the image origin back by the bitmap width or
		/// height for some orientations, and landscape X is shifted only for orientations 0 and 90.
		/// When false, only landscape X is shifted, and it is shifted for every orientation.
		/// </summary>
		private static Boolean _altCoordinates4Image = true;
		/// <summary>
		/// Read by the DIRECTION line of the header and by GetOrientation. Changing it changes the
		/// rotation values and image rotation consistently.
		/// </summary>
		private static RotatingDirection _rotatingDirection = RotatingDirection.Clockwise;

		#endregion Background Methods

		#region Image Methods

		/// <summary>
		/// Converts any bitmap to 1 bit per pixel with Floyd–Steinberg error diffusion (weights
		/// 7/16, 3/16, 5/16 and 1/16). Grey levels are first stored as signed values in -32..32.
		/// Pixels are then thresholded left to right and top to bottom, and each pixel's error is
		/// pushed to neighbours not yet visited. A set bit selects palette index 1. The caller owns
		/// the returned bitmap.
		/// </summary>
		public static Bitmap ConvertTo1Bit(Bitmap input)
		{
			// Bit masks are most-significant-bit first. Pixel x lives in byte x/8 under mask
			// masks[x%8]; for example, x = 10 uses byte 1 and mask 32.
			Byte[] masks = new Byte[8] { 128, 64, 32, 16, 8, 4, 2, 1 };

			Bitmap output = new Bitmap(input.Width, input.Height, PixelFormat.Format1bppIndexed);

			SByte[,] greyValues = new SByte[input.Width, input.Height];

			// Locking as 24bpp makes GDI+ deliver three bytes per pixel in B, G, R order whatever
			// the source format is. That is why red is read at x*3+2.
			BitmapData inputData = input.LockBits(new Rectangle(0, 0, input.Width, input.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);

			try
			{
				IntPtr ptr = inputData.Scan0;

				// One stride-sized row buffer is reused. The stride can include padding, so only
				// the first Width*3 bytes of each row are read.
				Byte[] scanLine = new Byte[inputData.Stride];

				for (Int32 y = 0; y < inputData.Height; y++)
				{
					Marshal.Copy(ptr, scanLine, 0, scanLine.Length);

					for (Int32 x = 0; x < input.Width; x++)
					{
						// Scales the 0..1 grey level to -32..32. White (1.0) gives 32, black gives
						// -32, and exact mid-grey 0.5 gives 0, which is not above 0 and so stays
						// an unset bit.
						greyValues[x, y] = (SByte)(64 * (GetGreyLevel(scanLine[x * 3 + 2], scanLine[x * 3 + 1], scanLine[x * 3]) - 0.5));
					}

					ptr += inputData.Stride;
				}
			}
			finally
			{
				input.UnlockBits(inputData);
			}

			BitmapData outputData = output.LockBits(new Rectangle(0, 0, output.Width, output.Height), ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);

			try
			{
				IntPtr ptr = outputData.Scan0;

				for (Int32 y = 0; y < outputData.Height; y++)
				{
					// A new zeroed row for each output line means pixels below the threshold need
					// no explicit clearing.
					Byte[] scanLine = new Byte[outputData.Stride];

					for (Int32 x = 0; x < input.Width; x++)
					{
						Boolean result = greyValues[x, y] > 0;

						if (result)
						{
							scanLine[x / 8] |= masks[x % 8];
						}

						// The error is the distance from the chosen level ±32. For example, a
						// value of 20 becomes a set bit with error -12, and the right neighbour
						// receives 7*-12/16 = -5 because integer division truncates toward zero.
						SByte error = (SByte)(greyValues[x, y] - (result ? 32 : -32));

						// Each neighbour update is guarded, so error is never spread past the
						// right, left or bottom edge.
						if (x < input.Width - 1) greyValues[x + 1, y] += (SByte)(7 * error / 16);

						if (y < input.Height - 1)
						{
							if (x > 0) greyValues[x - 1, y + 1] += (SByte)(3 * error / 16);

							greyValues[x, y + 1] += (SByte)(5 * error / 16);

							if (x < input.Width - 1) greyValues[x + 1, y + 1] += (SByte)(1 * error / 16);
						}
					}

					// Copies the whole stride, so padding bytes at the end of each row are written
					// as zero.
					Marshal.Copy(scanLine, 0, ptr, outputData.Stride);

					ptr += outputData.Stride;
				}
			}
			finally
			{
				output.UnlockBits(outputData);
			}

			return output;
		}

		/// <summary>
		/// Weighted luma with BT.601 coefficients, normalised to 0..1. For example, pure white
		/// (255,255,255) gives 1.0 and pure green (0,255,0) gives about 0.587.
		/// </summary>
		public static Double GetGreyLevel(Byte r, Byte g, Byte b)
		{
			return (r * 0.299 + g * 0.587 + b * 0.114) / 255.0;
		}

		/// <summary>
		/// Produces the arguments of a BITMAP command for one image field. The Base64 image is
		/// decoded, rotated by the device orientation, resized to the field size in dots, dithered
		/// by ConvertTo1Bit and checked for a black-and-white palette. Its bits are then copied out
		/// and inverted if needed, so that a 0 bit always means black. The position comes from
		/// GetX4Image/GetY4Image, and an optional border follows on a new line.
		/// </summary>
		public static String GetImageData(UInt16 dpi, ImageFormattingRecord fr, String imageInBase64)
		{
			Byte[] bmpBytes = null;
			// Declared outside the using blocks because its Width, Height and Stride are still
			// read after the bitmaps are disposed.
			BitmapData bmpData = null;

			Byte[] imgBytes = null;

			try
			{
				imgBytes = Convert.FromBase64String(imageInBase64);
			}
			catch (FormatException ex)
			{
				// Malformed Base64 becomes an image-invalid error, with the original exception as
				// its inner exception.
				throw State.GetImageInvalidError("Картинка не представлена строкой в кодировке Base64").ToException(ex);
			}

			using (MemoryStream ms = new MemoryStream(imgBytes))
			{
				try
				{
					using (Bitmap bmp = (Bitmap)Image.FromStream(ms))
					{
						RotateFlipType? rotation = null;

						// Uses the device-frame orientation, not the template value. For example,
						// on a landscape label with clockwise rotation, Orientation 0 maps to 90
						// and the image is turned 90 degrees. GetOrientation takes the value
						// modulo 360, but anything other than 0, 90, 180 or 270 still throws.
						switch (GetOrientation(fr))
						{
							case 0: rotation = RotateFlipType.RotateNoneFlipNone; break;
							case 90: rotation = RotateFlipType.Rotate90FlipNone; break;
							case 180: rotation = RotateFlipType.Rotate180FlipNone; break;
							case 270: rotation = RotateFlipType.Rotate270FlipNone; break;
							default: throw State.GetFormattingInvalidError(String.Format("Неверное значение атрибута Orientation={0}({1})", fr.Orientation, GetOrientation(fr))).ToException();
						}

						// Rotation happens before resizing, so the field's Width and Height are
						// applied to the already rotated image and are not swapped for 90 or 270.
						bmp.RotateFlip(rotation.Value);

						// For example, at 203 dpi a 20 mm wide field becomes 203/25.4*20 = 159.84,
						// which rounds to 160 dots.
						UInt16 targetWidth = Mm2Dots(dpi, fr.Width);
						UInt16 targetHeight = Mm2Dots(dpi, fr.Height);

						using (Bitmap resized = new Bitmap(bmp, new Size(targetWidth, targetHeight)))
						using (Bitmap mono = ConvertTo1Bit(resized))
						{
							if (mono.PixelFormat != PixelFormat.Format1bppIndexed)
								throw State.GetImageInvalidError("Поддерживаются только монохромные картинки").ToException();

							if (mono.Palette.Entries.Length != 2)
								throw State.GetImageInvalidError("Поддерживаются только монохромные картинки с палитрой из 2-ух цветов (черный и белый)").ToException();

							// The bitmap must have exactly two palette entries, one pure black and
							// one pure white, compared by ARGB value.
							if (!mono.Palette.Entries.Any(c => c.ToArgb() == Color.Black.ToArgb()) || !mono.Palette.Entries.Any(c => c.ToArgb() == Color.White.ToArgb()))
								throw State.GetImageInvalidError("Поддерживаются только монохромные картинки с черно-белой палитрой").ToException();

							Rectangle imageRect = new Rectangle(0, 0, mono.Width, mono.Height);

							bmpData = mono.LockBits(imageRect, ImageLockMode.ReadWrite, mono.PixelFormat);

							try
							{
								IntPtr ptr = bmpData.Scan0;
								// The length covers whole padded rows (the stride is rounded up to
								// 4 bytes). Bitmap2TsplBitmapData later trims each row to its real
								// byte width.
								Int32 len = Math.Abs(bmpData.Stride) * bmpData.Height;

								bmpBytes = new Byte[len];

								Marshal.Copy(ptr, bmpBytes, 0, len);
							}
							finally
							{
								mono.UnlockBits(bmpData);
							}

							// If white sits at index 0, every byte is inverted, so in both palette
							// layouts a 0 bit ends up meaning black.
							if (mono.Palette.Entries[0].ToArgb() == Color.White.ToArgb())
							{
								for (Int32 i = 0; i < bmpBytes.Length; i++)
								{
									bmpBytes[i] = (Byte)(~bmpBytes[i] & 0xFF);
								}
							}
						}
					}
				}
				catch (ArgumentException ex)
				{
					throw State.GetImageInvalidError("Неизвестный формат картинки").ToException(ex);
				}
			}

			StringBuilder sb = new StringBuilder();

			// Positions use the final bitmap size, after rotation and resizing, because some
			// orientations pull the origin back by that size.
			UInt16 x = GetX4Image(dpi, bmpData, fr);
			UInt16 y = GetY4Image(dpi, bmpData, fr);
			UInt16 width = (UInt16)(bmpData.Width);
			UInt16 height = (UInt16)(bmpData.Height);

			// Output takes the form "x,y,widthBytes,height,0,<raw bytes>".
			sb.AppendFormat("{0},{1},{2}", x, y, Bitmap2TsplBitmapData(bmpBytes, bmpData));

			// The border is drawn around the bitmap area in dots, using the same x, y, width and
			// height.
			if (fr.BorderSpecified)
			{
				sb.AppendLine();
				sb.Append(GetBorder(fr, x, y, width, height));
			}

			return sb.ToString();
		}

		#endregion Image Methods

		#region Device Methods

		/// <summary>
		/// Wraps app, section and key in quotes without escaping. For example, GetDpiCommand yields
		/// GETSETTING$("SYSTEM","INFORMATION","DPI").
		/// </summary>
		public static String GetSettingsCommand(String app, String sec, String key)
		{
			return String.Format("GETSETTING$(\"{0}\",\"{1}\",\"{2}\")", app, sec, key);
		}

		public static String GetSystemSettingsCommand(String sec, String key)
		{
			return GetSettingsCommand("SYSTEM", sec, key);
		}

		public static String GetSystemInfoSettingsCommand(String key)
		{
			return GetSystemSettingsCommand("INFORMATION", key);
		}

		public static String GetDpiCommand()
		{
			return GetSystemInfoSettingsCommand("DPI");
		}

		public static String GetModelCommand()
		{
			return GetSystemInfoSettingsCommand("MODEL");
		}

		public static String GetSerialNumberCommand()
		{
			return GetSystemInfoSettingsCommand("SERIAL");
		}

		public static String GetFwVersionCommand()
		{
			return GetSystemInfoSettingsCommand("VERSION");
		}

		public static String GetFwCheckSumCommand()
		{
			return GetSystemInfoSettingsCommand("CHECKSUM");
		}

		public static String GetFileSettingsCommand(String sec, String key)
		{
			return GetSettingsCommand("FILE", sec, key);
		}

		/// <summary>
		/// These keys combine with the DRAM, FLASH and CARD sections below; for example,
		/// GetFlashAvailableCommand gives GETSETTING$("FILE","FLASH","AVAILABLE").
		/// </summary>
		public static String GetMemoryCapacityKey() { return "CAPACITY"; }
		public static String GetMemoryAvailableKey() { return "AVAILABLE"; }
		public static String GetMemoryCardInstalledKey() { return "INSTALLED"; }

		public static String GetFileDramSettingsCommand(String key)
		{
			return GetFileSettingsCommand("DRAM", key);
		}

		public static String GetDramCapacityCommand()
		{
			return GetFileDramSettingsCommand(GetMemoryCapacityKey());
		}

		public static String GetDramAvailableCommand()
		{
			return GetFileDramSettingsCommand(GetMemoryAvailableKey());
		}

		public static String GetFileFlashSettingsCommand(String key)
		{
			return GetFileSettingsCommand("FLASH", key);
		}

		public static String GetFlashCapacityCommand()
		{
			return GetFileFlashSettingsCommand(GetMemoryCapacityKey());
		}

		public static String GetFlashAvailableCommand()
		{
			return GetFileFlashSettingsCommand(GetMemoryAvailableKey());
		}

		public static String GetFileMemoryCardSettingsCommand(String key)
		{
			return GetFileSettingsCommand("CARD", key);
		}

		public static String GetMemoryCardCapacityCommand()
		{
			return GetFileMemoryCardSettingsCommand(GetMemoryCapacityKey());
		}

		public static String GetMemoryCardAvailableCommand()
		{
			return GetFileMemoryCardSettingsCommand(GetMemoryAvailableKey());
		}

		public static String GetMemoryCardInstalledCommand()
		{
			return GetFileMemoryCardSettingsCommand(GetMemoryCardInstalledKey());
		}

		public static String GetOutCommand(String variable)
		{
			return GetOutCommand(String.Empty, variable);
		}

		/// <summary>
		/// The prompt goes inside quotes and the variable or expression follows the semicolon
		/// unchanged. For example, GetOutCommand(GetModelCommand()) gives OUT
		/// "";GETSETTING$("SYSTEM","INFORMATION","MODEL").
		/// </summary>
		public static String GetOutCommand(String prompt, String variable)
		{
			return String.Format("OUT \"{0}\";{1}", prompt, variable);
		}

		#endregion Device Methods

		#region Private Method

		/// <summary>
		/// Converts millimetres to dots as dpi/25.4*mm. Math.Round on decimal uses banker's
		/// rounding. For example, 300 dpi and 10 mm gives 118.11, which becomes 118. The explicit
		/// decimal-to-UInt16 cast throws OverflowException when the rounded result falls outside
		/// 0..65535, for example for negative millimetres.
		/// </summary>
		public static UInt16 Mm2Dots(UInt16 dpi, Decimal mm)
		{
			return (UInt16)Math.Round((dpi / 25.4m) * mm);
		}

		/// <summary>
		/// Rejects images, which use GetX4Image instead. On landscape labels X counts from the
		/// label height minus Top. For example, at 203 dpi a 40 mm label with Top 5 mm gives 320 -
		/// 40 = 280.
		/// </summary>
		private static UInt16 GetX(UInt16 dpi, PositioningFormattingRecord fr)
		{
			if (fr is ImageFormattingRecord) throw new Exception("Метод не может быть вызван для картинки");

			int x = 0;

			if (fr.Formatting.IsLandscapeOrientation)
			{
				x = Mm2Dots(dpi, fr.Formatting.Height) - Mm2Dots(dpi, fr.Top);
			}
			else
			{
				x = Mm2Dots(dpi, fr.Left);
			}

			// Only a negative X is reported here; there is no check against the right edge.
			if (x < 0) throw State.GetFormattingInvalidError(String.Format("{0} для поля {1} со значением отступа слева (атрибут Left) равным {2} находится за пределами этикетки - реальное смещение = {3} точки", (fr is TextFormattingRecord) ? "Текст" : "Штрихкод", fr.FieldName, fr.Left, x)).ToException();

			return (UInt16)x;
		}

		/// <summary>
		/// Landscape labels take Y from Left and portrait labels take it from Top, which mirrors
		/// the axis swap in GetX.
		/// </summary>
		private static UInt16 GetY(UInt16 dpi, PositioningFormattingRecord fr)
		{
			if (fr is ImageFormattingRecord) throw new Exception("Метод не может быть вызван для картинки");

			if (fr.Formatting.IsLandscapeOrientation)
			{
				return Mm2Dots(dpi, fr.Left);
			}
			else
			{
				return Mm2Dots(dpi, fr.Top);
			}
		}

		/// <summary>
		/// Like GetX, but it uses the template Orientation (not the device value) to decide when to
		/// subtract the bitmap width, according to _altCoordinates4Image.
		/// </summary>
		private static UInt16 GetX4Image(UInt16 dpi, BitmapData bmpData, ImageFormattingRecord fr)
		{
			if (fr == null) throw new Exception("Метод может быть вызван только для картинки");

			int x = 0;

			if (fr.Formatting.IsLandscapeOrientation)
			{
				x = Mm2Dots(dpi, fr.Formatting.Height) - Mm2Dots(dpi, fr.Top);

				// When _altCoordinates4Image is true, the width is subtracted only for
				// orientations 0 and 90. When it is false, the width is subtracted for every
				// orientation.
				if (!_altCoordinates4Image || (fr.Orientation == 0 || fr.Orientation == 90)) x -= bmpData.Width;
			}
			else
			{
				x = Mm2Dots(dpi, fr.Left);

				if (_altCoordinates4Image)
				{
					if (fr.Orientation == 90 || fr.Orientation == 180) x -= bmpData.Width;
				}
			}

			if (x < 0) throw State.GetFormattingInvalidError(String.Format("Картинка для поля {0} со значением отступа слева (атрибут Left) равным {1} находится за пределами этикетки - реальное смещение = {2} точки", fr.FieldName, fr.Left, x)).ToException();

			return (UInt16)x;
		}

		/// <summary>
		/// Like GetY, but it subtracts the bitmap height for orientations 90 and 180 on landscape
		/// labels, or 180 and 270 on portrait labels, when _altCoordinates4Image is true. A
		/// negative result throws.
		/// </summary>
		private static UInt16 GetY4Image(UInt16 dpi, BitmapData bmpData, ImageFormattingRecord fr)
		{
			if (fr == null) throw new Exception("Метод может быть вызван только для картинки");

			int y = 0;

			if (fr.Formatting.IsLandscapeOrientation)
			{
				y = Mm2Dots(dpi, fr.Left);

				if (_altCoordinates4Image)
				{
					if (fr.Orientation == 90 || fr.Orientation == 180) y -= bmpData.Height;
				}
			}
			else
			{
				y = Mm2Dots(dpi, fr.Top);

				if (_altCoordinates4Image)
				{
					if (fr.Orientation == 180 || fr.Orientation == 270) y -= bmpData.Height;
				}
			}

			if (y < 0) throw State.GetFormattingInvalidError(String.Format("Картинка для поля {0} со значением отступа сверху (атрибут Top) равным {1} находится за пределами этикетки - реальное смещение = {2} точки", fr.FieldName, fr.Top, y)).ToException();

			return (UInt16)y;
		}

		/// <summary>
		/// Maps the template rotation into the printer frame. Landscape adds 90 degrees, and
		/// counterclockwise rotation mirrors the angle first. For example, landscape clockwise 270
		/// gives 0, portrait counterclockwise 90 gives 270, and landscape counterclockwise 90 gives
		/// (270+90)%360 = 0.
		/// </summary>
		private static UInt16 GetOrientation(PositioningFormattingRecord fr)
		{
			if (fr.Formatting.IsLandscapeOrientation)
			{
				if (_rotatingDirection == RotatingDirection.Clockwise)
					return (UInt16)((fr.Orientation + 90) % 360);
				else
					return (UInt16)(((360 - fr.Orientation) + 90) % 360);
			}
			else
			{
				if (_rotatingDirection == RotatingDirection.Clockwise)
					return fr.Orientation;
				else
					return (UInt16)((360 - fr.Orientation) % 360);
			}
		}

		/// <summary>
		/// Validates the text record, checks that a custom font is in printer memory, and builds
		/// the TEXT or BLOCK prefix up to the opening quote of the content. Any border commands
		/// come first, on their own line. For single-line text, the anchor point is moved inside
		/// the field box so that the alignment code from GetHAlignment applies at the right corner
		/// or edge.
		/// </summary>
		private static String GetTextCommand(UInt16 dpi, IEnumerable<String> fontFiles, TextFormattingRecord fr)
		{
			if (!fr.FontSizeSpecified) throw State.GetFormattingInvalidError(String.Format("Не задан размер шрифта '{0}' у поля {1}", fr.FontName, fr.FieldName)).ToException();
			// Width and height must both be zero or both be non-zero. Multiline text additionally
			// needs them to be set.
			if ((fr.Width == 0) != (fr.Height == 0)) throw State.GetFormattingInvalidError(String.Format("Ширина и высота у поля {0} должны быть либо одновременно заданы, либо одновременно не заданы", fr.FieldName)).ToException();
			if (fr.Multiline == true && fr.Width == 0) throw State.GetFormattingInvalidError(String.Format("Ширина и высота у поля {0} должны быть заданы, так как атрибут Multiline={1}", fr.FieldName, fr.Multiline)).ToException();

			String fontName = GetPrinterFontName(fr);

			// Font file names are compared case-insensitively. The default font skips this check.
			if (fontName != DefaultFontName && fontFiles.All(f => String.Compare(f, fontName, StringComparison.InvariantCultureIgnoreCase) != 0)) throw State.GetFormattingInvalidError(String.Format("Шрифт '{0}' отсутствует в памяти принтера. Шрифт должен быть загружен на принтер с помощью соответствующей оснастки в драйвере Seagull.", GetPrinterFullFontName(fr))).ToException();

			StringBuilder sb = new StringBuilder();

			UInt16 xt = GetX(dpi, fr);
			UInt16 yt = GetY(dpi, fr);
			UInt16 widtht = Mm2Dots(dpi, fr.Width);
			UInt16 heightt = Mm2Dots(dpi, fr.Height);

			if (fr.BorderSpecified)
			{
				// The border surrounds the unshifted field box, so it is computed before the
				// anchor adjustments below.
				sb.AppendLine(GetBorder(fr, xt, yt, widtht, heightt));
			}

			// Converts points to millimetres (pt/72*25.4) and then to dots. For example, 12 pt at
			// 203 dpi gives 33.83, which becomes 34 dots.
			UInt16 fontHeight = Mm2Dots(dpi, (((decimal)fr.FontSize / 72)) * 25.4m);

			if (!fr.Multiline)
			{
				// Left/Top at orientation 0 needs no shift. At 180 the anchor moves down by one
				// font height, and at 270 it moves right by one font height.
				if (fr.Align == LabelHAlign.Left && fr.VAlign == LabelVAlign.Top)
				{
					if (fr.Orientation == 90) { }
					else if (fr.Orientation == 180) yt += fontHeight;
					else if (fr.Orientation == 270) xt += fontHeight;
				}
				else if (fr.Align == LabelHAlign.Center && fr.VAlign == LabelVAlign.Top)
				{
					// Horizontal centring adds half the width. For example, a 160-dot box moves xt
					// by 80. For 90 and 270, where the text runs vertically, the font height is
					// also subtracted or added.
					if (fr.Orientation == 0) xt += (UInt16)(widtht / 2);
					else if (fr.Orientation == 90) xt += (UInt16)((widtht - fontHeight) / 2);
					else if (fr.Orientation == 180) { xt += (UInt16)(widtht / 2); yt += fontHeight; }
					else if (fr.Orientation == 270) xt += (UInt16)((widtht + fontHeight) / 2);
				}
				else if (fr.Align == LabelHAlign.Right && fr.VAlign == LabelVAlign.Top)
				{
					if (fr.Orientation == 0) xt += widtht;
					else if (fr.Orientation == 90) xt += (UInt16)(widtht - fontHeight);
					else if (fr.Orientation == 180) { xt += widtht; yt += fontHeight; }
					else if (fr.Orientation == 270) xt += widtht;
				}
				else if (fr.Align == LabelHAlign.Left && fr.VAlign == LabelVAlign.Center)
				{
					if (fr.Orientation == 0) yt += (UInt16)((heightt - fontHeight) / 2);
					else if (fr.Orientation == 90) yt += (UInt16)(heightt / 2);
					else if (fr.Orientation == 180) yt += (UInt16)((heightt + fontHeight) / 2);
					else if (fr.Orientation == 270) { xt += fontHeight; yt += (UInt16)(heightt / 2); }
				}
				else if (fr.Align == LabelHAlign.Center && fr.VAlign == LabelVAlign.Center)
				{
					if (fr.Orientation == 0) { yt += (UInt16)((heightt - fontHeight) / 2); xt += (UInt16)(widtht / 2); }
					else if (fr.Orientation == 90) { xt += (UInt16)((widtht - fontHeight) / 2); yt += (UInt16)(heightt / 2); }
					else if (fr.Orientation == 180) { xt += (UInt16)(widtht / 2); yt += (UInt16)((heightt + fontHeight) / 2); }
					else if (fr.Orientation == 270) { xt += (UInt16)((widtht + fontHeight) / 2); yt += (UInt16)(heightt / 2); }
				}
				else if (fr.Align == LabelHAlign.Right && fr.VAlign == LabelVAlign.Center)
				{
					if (fr.Orientation == 0) { yt += (UInt16)((heightt - fontHeight) / 2); xt += widtht; }
					else if (fr.Orientation == 90) { xt += (UInt16)(widtht - fontHeight); yt += (UInt16)(heightt / 2); }
					else if (fr.Orientation == 180) { xt += widtht; yt += (UInt16)((heightt + fontHeight) / 2); }
					else if (fr.Orientation == 270) { xt += widtht; yt += (UInt16)(heightt / 2); }
				}
				else if (fr.Align == LabelHAlign.Left && fr.VAlign == LabelVAlign.Bottom)
				{
					if (fr.Orientation == 0) yt += (UInt16)(heightt - fontHeight);
					else if (fr.Orientation == 90) yt += heightt;
					else if (fr.Orientation == 180) yt += heightt;
					else if (fr.Orientation == 270) { xt += fontHeight; yt += heightt; }
				}
				else if (fr.Align == LabelHAlign.Center && fr.VAlign == LabelVAlign.Bottom)
				{
					if (fr.Orientation == 0) { xt += (UInt16)(widtht / 2); yt += (UInt16)(heightt - fontHeight); }
					else if (fr.Orientation == 90) { xt += (UInt16)((widtht - fontHeight) / 2); yt += heightt; }
					else if (fr.Orientation == 180) { xt += (UInt16)(widtht / 2); yt += heightt; }
					else if (fr.Orientation == 270) { xt += (UInt16)((widtht + fontHeight) / 2); yt += heightt; }
				}
				else if (fr.Align == LabelHAlign.Right && fr.VAlign == LabelVAlign.Bottom)
				{
					if (fr.Orientation == 0) { xt += widtht; yt += (UInt16)(heightt - fontHeight); }
					else if (fr.Orientation == 90) { xt += (UInt16)(widtht - fontHeight); yt += heightt; }
					else if (fr.Orientation == 180) { xt += widtht; yt += heightt; }
					else if (fr.Orientation == 270) { xt += widtht; yt += heightt; }
				}
			}
			else
			{
				// For multiline text the anchor moves to the rotated corner of the box. For 90 and
				// 270, width and height are swapped so the BLOCK size is given in the text's own
				// frame.
				if (fr.Orientation == 0) { }
				else if (fr.Orientation == 90) { yt += heightt; { UInt16 temp = widtht; widtht = heightt; heightt = temp; } }
				else if (fr.Orientation == 180) { xt += widtht; yt += heightt; }
				else if (fr.Orientation == 270) { xt += widtht; { UInt16 temp = widtht; widtht = heightt; heightt = temp; } }
			}

			// Argument order: x, y, then width and height for BLOCK only, then the quoted font,
			// the rotation, and the font size for both scale arguments. BLOCK then gets a fixed 1,
			// and last comes the alignment code followed by the opening quote of the content.
			sb.AppendFormat(fr.Multiline ? "BLOCK " : "TEXT ");
			sb.AppendFormat("{0},{1},", xt, yt);

			if (fr.Multiline) sb.AppendFormat("{0},{1},", widtht, heightt);

			sb.AppendFormat("\"{0}\",", fontName);
			sb.AppendFormat("{0},{1},{1},", GetOrientation(fr), fr.FontSize);

			if (fr.Multiline) sb.AppendFormat("{0},", 1);

			sb.AppendFormat("{0},\"", GetHAlignment(fr));

			return sb.ToString();
		}

		/// <summary>
		/// Expands the field rectangle outward by the border width and draws it as one BOX when all
		/// four sides are set, or as separate BAR commands per side otherwise. For example, with
		/// BorderWidth 2, x 100 and width 50, borderX = 100-2-1 = 97 and borderTX = 100+49+2+1 =
		/// 152. Images get one more dot on every side. Commands are separated by newlines with no
		/// trailing newline.
		/// </summary>
		private static String GetBorder(WithBorderFormattingRecord fr, UInt16 x, UInt16 y, UInt16 width, UInt16 height)
		{
			StringBuilder sb = new StringBuilder();

			UInt16 shift = (UInt16)(fr.BorderWidth);
			Int64 border = fr.BorderWidth;
			Int64 borderX = x - shift - (fr.BorderWidth - 1);
			Int64 borderY = y - shift - (fr.BorderWidth - 1);
			Int64 borderTX = x + (width - 1) + shift + (fr.BorderWidth - 1);
			Int64 borderTY = y + (height - 1) + shift + (fr.BorderWidth - 1);

			if (fr is ImageFormattingRecord)
			{
				borderX -= 1;
				borderY -= 1;
				borderTX += 1;
				borderTY += 1;
			}

			// HasFlag with the combined value is true only when all four sides are set.
			if (fr.Border.HasFlag(LabelFieldBorder.Top | LabelFieldBorder.Left | LabelFieldBorder.Bottom | LabelFieldBorder.Right))
			{
				sb.AppendFormat("BOX {0},{1},{2},{3},{4}", borderX, borderY, borderTX, borderTY, fr.BorderWidth);

				if (fr.BorderStyle.HasFlag(LabelFieldBorderStyle.Double))
				{
					sb.AppendLine();
					// The double-border outer frame sits border+1+(BorderWidth-1) = 2*BorderWidth
					// dots further out on each side; with width 2, that is 4 dots.
					sb.AppendFormat("BOX {0},{1},{2},{3},{4}", borderX - (border + 1) - (fr.BorderWidth - 1), borderY - (border + 1) - (fr.BorderWidth - 1), borderTX + (border + 1) + (fr.BorderWidth - 1), borderTY + (border + 1) + (fr.BorderWidth - 1), fr.BorderWidth);
				}
			}
			else
			{
				if (fr.Border.HasFlag(LabelFieldBorder.Left))
				{
					if (sb.Length > 0) sb.AppendLine();

					sb.AppendFormat("BAR {0},{1},{2},{3}", borderX, borderY, fr.BorderWidth, borderTY - borderY);
				}

				if (fr.Border.HasFlag(LabelFieldBorder.Top))
				{
					if (sb.Length > 0) sb.AppendLine();

					sb.AppendFormat("BAR {0},{1},{2},{3}", borderX, borderY, borderTX - borderX, fr.BorderWidth);
				}

				if (fr.Border.HasFlag(LabelFieldBorder.Right))
				{
					if (sb.Length > 0) sb.AppendLine();

					// The right bar starts BorderWidth-1 dots before borderTX, so its outer edge
					// ends exactly at borderTX. The bottom bar does the same with borderTY.
					sb.AppendFormat("BAR {0},{1},{2},{3}", borderTX - (fr.BorderWidth - 1), borderY, fr.BorderWidth, borderTY - borderY);
				}

				if (fr.Border.HasFlag(LabelFieldBorder.Bottom))
				{
					if (sb.Length > 0) sb.AppendLine();

					sb.AppendFormat("BAR {0},{1},{2},{3}", borderX, borderTY - (fr.BorderWidth - 1), borderTX - borderX, fr.BorderWidth);
				}

				if (fr.BorderStyle.HasFlag(LabelFieldBorderStyle.Double))
				{
					if (fr.Border.HasFlag(LabelFieldBorder.Left))
					{
						if (sb.Length > 0) sb.AppendLine();

						sb.AppendFormat("BAR {0},{1},{2},{3}", borderX - (border + 1) - (fr.BorderWidth - 1), borderY - (border + 1) - (fr.BorderWidth - 1), fr.BorderWidth, borderTY - borderY + 1 + (2 * (border + fr.BorderWidth)));
					}

					if (fr.Border.HasFlag(LabelFieldBorder.Top))
					{
						if (sb.Length > 0) sb.AppendLine();

						sb.AppendFormat("BAR {0},{1},{2},{3}", borderX - (border + 1) - (fr.BorderWidth - 1), borderY - (border + 1) - (fr.BorderWidth - 1), borderTX - borderX + 1 + (2 * (border + fr.BorderWidth)), fr.BorderWidth);
					}

					if (fr.Border.HasFlag(LabelFieldBorder.Right))
					{
						if (sb.Length > 0) sb.AppendLine();

						sb.AppendFormat("BAR {0},{1},{2},{3}", borderTX + (border + 1), borderY - (border + 1) - (fr.BorderWidth - 1), fr.BorderWidth, borderTY - borderY + 1 + (2 * (border + fr.BorderWidth)));
					}

					if (fr.Border.HasFlag(LabelFieldBorder.Bottom))
					{
						if (sb.Length > 0) sb.AppendLine();

						sb.AppendFormat("BAR {0},{1},{2},{3}", borderX - (border + 1) - (fr.BorderWidth - 1), borderTY + (border + 1), borderTX - borderX + 1 + (2 * (border + fr.BorderWidth)), fr.BorderWidth);
					}
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Returns the TSPL alignment code: 1 left, 2 centre, 3 right. At 180 degrees the order is
		/// reversed. At 90 and 270 the vertical alignment decides the code, reversed at 90.
		/// Single-line and multiline text map the same way, and orientation 0 falls through to the
		/// plain Align mapping.
		/// </summary>
		private static String GetHAlignment(TextFormattingRecord fr)
		{
			if (!fr.Multiline)
			{
				if (fr.Orientation == 180)
				{
					switch (fr.Align)
					{
						case LabelHAlign.Left: return "3";
						case LabelHAlign.Center: return "2";
						case LabelHAlign.Right: return "1";
						default: throw State.GetFormattingInvalidError(String.Format("Неверный тип горизонтального выравнивания текста '{0}' у поля {1}", fr.Align, fr.FieldName)).ToException();
					}
				}

				if (fr.Orientation == 90)
				{
					switch (fr.VAlign)
					{
						case LabelVAlign.Top: return "3";
						case LabelVAlign.Center: return "2";
						case LabelVAlign.Bottom: return "1";
						default: throw State.GetFormattingInvalidError(String.Format("Неверный тип горизонтального выравнивания текста '{0}' у поля {1}", fr.VAlign, fr.FieldName)).ToException();
					}
				}

				if (fr.Orientation == 270)
				{
					switch (fr.VAlign)
					{
						case LabelVAlign.Top: return "1";
						case LabelVAlign.Center: return "2";
						case LabelVAlign.Bottom: return "3";
						default: throw State.GetFormattingInvalidError(String.Format("Неверный тип горизонтального выравнивания текста '{0}' у поля {1}", fr.VAlign, fr.FieldName)).ToException();
					}
				}
			}
			else
			{
				if (fr.Orientation == 90)
				{
					switch (fr.VAlign)
					{
						case LabelVAlign.Top: return "3";
						case LabelVAlign.Center: return "2";
						case LabelVAlign.Bottom: return "1";
						default: throw State.GetFormattingInvalidError(String.Format("Неверный тип горизонтального выравнивания текста '{0}' у поля {1}", fr.VAlign, fr.FieldName)).ToException();
					}
				}

				if (fr.Orientation == 270)
				{
					switch (fr.VAlign)
					{
						case LabelVAlign.Top: return "1";
						case LabelVAlign.Center: return "2";
						case LabelVAlign.Bottom: return "3";
						default: throw State.GetFormattingInvalidError(String.Format("Неверный тип горизонтального выравнивания текста '{0}' у поля {1}", fr.VAlign, fr.FieldName)).ToException();
					}
				}

				if (fr.Orientation == 180)
				{
					switch (fr.Align)
					{
						case LabelHAlign.Left: return "3";
						case LabelHAlign.Center: return "2";
						case LabelHAlign.Right: return "1";
						default: throw State.GetFormattingInvalidError(String.Format("Неверный тип горизонтального выравнивания текста '{0}' у поля {1}", fr.Align, fr.FieldName)).ToException();
					}
				}
			}
			
			switch (fr.Align)
			{
				case LabelHAlign.Left: return "1";
				case LabelHAlign.Center: return "2";
				case LabelHAlign.Right: return "3";
				default: throw State.GetFormattingInvalidError(String.Format("Неверный тип горизонтального выравнивания текста '{0}' у поля {1}", fr.Align, fr.FieldName)).ToException();
			}
		}

		/// <summary>
		/// Returned when the template gives no font name, and it exempts the field from the
		/// font-file check.
		/// </summary>
		private static String DefaultFontName { get { return "0"; } }

		/// <summary>
		/// Builds the file name under which a TrueType font is looked up in printer memory.
		/// Whitespace is removed and the name is truncated so name plus suffix fit in eight
		/// characters, then uppercased with ".TTF" added. For example, "Times New Roman" in bold
		/// becomes "TIMESNE" + "B" + ".TTF" = "TIMESNEB.TTF".
		/// </summary>
		private static String GetPrinterFontName(TextFormattingRecord fr)
		{
			if (!fr.FontNameSpecified) return DefaultFontName;

			if (String.IsNullOrWhiteSpace(fr.FontName)) throw State.GetFormattingInvalidError(String.Format("Неверное имя шрифта '{0}' у поля {1}", fr.FontName, fr.FieldName)).ToException();

			String name = fr.FontName.Replace(" ", String.Empty).Replace("\r", String.Empty).Replace("\n", String.Empty).Replace("\t", String.Empty);
			String suffix = GetPrinterFontSuffix(fr.FontStyle);

			return String.Format("{0}{1}.TTF", name.Substring(0, Math.Min(name.Length, 8 - suffix.Length)).ToUpper(), suffix);
		}

		/// <summary>
		/// Bold plus italic gives "BI", bold "B", italic only "RI", and anything else "R".
		/// </summary>
		private static String GetPrinterFontSuffix(LabelFieldFontStyle fontStyle)
		{
			if (fontStyle.HasFlag(LabelFieldFontStyle.Bold) && fontStyle.HasFlag(LabelFieldFontStyle.Italic)) return "BI";
			if (fontStyle.HasFlag(LabelFieldFontStyle.Bold)) return "B";
			if (fontStyle.HasFlag(LabelFieldFontStyle.Italic)) return "RI";

			return "R";
		}

		/// <summary>
		/// The readable font name is used only in the missing-font error message, for example
		/// "Arial Bold Italic".
		/// </summary>
		private static String GetPrinterFullFontName(TextFormattingRecord fr)
		{
			String suffix = GetPrinterFullFontStyle(fr.FontStyle);

			return String.Format("{0}{1}", fr.FontName, String.IsNullOrEmpty(suffix) ? String.Empty : " " + suffix);
		}

		private static String GetPrinterFullFontStyle(LabelFieldFontStyle fontStyle)
		{
			if (fontStyle.HasFlag(LabelFieldFontStyle.Bold) && fontStyle.HasFlag(LabelFieldFontStyle.Italic)) return "Bold Italic";
			if (fontStyle.HasFlag(LabelFieldFontStyle.Bold)) return "Bold";
			if (fontStyle.HasFlag(LabelFieldFontStyle.Italic)) return "Italic";

			return String.Empty;
		}

		/// <summary>
		/// Routes by barcode type to the linear or 2D builder. Every builder returns a prefix
		/// ending with an opening quote. FontSize is ignored, and a warning is logged through a
		/// lambda.
		/// </summary>
		private static String GetBarcodeCommand(UInt16 dpi, BarcodeFormattingRecord fr)
		{
			if (fr.FontSizeSpecified) Singleton<LoggingService>.Instance.Log.Warn(() => String.Format("Атрибут FontSize для поля {0} с типом штрихкод не поддерживается и поэтому игнорирован.", fr.FieldName));

			switch (fr.Type)
			{
				case BarcodeType.EAN8:
				case BarcodeType.EAN13:
				case BarcodeType.EAN128:
				case BarcodeType.Code39:
				case BarcodeType.Code128:
				case BarcodeType.Code16k:
				case BarcodeType.Code93:
				case BarcodeType.ITF14:
					return GetLinearBarcodeCommand(dpi, fr);
				case BarcodeType.PDF417:
					return GetPDF417BarcodeCommand(dpi, fr);
				case BarcodeType.DataMatrix:
					return GetDataMatrixBarcodeCommand(dpi, fr);
				case BarcodeType.QRCode:
					return GetQRCodeBarcodeCommand(dpi, fr);
			}

			throw State.GetFormattingInvalidError(String.Format("Неверный тип штрихкода '{0}' у поля {1}", fr.Type, fr.FieldName)).ToException();
		}

		/// <summary>
		/// Builds a BARCODE prefix. For 180 the anchor moves down by the height. For 90 and 270 the
		/// height argument takes the field width, and at 270 the anchor also moves right by the
		/// width. Height must be specified, and the narrow/wide module ratio is 1:1 or 1:3
		/// depending on the type.
		/// </summary>
		private static String GetLinearBarcodeCommand(UInt16 dpi, BarcodeFormattingRecord fr)
		{
			StringBuilder sb = new StringBuilder();

			UInt16 x = GetX(dpi, fr);
			UInt16 y = GetY(dpi, fr);
			UInt16 width = Mm2Dots(dpi, fr.Width);
			UInt16 height = Mm2Dots(dpi, fr.Height);
			String rotation = "0";

			if (fr.Orientation == 180) { y += height; rotation = "3"; }
			else if (fr.Orientation == 90) { rotation = "3"; height = width; }
			else if (fr.Orientation == 270) { x += width; height = width; }

			sb.AppendFormat("BARCODE {0},{1},", x, y);
			sb.AppendFormat("\"{0}\",", GetLinearBarcodeType(fr));

			if (!fr.HeightSpecified) throw State.GetFormattingInvalidError(String.Format("Не задана высота штрихкода {0} (атрибут Height) у поля {1}", fr.Type, fr.FieldName)).ToException();

			UInt16 narrow, wide;

			switch (fr.Type)
			{ 
				case BarcodeType.EAN8:
				case BarcodeType.EAN13:
				case BarcodeType.EAN128:
				case BarcodeType.Code128:
				case BarcodeType.Code16k:
					narrow = wide = 1;
					break;
				case BarcodeType.Code39:
				case BarcodeType.Code93:
				case BarcodeType.ITF14:
					narrow = 1;
					wide = 3;
					break;
				default:
					throw State.GetFormattingInvalidError(String.Format("Неверный тип линейного штрихкода '{0}' у поля {1}", fr.Type, fr.FieldName)).ToException();
			}

			// EAN13 bars are scaled by the millimetres per character. For example, Width 40 mm
			// with a 13-digit value gives Decimal.ToUInt16(3.077) = 3, then 3*203/200 = 3 at 203
			// dpi or 3*300/200 = 4 at 300 dpi. A width smaller than the digit count in millimetres
			// gives a factor of 0.
			if (fr.Type == BarcodeType.EAN13)
			{
				Int32 len = fr.ValueSpecified ? fr.Value.Length : 13;
				UInt16 factor = 1;

				if (len > 0)
				{
					factor = (UInt16)(Decimal.ToUInt16(fr.Width / len) * dpi / 200);
				}

				narrow *= factor;
				wide *= factor;
			}

			// Appends the height, 2 or 0 depending on PrintHRI, the device rotation, narrow, wide,
			// the local rotation string and the opening quote.
			sb.AppendFormat("{0},{1},{2},{3},{4},{5},\"", height, (fr.PrintHRI) ? 2 : 0, GetOrientation(fr), narrow, wide, rotation);

			return sb.ToString();
		}

		/// <summary>
		/// Maps barcode types to TSPL type names. CheckSymbol takes effect only for Code39 ("39C");
		/// for other types it is logged and ignored.
		/// </summary>
		private static String GetLinearBarcodeType(BarcodeFormattingRecord fr)
		{
			if (fr.CheckSymbol && fr.Type != BarcodeType.Code39) Singleton<LoggingService>.Instance.Log.Warn(() => String.Format("Атрибут CheckSymbol для поля {0} с типом штрихкод {1}, имеющий значение true, не поддерживается и поэтому игнорирован. Значение true может быть задано только для типа Code39.", fr.FieldName, fr.Type));

			switch (fr.Type)
			{
				case BarcodeType.EAN8:
					return "EAN8";
				case BarcodeType.EAN13:
					return "EAN13";
				case BarcodeType.EAN128:
					return "EAN128";
				case BarcodeType.Code39:
					return (fr.CheckSymbol) ? "39C" : "39";
				case BarcodeType.Code128:
					return "128";
				case BarcodeType.Code93:
					return "93";
				case BarcodeType.Code16k:
					return "CODE16K";
				case BarcodeType.ITF14:
					return "ITF14";
			}

			throw State.GetFormattingInvalidError(String.Format("Неверный тип штрихкода линейного штрихкода '{0}' у поля {1}", fr.Type, fr.FieldName)).ToException();
		}

		private static String GetQRCodeBarcodeCommand(UInt16 dpi, BarcodeFormattingRecord fr)
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("QRCODE {0},{1},", GetX(dpi, fr), GetY(dpi, fr));

			Check2dBarcodeHeight(fr);

			// Error correction level, cell width and mode are fixed at M, 3 and A; only the
			// rotation follows the record.
			sb.AppendFormat("{0},{1},{2},{3},\"", 'M', 3, 'A', GetOrientation(fr));

			return sb.ToString();
		}

		private static String GetDataMatrixBarcodeCommand(UInt16 dpi, BarcodeFormattingRecord fr)
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("DMATRIX {0},{1},", GetX(dpi, fr), GetY(dpi, fr));

			Check2dBarcodeHeight(fr);

			// Both size arguments are Mm2Dots(dpi, 0), which is 0, and the rotation is prefixed
			// with "r".
			sb.AppendFormat("{0},{1},r{2},\"", Mm2Dots(dpi, 0), Mm2Dots(dpi, 0), GetOrientation(fr));

			return sb.ToString();
		}

		private static String GetPDF417BarcodeCommand(UInt16 dpi, BarcodeFormattingRecord fr)
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("PDF417 {0},{1},", GetX(dpi, fr), GetY(dpi, fr));

			Check2dBarcodeHeight(fr);

			sb.AppendFormat("{0},{1},{2},\"", Mm2Dots(dpi, 0), Mm2Dots(dpi, 0), GetOrientation(fr));

			return sb.ToString();
		}

		/// <summary>
		/// Only logs a warning when Height is given. 2D barcode size is never taken from the
		/// record.
		/// </summary>
		private static void Check2dBarcodeHeight(BarcodeFormattingRecord fr)
		{
			if (fr.HeightSpecified) Singleton<LoggingService>.Instance.Log.Warn(() => String.Format("Для штрихкода {0} у поля {1} заданная высота (атрибут Height) игнорируется. Данный размер рассчитывается автоматически из заданных параметров штрихкода {0}.", fr.Type, fr.FieldName));
		}

		/// <summary>
		/// Serialises 1-bit rows as "widthBytes,height,0," followed by the raw bytes as 1251
		/// characters. widthBytes is the width rounded up to whole bytes; for example, width 10
		/// gives 2.
		/// </summary>
		public static String Bitmap2TsplBitmapData(Byte[] bmpBytes, BitmapData bmpData)
		{
			StringBuilder result = new StringBuilder();

			Int32 wb = (bmpData.Width / 8) + ((bmpData.Width % 8 == 0) ? 0 : 1);

			result.AppendFormat("{0},{1},{2},", wb, bmpData.Height, 0);

			// When the width is a multiple of 32, the stride equals widthBytes and rows have no
			// padding, so the whole buffer is emitted as is.
			if (bmpData.Width % 32 == 0)
			{
				result.Append(Encoding.GetString(bmpBytes));
			}
			else
			{
				for (Int32 y = 0; y < bmpData.Height; y++)
				{
					// The unused low bits of each row's last byte are forced to 1, which means
					// white after the normalisation in GetImageData. For example, width 10 sets
					// the 6 low bits of byte 1. This changes bmpBytes in place.
					if (bmpData.Width % 8 != 0)
					{
						Int32 index = y * Math.Abs(bmpData.Stride) + wb - 1;

						BitArray bits1 = new BitArray(new Byte[] { bmpBytes[index] });
						BitArray bits2 = new BitArray(8, false);

						for (Int32 i = 0; i < 8 - bmpData.Width % 8; i++) bits2.Set(i, true);

						bits1.Or(bits2).CopyTo(bmpBytes, index);
					}

					// Emits only the first widthBytes of each stride-long row. For example, width
					// 10 with stride 4 emits bytes 0 and 1 and skips the 2 padding bytes.
					result.Append(Encoding.GetString(bmpBytes, y * Math.Abs(bmpData.Stride), wb));
				}
			}

			return result.ToString();
		}

		#endregion Private Method
	}
}
