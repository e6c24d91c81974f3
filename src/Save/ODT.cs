/*
 * Provides the .odt file type and saves the whole worksheet as one OpenDocument text. SaveFile
 * takes its three options from stored settings or from a dialog, then walks the regions once,
 * adding one paragraph per region to content.xml. Text regions become escaped paragraphs, math
 * regions become embedded formula objects with their own content.xml, and other regions become PNG
 * pictures. The parts are collected in a list, content.xml is put first, and OpenDocument.Write
 * packs them all with the text media type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using SMath.Manager;
using SMath.Controls;

namespace DataExchange.Save {
	public static class ODT {
		public static FileType GetFileType(string currLang) {
			// The file type is tied to the .odt extension and exports the whole worksheet; its
			// description is translated for currLang.
			return new FileType(Translator.GetString("file_odt", currLang), new string [] { ".odt" }, FileBehavior.ExportWhole);
		}

		/// <summary>
		/// Writes the whole worksheet as one OpenDocument text. Options come from the stored
		/// defaults when context.Action is set; otherwise the user picks them in a dialog.
		/// </summary>
		public static bool SaveFile(Stream stream, RegionsEnumerator enumerator, FileContext context) {
			// Settings are read first, so they stay in force when an action is given; the dialog
			// overwrites all three otherwise.
			bool imageForMath = Settings.Default.ODT_ImageForMath;
			bool imageForText = Settings.Default.ODT_ImageForText;
			bool evaluate = Settings.Default.ODT_EvaluateEquations;
			if (string.IsNullOrEmpty(context.Action)) {
				// The dialog runs on its own STA thread, as the XeLaTeX save does.
				Thread th = new Thread(delegate() {
					ODT_Dialog odtDialog = new ODT_Dialog(context.SessionProfile);
					odtDialog.ShowDialog();
					imageForMath = odtDialog.UseImageForMath;
					imageForText = odtDialog.UseImageForText;
					evaluate = odtDialog.EvaluateEquations;
				});
				th.SetApartmentState(ApartmentState.STA);
				th.Start();
				// Join blocks until the dialog closes, so the values the delegate assigned are in
				// place before any region is written.
				th.Join();
			}

			List<(string Path, string MediaType, byte[] Data)> parts = new List<(string Path, string MediaType, byte[] Data)>();
			StringBuilder content = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
				+ "<office:document-content xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\""
				+ " xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\""
				+ " xmlns:draw=\"urn:oasis:names:tc:opendocument:xmlns:drawing:1.0\""
				+ " xmlns:svg=\"urn:oasis:names:tc:opendocument:xmlns:svg-compatible:1.0\""
				+ " xmlns:xlink=\"http://www.w3.org/1999/xlink\" office:version=\"1.2\"><office:body><office:text>");
			while (enumerator.MoveNext()) {
				string assemblytag = Worksheet.GetAssemblyTagName(enumerator.Current);
				// The region index names the object folder, the picture file and the frames, which
				// keeps them distinct per region.
				string name = enumerator.CurrentIndex.ToString();
				if (assemblytag == "text" && !imageForText) {
					string text = SecurityElement.Escape(enumerator.Current.ToString());
					// Escaping comes before line breaks are replaced, so the inserted line-break
					// tags are not escaped themselves.
					content.Append("<text:p>" + Regex.Replace(text, "\r\n|\r|\n", "<text:line-break/>") + "</text:p>");
				} else if (assemblytag == "math" && !imageForMath) {
					Term[] terms = ((RegionEvaluable)enumerator.Current).Terms;
					Term root = terms[terms.Length - 1];
					string mathML;
					// Without evaluation an equation keeps its left side and "=", not its result.
					if (!evaluate && root.Type == TermType.Operator && root.Text == "=" && root.ArgsCount == 2) {
						int number;
						// For postfix x 2 + 5 =, Split gives the operands [x 2 +] and [5]; only [x
						// 2 +] is turned into MathML and "=" is added after it.
						mathML = MathML.ToMathML(Expression.Split(terms, terms.Length - 1, out number)[0], context.SessionProfile)
							+ "<mo stretchy=\"false\">=</mo>";
					} else {
						mathML = MathML.ToMathML(terms, context.SessionProfile);
					}
					// The folder entry has no data and is only listed in the manifest with the
					// formula media type; the frame below links to it as ./Object N.
					parts.Add(("Object " + name + "/", OpenDocument.Formula, null));
					parts.Add(("Object " + name + "/content.xml", "text/xml", Export.ODF.Content(mathML)));
					content.Append("<text:p><draw:frame draw:name=\"Object " + name + "\" text:anchor-type=\"as-char\">"
						+ "<draw:object xlink:href=\"./Object " + name + "\" xlink:type=\"simple\" xlink:show=\"embed\" xlink:actuate=\"onLoad\"/>"
						+ "</draw:frame></text:p>");
				} else if (assemblytag != "area" || context.PageModel.PrintAreas) {
					// Areas become images only when the page model prints them; every other
					// region, and text or math chosen as images, is a PNG of the region.
					Bitmap bmp = enumerator.Current.DrawToBitmap().Unwrap<Bitmap>();
					using (MemoryStream png = new MemoryStream()) {
						bmp.Save(png, ImageFormat.Png);
						parts.Add(("Pictures/" + name + ".png", "image/png", png.ToArray()));
					}
					// Pixel sizes are converted to centimetres at 96 pixels per inch (192 px gives
					// 192 * 2.54 / 96 = 5.08 cm); the invariant culture keeps "." as the decimal
					// point.
					content.Append(string.Format(CultureInfo.InvariantCulture,
						"<text:p><draw:frame draw:name=\"Image {0}\" text:anchor-type=\"as-char\" svg:width=\"{1:0.00}cm\" svg:height=\"{2:0.00}cm\">"
						+ "<draw:image xlink:href=\"Pictures/{0}.png\" xlink:type=\"simple\" xlink:show=\"embed\" xlink:actuate=\"onLoad\"/>"
						+ "</draw:frame></text:p>", name, bmp.Width * 2.54 / 96, bmp.Height * 2.54 / 96));
					// The bitmap is disposed only after its width and height have been read for
					// the frame.
					bmp.Dispose();
				}
			}
			content.Append("</office:text></office:body></office:document-content>");
			// content.xml goes to the front, ahead of the object and picture parts gathered during
			// the walk, and the manifest lists the parts in this order.
			parts.Insert(0, ("content.xml", "text/xml", Encoding.UTF8.GetBytes(content.ToString())));
			OpenDocument.Write(stream, "application/vnd.oasis.opendocument.text", parts);
			return true;
		}
	}
}
