/*
 * Registers exportData.ODS for two and three arguments; evaluation writes the matrix into the
 * content.xml of a spreadsheet with a single table and packs it with OpenDocument.Write. Cells
 * arrive row by row from Arguments.Cells, and the column count decides where rows open and close.
 * Each cell becomes a float cell when its text reads as a number and a string cell otherwise. The
 * full path comes back as a string result.
 */
using System.Globalization;
using System.IO;
using System.Security;
using System.Text;
using SMath.Manager;
using SMath.Math;

namespace DataExchange.Export
{
    /// <summary>exportData.ODS(file, matrix[, sheet]): an OpenDocument spreadsheet with one sheet.</summary>
    public static class ODS
    {
        public static TermInfo GetTermInfos_2(SessionProfile sessionProfile)
        {
            return new TermInfo("exportData.ODS", TermType.Function, 2, Translator.GetString("exportData.ODS", sessionProfile));
        }

        public static TermInfo GetTermInfos_3(SessionProfile sessionProfile)
        {
            return new TermInfo("exportData.ODS", TermType.Function, 3, Translator.GetString("exportData.ODS", sessionProfile));
        }

        public static bool IsSupport(Term root)
        {
            return root.Text == "exportData.ODS" && (root.ArgsCount == 2 || root.ArgsCount == 3);
        }

        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store store, ref Term[] result)
        {
            string file = Arguments.File(args[0], ref store);
            // Without a third argument the single table is named Sheet1.
            string sheet = root.ArgsCount == 3 ? Arguments.Text(args[2], ref store) : "Sheet1";
            int columns;
            Term[][] cells = Arguments.Cells(Computation.Preprocessing(args[1], ref store), out columns);

            StringBuilder content = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                + "<office:document-content xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\""
                + " xmlns:table=\"urn:oasis:names:tc:opendocument:xmlns:table:1.0\""
                + " xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\" office:version=\"1.2\">"
                + "<office:body><office:spreadsheet><table:table table:name=\"" + SecurityElement.Escape(sheet) + "\">"
                + "<table:table-column table:number-columns-repeated=\"" + columns + "\"/>");
            for (int i = 0; i < cells.Length; i++)
            {
                // A row opens at each multiple of columns and closes at each index one below the
                // next multiple: with 3 columns, rows open at cells 0, 3 and 6 and close at 2, 5
                // and 8.
                if (i % columns == 0)
                    content.Append("<table:table-row>");
                string text = Arguments.CellText(cells[i]);
                double number;
                // A quoted string stays a string even when it reads as a number, so "12" in quotes
                // is a string cell; the number test uses the invariant culture and accepts
                // exponents such as 1.5e3, while text like "2 x *" fails and becomes a string.
                if (!Arguments.IsString(cells[i]) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    content.Append("<table:table-cell office:value-type=\"float\" office:value=\"" + text + "\">");
                else
                    content.Append("<table:table-cell office:value-type=\"string\">");
                // Both kinds of cell also carry their text as an escaped paragraph, which is what
                // a reader displays.
                content.Append("<text:p>" + SecurityElement.Escape(text) + "</text:p></table:table-cell>");
                if (i % columns == columns - 1)
                    content.Append("</table:table-row>");
            }
            content.Append("</table:table></office:spreadsheet></office:body></office:document-content>");

            using (FileStream stream = File.Create(file))
                OpenDocument.Write(stream, "application/vnd.oasis.opendocument.spreadsheet",
                    new[] { ("content.xml", "text/xml", Encoding.UTF8.GetBytes(content.ToString())) });
            result = Arguments.StringResult(file);
            return true;
        }
    }
}
