/*
 * Registers importData.ODS for two to four arguments; evaluation opens the file as a zip archive,
 * loads content.xml, finds the named table and expands it into rows of cell terms. It then cuts
 * out an area and returns it in postfix matrix form: the cells row by row, then the row count, the
 * column count and mat with cells + 2 arguments, the same shape Arguments.Cells reads. CellValue
 * turns one cell into number or string terms, Repeated reads repeat counts and ParseCell turns a
 * cell name into zero-based indices.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using SMath.Manager;
using SMath.Math;

namespace DataExchange.Import
{
    /// <summary>
    /// importData.ODS(file, sheet[, first[, last]]): a sheet of an OpenDocument spreadsheet as a
    /// matrix: its used area, from cell first ("B2") to the area's end, or the block first..last.
    /// </summary>
    public static class ODS
    {
        /// <summary>
        /// Elements and attributes are matched by namespace URI and local name, so the prefixes
        /// used in a file do not matter.
        /// </summary>
        const string TableNs = "urn:oasis:names:tc:opendocument:xmlns:table:1.0";
        const string OfficeNs = "urn:oasis:names:tc:opendocument:xmlns:office:1.0";
        const string TextNs = "urn:oasis:names:tc:opendocument:xmlns:text:1.0";

        public static TermInfo GetTermInfos_2(SessionProfile sessionProfile)
        {
            return new TermInfo("importData.ODS", TermType.Function, 2, Translator.GetString("importData.ODS", sessionProfile));
        }

        public static TermInfo GetTermInfos_3(SessionProfile sessionProfile)
        {
            return new TermInfo("importData.ODS", TermType.Function, 3, Translator.GetString("importData.ODS", sessionProfile));
        }

        public static TermInfo GetTermInfos_4(SessionProfile sessionProfile)
        {
            return new TermInfo("importData.ODS", TermType.Function, 4, Translator.GetString("importData.ODS", sessionProfile));
        }

        public static bool IsSupport(Term root)
        {
            return root.Text == "importData.ODS" && root.ArgsCount >= 2 && root.ArgsCount <= 4;
        }

        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store store, ref Term[] result)
        {
            string file = Arguments.File(args[0], ref store);
            List<List<Term[]>> rows = ReadSheet(file, Arguments.Text(args[1], ref store));

            // By default the area runs from A1 to the last kept row and the last column of the
            // widest row; on a sheet with no values both ends stay at -1, giving 0 rows, 0 columns
            // and mat with 2 arguments.
            int firstRow = 0, firstColumn = 0, lastRow = rows.Count - 1, lastColumn = -1;
            foreach (List<Term[]> row in rows)
                lastColumn = Math.Max(lastColumn, row.Count - 1);
            if (root.ArgsCount >= 3)
                ParseCell(Arguments.Text(args[2], ref store), out firstRow, out firstColumn);
            if (root.ArgsCount == 4)
                ParseCell(Arguments.Text(args[3], ref store), out lastRow, out lastColumn);

            // Empty cells inside the area become 0.
            List<Term> matrix = new List<Term>();
            // Cells outside the read data, or empty inside it, become 0: rows [[1, 2], [3]] give
            // the 2 by 2 matrix 1, 2, 3, 0.
            for (int r = firstRow; r <= lastRow; r++)
                for (int c = firstColumn; c <= lastColumn; c++)
                    matrix.AddRange(r < rows.Count && c < rows[r].Count && rows[r][c] != null
                        ? rows[r][c] : new Term[] { new Term("0", TermType.Operand, 0) });
            // For the area B2..C4, rowCount is 4 - 2 + 1 = 3 and columnCount is 2 - 1 + 1 = 2, so
            // mat takes 3 * 2 + 2 = 8 arguments.
            int rowCount = lastRow - firstRow + 1, columnCount = lastColumn - firstColumn + 1;
            matrix.Add(new Term(rowCount.ToString(), TermType.Operand, 0));
            matrix.Add(new Term(columnCount.ToString(), TermType.Operand, 0));
            matrix.Add(new Term(Functions.Mat, TermType.Function, rowCount * columnCount + 2));
            result = matrix.ToArray();
            return true;
        }

        /// <summary>
        /// The cells of a sheet, row by row, null where a cell is empty. Repeated rows and cells
        /// are expanded, except empty ones at the end of a row or of the sheet.
        /// </summary>
        static List<List<Term[]>> ReadSheet(string file, string sheet)
        {
            XmlDocument content = new XmlDocument();
            // The XML is loaded while the archive is still open; the zip is closed once the using
            // block ends.
            using (ZipFile zip = new ZipFile(file))
                content.Load(zip.GetInputStream(zip.GetEntry("content.xml")));

            XmlElement table = null;
            // The whole document is searched; when several tables have the requested name, the
            // last one found is used.
            foreach (XmlElement element in content.GetElementsByTagName("table", TableNs))
                if (element.GetAttribute("name", TableNs) == sheet)
                    table = element;
            if (table == null)
                throw new ArgumentException("The file has no sheet named \"" + sheet + "\".");

            List<List<Term[]>> rows = new List<List<Term[]>>();
            int emptyRows = 0;
            foreach (XmlElement row in table.GetElementsByTagName("table-row", TableNs))
            {
                List<Term[]> cells = new List<Term[]>();
                int emptyCells = 0;
                foreach (XmlNode node in row.ChildNodes)
                {
                    XmlElement cell = node as XmlElement;
                    // EndsWith matches both table-cell and covered-table-cell, so cells hidden by
                    // a merge still take up their column.
                    if (cell == null || !cell.LocalName.EndsWith("table-cell"))
                        continue;
                    Term[] value = CellValue(cell);
                    int repeated = Repeated(cell, "number-columns-repeated");
                    // Empty cells are only counted here; they are written as nulls once a later
                    // cell with a value follows, so trailing empty cells are dropped: value, 3
                    // empty, value gives [v, null, null, null, v], while value followed by 1000
                    // empty cells gives [v].
                    if (value == null)
                    {
                        emptyCells += repeated;
                        continue;
                    }
                    for (; emptyCells > 0; emptyCells--)
                        cells.Add(null);
                    // A repeated cell adds the same terms once per repeat.
                    for (int i = 0; i < repeated; i++)
                        cells.Add(value);
                }
                int repeatedRows = Repeated(row, "number-rows-repeated");
                // A row with no values is held back and becomes empty lists only when a later row
                // has data, so trailing empty rows, however often they repeat, vanish.
                if (cells.Count == 0)
                {
                    emptyRows += repeatedRows;
                    continue;
                }
                for (; emptyRows > 0; emptyRows--)
                    rows.Add(new List<Term[]>());
                // Repeated rows add the same cell list once per repeat.
                for (int i = 0; i < repeatedRows; i++)
                    rows.Add(cells);
            }
            return rows;
        }

        /// <summary>A number from office:value, text as a string, null for an empty cell.</summary>
        static Term[] CellValue(XmlElement cell)
        {
            // A cell with office:value is read as a number, so "-2.5" becomes 2.5 followed by
            // unary minus; a cell without that attribute is read from its text paragraphs.
            string value = cell.GetAttribute("value", OfficeNs);
            if (value != "")
                return Arguments.NumberResult(value);
            List<string> paragraphs = new List<string>();
            foreach (XmlElement paragraph in cell.GetElementsByTagName("p", TextNs))
                paragraphs.Add(paragraph.InnerText);
            // Paragraphs are joined with "\n"; a cell with no paragraph is empty (null), while one
            // with an empty paragraph gives the empty string.
            return paragraphs.Count == 0 ? null : Arguments.StringResult(string.Join("\n", paragraphs));
        }

        static int Repeated(XmlElement element, string attribute)
        {
            string repeated = element.GetAttribute(attribute, TableNs);
            // A missing attribute means a count of 1; text that is not an integer makes int.Parse
            // throw.
            return repeated == "" ? 1 : int.Parse(repeated);
        }

        /// <summary>Zero-based row and column of a cell name such as "B2" or "AA10".</summary>
        static void ParseCell(string cell, out int row, out int column)
        {
            // Letters are read as bijective base 26 starting from column -1: "B" gives (−1 + 1) *
            // 26 + 1 = 1, and "AA" gives 0, then (0 + 1) * 26 + 0 = 26. The digits minus one give
            // the row, so "AA10" is row 9, column 26. Lowercase letters are accepted.
            int i = 0;
            column = -1;
            for (; i < cell.Length && char.IsLetter(cell[i]); i++)
                column = (column + 1) * 26 + char.ToUpperInvariant(cell[i]) - 'A';
            row = int.Parse(cell.Substring(i)) - 1;
        }
    }
}
