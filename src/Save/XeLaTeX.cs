/*
 * Exports a worksheet as a XeLaTeX source file. SaveFile first takes the text language, the
 * definition symbol and equation numbering from option substrings in context.Action. When that
 * string is empty, it takes them from a modal dialog run on its own thread. It then writes a
 * preamble built from the page model and worksheet metadata, and walks the region enumerator once,
 * writing text, math and image blocks in order before closing the document. Image regions are
 * saved as PNG files into a folder beside the target file, and the .tex file references them by
 * relative path.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using SMath.Manager;
using SMath.Controls;

namespace DataExchange.Save {
	public static class XeLaTeX {
		/// <summary>
		/// Describes the export target for the host: a translated caption, the single .tex
		/// extension and the ExportWhole behavior.
		/// </summary>
		public static FileType GetFileType(string currLang) {
			return new FileType(Translator.GetString("file_tex", currLang), new string [] { ".tex" }, FileBehavior.ExportWhole);
		}

		/// <summary>
		/// Everything is written through one StreamWriter, which also closes the passed stream when
		/// the using block disposes it; true is returned on every path.
		/// </summary>
		public static bool SaveFile(Stream stream, RegionsEnumerator enumerator, FileContext context) {

			// Defaults are English (1), the ":=" style definition symbol (0) and
			// unnumbered equations.
			int dsymb = 0;
			int lang = 1;
			bool enumf = false;
			// language value is either 0 = »Deutsch«, 1 = »English«, 2 = »Español«, 3 = »Italiano«, 4 = »Русский«, 5 = Serbian
			if (!string.IsNullOrEmpty(context.Action)) {
				// language
				if(context.Action.IndexOf("language=GER", StringComparison.InvariantCultureIgnoreCase) > -1 ||
				   context.Action.IndexOf("language=Deutsch", StringComparison.InvariantCultureIgnoreCase) > -1) {
					// Options are found by case-insensitive substring search, so their order and
					// separators in the string do not matter, and within each group the first
					// matching branch wins. For example, "defsymbol=simple;language=ESP" gives
					// lang 2, dsymb 2 and enumf false.
					lang = 0;
				} else if (context.Action.IndexOf("language=ESP", StringComparison.InvariantCultureIgnoreCase) > -1 ||
				           context.Action.IndexOf("language=Español", StringComparison.InvariantCultureIgnoreCase) > -1) {
					lang = 2;
				} else if (context.Action.IndexOf("language=ITA", StringComparison.InvariantCultureIgnoreCase) > -1 ||
				         context.Action.IndexOf("language=Italiano", StringComparison.InvariantCultureIgnoreCase) > -1) {
					lang = 3;
				} else if (context.Action.IndexOf("language=RUS", StringComparison.InvariantCultureIgnoreCase) > -1 ||
				         context.Action.IndexOf("language=Русский", StringComparison.InvariantCultureIgnoreCase) > -1) {
					lang = 4;
				} else if (context.Action.IndexOf("language=SRP", StringComparison.InvariantCultureIgnoreCase) > -1 ||
				         context.Action.IndexOf("language=,colo", StringComparison.InvariantCultureIgnoreCase) > -1) {
					lang = 5;
				} else {
					// A language option that matches none of the keys, or no language option at
					// all, falls back to English.
					lang = 1;
				}

				// defsymbol
				if(context.Action.IndexOf("defsymbol=defover", StringComparison.InvariantCultureIgnoreCase) > -1) {
					dsymb = 1;
				} else if(context.Action.IndexOf("defsymbol=simple", StringComparison.InvariantCultureIgnoreCase) > -1) {
					dsymb = 2;
				} else {
					// Any other or missing defsymbol keeps 0; likewise, numbering is switched on
					// only when the exact text "mathenum=true" appears.
					dsymb = 0;
				}

				// mathenum
				enumf = context.Action.IndexOf("mathenum=true", StringComparison.InvariantCultureIgnoreCase) > -1;
			} else {
      	// ShowDialog needs a single-threaded apartment, so the dialog runs on a new STA thread.
      	// Join blocks the export until the user closes the dialog, and the lambda writes the
      	// choices into the captured locals that the rest of the method reads.
      	Thread th = new Thread(delegate() {
      		XeLaTeX_Dialog xlDialog = new XeLaTeX_Dialog(context.SessionProfile);
					xlDialog.ShowDialog();
					lang = xlDialog.TextLanguage;
					dsymb = xlDialog.DefinitionSymbol;
					enumf = xlDialog.EnumerateFormulas;
  			});
  			th.SetApartmentState(ApartmentState.STA);
  			th.Start();
  			th.Join();
			}

			using (StreamWriter file = new StreamWriter(stream)) {
				string pageorient = context.PageModel.Orientation.ToString().ToLower();
				// Dividing by 100 and multiplying by 2.54 turns hundredths of an inch into
				// centimetres, printed with two decimals and a dot whatever the current culture; a
				// value of 827 becomes 8.27 in and is written as "21.01".
				string psheigh = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", ((double)context.PageModel.Size.Height / 100 * 2.54));
				string pswidth = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", ((double)context.PageModel.Size.Width / 100 * 2.54));				
				// Bottom and top margins have floors of 1.8 cm and 2.2 cm, so a bottom margin of
				// 50 (1.27 cm) is written as "1.80".
				string docmarginbott = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", Math.Max(1.8, ((double)context.PageModel.Margins.Bottom / 100 * 2.54)));
				string docmarginleft = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", ((double)context.PageModel.Margins.Left / 100 * 2.54));
				string docmarginright = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", ((double)context.PageModel.Margins.Right / 100 * 2.54));
				string docmargintop = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.00}", Math.Max(2.2, ((double)context.PageModel.Margins.Top / 100 * 2.54)));


				file.WriteLine(@"%% Packages and settings to show SMath equations.");
				// Only the orientation name "landscape" adds the class option; any other name
				// leaves the class options empty.
				file.WriteLine(@"\documentclass" + (pageorient == "landscape" ? "[landscape]" : "") + "{article}");				
				file.WriteLine(@"\usepackage[paperwidth=" + pswidth + "cm,paperheight="+psheigh+"cm,left="+psheigh+ "cm,top="+docmargintop+"cm,left="+docmarginleft+"cm,right="+docmarginright+"cm,bottom="+docmarginbott+"cm]{geometry} % custom pagesize");

				file.WriteLine(@"\usepackage{graphicx,grffile} % images");
				file.WriteLine(@"\usepackage[labelfont=bf,font=small]{caption} % custom image label&caption");

				file.WriteLine(@"\usepackage[fleqn]{amsmath} % equations [left-aligned]");
				file.WriteLine(@"\usepackage{mathtools} % DeclarePairedDelimiter for ceil & floor");
				file.WriteLine(@"\usepackage[export]{adjustbox} % SMath something:=line||if-else||for||while");
				file.WriteLine(@"\usepackage{xcolor} % SMath colored text");
				file.WriteLine(@"\usepackage{relsize} % transpose symbol");
				file.WriteLine(@"\usepackage{ucs} % extends supported Unicode characters");
				file.WriteLine();

				file.WriteLine(@"%% X∃LaTeX packages");
				file.WriteLine(@"\usepackage{xltxtra} % 'Ex­tras' for LaTeX users of X∃TeX");
				file.WriteLine(@"\defaultfontfeatures{Mapping=tex-text} % accept LaTeX commands");
				file.WriteLine(@"\usepackage{unicode-math} % Uni­code math­e­mat­ics sup­port for X∃TeX and LuaTeX");
				file.WriteLine(@"\setmathfont{XITS Math} % Math Fonts");
				file.WriteLine(@"\usepackage{fontspec} % Allows users of either X∃TeX or LuaTeX to load OpenType fonts in a LaTeX document. No font installation is necessary, and font features can be selected and used as desired throughout the document.");
				file.WriteLine(@"\setmainfont{Linux Libertine O} % Linux Libertine (free, wide coverage, not only for Linux)");
				file.WriteLine(@"\setsansfont{Linux Biolinum O}");
				file.WriteLine(@"\setmonofont[HyphenChar=None]{DejaVu Sans Mono}");
				file.WriteLine(@"\usepackage{polyglossia} % Babel for X∃(La)TeX or LuaTeX");

				// Polyglossia's main language follows lang: 0 and 2 to 5 pick their own language,
				// and 1 or any other value falls to English, whose commented alternative line
				// names Russian instead of English.
				switch (lang) {
					case 0: // german
						file.WriteLine(@"\setmainlanguage{german}");
						file.WriteLine(@"%\setotherlanguages{english}");
						break;
					case 2: // spanish
						file.WriteLine(@"\setmainlanguage{spanish}");
						file.WriteLine(@"%\setotherlanguages{english}");
						break;
                    case 3: // italian
                        file.WriteLine(@"\setmainlanguage{italian}");
                        file.WriteLine(@"%\setotherlanguages{english}");
                        break;
                    case 4: // russian
                        file.WriteLine(@"\setmainlanguage{russian}");
                        file.WriteLine(@"%\setotherlanguages{english}");
                        break;
                    case 5: // serbian
                        file.WriteLine(@"\setmainlanguage{serbian}");
                        file.WriteLine(@"%\setotherlanguages{english}");
                        break;
                    default: // english
						file.WriteLine(@"\setmainlanguage{english}");
						file.WriteLine(@"%\setotherlanguages{russian}");
                        break;
                }
                file.WriteLine();

				file.WriteLine(@"%% Markup");
				// Only 0, 1 and 2 define \defeq; any other value coming from the dialog writes no
				// \defeq command.
				switch (dsymb) {
					case 0:
						file.WriteLine(@"\newcommand{\defeq}{\coloneq} % SMath 'define equal' glyph");
						break;
					case 1:
						file.WriteLine(@"\newcommand{\defeq}{\eqdef} % SMath 'define equal' glyph");
						break;
					case 2:
						file.WriteLine(@"\newcommand{\defeq}{=} % SMath 'define equal' glyph");
						break;
				}
				file.WriteLine(@"\newcommand{\conjugate}{\overline} % conjugate glyph");
				file.WriteLine(@"\DeclarePairedDelimiter\ceil{\lceil}{\rceil} % ceil glyph");
				file.WriteLine(@"\DeclarePairedDelimiter\floor{\lfloor}{\rfloor} % floor glyph");
				file.WriteLine(@"\definecolor{MathStringColor}{HTML}{B80000} % SMath math string color");
				file.WriteLine(@"\setlength{\arraycolsep}{0.5em} % matrices");
				file.WriteLine(@"\setlength{\headsep}{0.5cm} % distance of content from header");
				file.WriteLine(@"\linespread{1.3} % line spacing: 1.5 line");
				file.WriteLine(@"\everymath{\displaystyle} % force all math to \displaystyle");
				file.WriteLine();


				//  Document info:
				WorksheetInfo metaInfo = null;
				string docauthor = "AUTHOR";
				string doctitle = "TITLE";
				string doccompany = "";
				string docversion = "0";
				string docdescription = "";
				string dockeywords = "";
				string doctranslator = "";
				string doclang = context.SessionProfile.CurrentLanguage.Abbr;

				// Metadata is looked up by the session's current language abbreviation, then by
				// "ENG". If neither exists, the AUTHOR and TITLE placeholders and empty fields
				// stay, and docversion stays "0" in every case.
				context.MetaData.TryGetValue(doclang, out metaInfo);
				if (metaInfo == null) {
					context.MetaData.TryGetValue("ENG", out metaInfo);
				}
				if (metaInfo != null) {
					docauthor = metaInfo.Author;
					doctitle = metaInfo.Title;
					doccompany = metaInfo.Company;
					docdescription = metaInfo.Description;
					dockeywords = metaInfo.Keywords;
					doctranslator = metaInfo.Translator;
					// When metadata is found, \docLanguage receives the language stored in the
					// metadata rather than the session language.
					doclang = metaInfo.LanguageAbbr;
				}

				file.WriteLine(@"%% Metadata");
				file.WriteLine(@"\def\docGenerator{\XeLaTeX \, generated by Data Exchange plugin for SMath Studio}");
				// Every metadata value except the fixed version passes through TeX.ReplaceSymbols
				// before it is placed inside a \def.
				file.WriteLine(@"\def\docTitle{" + TeX.ReplaceSymbols(doctitle) + "}");
				file.WriteLine(@"\def\docAuthor{" + TeX.ReplaceSymbols(docauthor) + "}");
				file.WriteLine(@"\def\docCompany{" + TeX.ReplaceSymbols(doccompany) + "}");
				file.WriteLine(@"\def\docVersion{" + docversion + "}");
				file.WriteLine(@"\def\docLanguage{" + TeX.ReplaceSymbols(doclang) + "}");
                file.WriteLine(@"\def\docTranslator{" + TeX.ReplaceSymbols(doctranslator) + "}");
				file.WriteLine(@"\def\docDescription{" + TeX.ReplaceSymbols(docdescription) + "}");
				file.WriteLine(@"\def\docKeywords{" + TeX.ReplaceSymbols(dockeywords) + "}");
				file.WriteLine();


				file.WriteLine(@"%% Set infos");
				file.WriteLine(@"\title{\docTitle}");
				// The title page shows the generator line as the author, not the metadata author.
				file.WriteLine(@"\author{\docGenerator}");
				file.WriteLine(@"\date{} % today");
				file.WriteLine();

				file.WriteLine(@"%% Header and footer");
				file.WriteLine(@"\usepackage{fancyhdr}");
				file.WriteLine(@"\pagestyle{fancy}");
				file.WriteLine(@"\lhead{}");
				file.WriteLine(@"\chead{\docTitle}");
				file.WriteLine(@"\rhead{}");
				file.WriteLine(@"\lfoot{rev. \docVersion \, -- \today}");
				file.WriteLine(@"\rfoot{\thepage}");
				file.WriteLine(@"\cfoot{}");
				file.WriteLine(@"\renewcommand{\headrulewidth}{0.4pt}");
				file.WriteLine(@"\renewcommand{\footrulewidth}{0.4pt}");
				file.WriteLine();
                file.WriteLine(@"\begin{document}");
				// The title sits on a page of its own with no header or footer, and content starts
				// on the next page.
				file.WriteLine(@"\maketitle");
				file.WriteLine(@"\thispagestyle{empty}");
				file.WriteLine(@"\newpage");
				file.WriteLine();


				// Create an dir named as smath file and save images in it.
				string[] pathsegments = context.FileName.Split(Path.DirectorySeparatorChar);
				// The picture folder name is the last path segment with its last four characters
				// removed. For a target file named "calc.tex" this gives "calc", so images go to a
				// "calc" folder in the same directory as the target.
				string subdirname = pathsegments[pathsegments.Length - 1].Remove(pathsegments[pathsegments.Length - 1].Length - 4, 4);
				string picdirname = subdirname + Path.DirectorySeparatorChar;
				string picdirpath = context.FileName.Remove(context.FileName.Length - (4 + subdirname.Length), 4 + subdirname.Length) + picdirname;
				// TeX references use a forward slash, so the file refers to images as
				// "calc/<index>.png" whatever the platform separator is.
				string picdirtexpath = subdirname + "/";


				// The starred environment is unnumbered; the choice applies to every math region
				// in the export.
				string mathformatting = enumf ? "equation" : "equation*";
                while (enumerator.MoveNext()) {
					// Each region is dispatched on its assembly tag: "text", "math" and "area"
					// have their own cases, and every other tag is written as a picture.
					string assemblytag = Worksheet.GetAssemblyTagName(enumerator.Current);
                    switch (assemblytag) {
                        case "text":
							// find out style
							string textpart = enumerator.Current.ToString();
							// Escaping runs in a fixed order. Backslashes are doubled first, so
							// the backslashes added by later escapes are not touched, and the
							// doubled pair is turned into $\backslash$ at the end. $ is escaped
							// before ~, ^, < and >, so the dollar signs those replacements insert
							// stay as math delimiters.
							textpart = textpart.Replace(@"\", @"\\");
							textpart = textpart.Replace(@"{", @"\{");
							textpart = textpart.Replace(@"}", @"\}");
							textpart = textpart.Replace(@"_", @"\_");
							textpart = textpart.Replace(@"$", @"\$");
							textpart = textpart.Replace(@"%", @"\%");
							textpart = textpart.Replace(@"&", @"\&");
							textpart = textpart.Replace(@"#", @"\#");
							textpart = textpart.Replace(@"~", @"$\sim$");
							textpart = textpart.Replace(@"^", @"$\wedge$");
							textpart = textpart.Replace(@"<", @"$<$");
							textpart = textpart.Replace(@">", @"$>$");
							textpart = textpart.Replace(@"\\", @"$\backslash$");
							// Each carriage return becomes a LaTeX \newline followed by a real
							// line break in the output.
							textpart = Regex.Replace(textpart, @"\r", @"\newline" + Environment.NewLine);

							// Styles nest from the inside out in code order: bold, italic,
							// underline, text colour, background box and frame. For example, bold
							// italic red text on white ends as
							// \textcolor[HTML]{FF0000}{\textit{\textbf{...}}}.
							if((enumerator.Current.Font.Style & System.Drawing.FontStyle.Bold) == System.Drawing.FontStyle.Bold ) {
								textpart = @"\textbf{" + textpart + "}";
							}
							if((enumerator.Current.Font.Style & System.Drawing.FontStyle.Italic) == System.Drawing.FontStyle.Italic ) {
								textpart = @"\textit{" + textpart + "}";
							}
							if((enumerator.Current.Font.Style & System.Drawing.FontStyle.Underline) == System.Drawing.FontStyle.Underline ) {
								textpart = @"\underline{" + textpart + "}";
							}
							// Black text and a white background need no command, so only other
							// colours are emitted; Substring(1) drops the leading '#' because
							// \textcolor[HTML] takes bare hex digits.
							string textcolor = GlobalProfile.ColorToWebColor(enumerator.Current.TextColor).ToUpper();
							if(textcolor != "#000000") {
								textpart = @"\textcolor[HTML]{" + textcolor.Substring(1) + "}{" + textpart + "}";
							}
							string backcolor = GlobalProfile.ColorToWebColor(enumerator.Current.BackColor).ToUpper();
							if(backcolor != "#FFFFFF") {
								textpart = @"\colorbox[HTML]{" + backcolor.Substring(1) + "}{" + textpart + "}";
							}
							if(enumerator.Current.Border) {
								textpart = @"\framebox{" + textpart + "}";
							}

							// Each text region ends with a forced line break and a %%% line that
							// marks the boundary between regions.
							file.WriteLine(textpart + @"\newline");
							file.WriteLine(@"%%%");
							break;
						case "math":
							// The border box opens before the converted formula and closes after
							// it, so it stays inside the equation environment.
							Term[] terms = ((RegionEvaluable)enumerator.Current).Terms;
                            file.WriteLine(@"\begin{" + mathformatting + "}");

							if (enumerator.Current.Border) {
								file.WriteLine(@"\boxed{");
							}

							file.WriteLine(TeX.ToXeLaTeX(terms, context.SessionProfile));

							if (enumerator.Current.Border) {
								file.WriteLine(@"}");
							}

							file.WriteLine(@"\end{" + mathformatting + "}");
							file.WriteLine(@"%%%");
							break;
						case "area":
							// Area regions produce output only when the page model prints areas;
							// otherwise no image and no figure are written for them.
							if(context.PageModel.PrintAreas) {
								Directory.CreateDirectory(picdirpath);
								// CreateDirectory leaves an existing folder as it is, so calling
								// it for each region works. Each file is named by the region's
								// index in the enumeration, so every region gets its own PNG.
								string picname = enumerator.CurrentIndex + ".png";
								// The region is drawn, redrawn into a new Bitmap and saved as PNG,
								// and both bitmaps are disposed when the block ends.
								using (Bitmap drawn = enumerator.Current.DrawToBitmap().Unwrap<Bitmap>())
								using (Bitmap bmp = new Bitmap(drawn)) {
									bmp.Save(picdirpath + picname, ImageFormat.Png);
								}

								file.WriteLine(@"\begin{figure}[h!]");
								// The max width key comes from adjustbox's export option loaded in
								// the preamble; it shrinks only images wider than the text.
								file.WriteLine(@" \includegraphics[max width=\textwidth]{" + picdirtexpath + picname + "}");
								file.WriteLine(@"\end{figure}");
								file.WriteLine(@"%%%");
							}
							break;
						default: // pic
							// Other regions are saved the same way but placed in a centered figure
							// with a placeholder caption and a fig:<index> label for
							// cross-references.
							Directory.CreateDirectory(picdirpath);
							string picname1 = enumerator.CurrentIndex + ".png";
							using (Bitmap drawn = enumerator.Current.DrawToBitmap().Unwrap<Bitmap>())
							using (Bitmap bmp = new Bitmap(drawn)) {
								bmp.Save(picdirpath + picname1, ImageFormat.Png);
							}

							file.WriteLine(@"\begin{figure}[h!]");
							file.WriteLine(@" \begin{center}");
							file.WriteLine(@"  \includegraphics[max width=\textwidth]{" + picdirtexpath + picname1 + "}");
							file.WriteLine(@"  \caption{Type figure caption here}");
							file.WriteLine(@"  \label{fig:" + enumerator.CurrentIndex + "}");
							file.WriteLine(@" \end{center}");
							file.WriteLine(@"\end{figure}");
							file.WriteLine(@"%%%");
							break;
					}
				}

				// \end{document} is written inside the using block, so it reaches the stream
				// before the writer is flushed and disposed.
				file.WriteLine(@"\end{document}");
			}
			return true;
		}
	}
}
