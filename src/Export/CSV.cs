/*
 * Registers exportData.CSV for two and three arguments and, when called, writes its matrix
 * argument to a text file. IsSupport matches a call by name and argument count. LowLevelEvaluation
 * reads the path, separator and matrix through Arguments, builds the text row by row and returns
 * the full path as a string result.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using SMath.Manager;
using SMath.Math;

namespace DataExchange.Export
{
    /// <summary>exportData.CSV(file, matrix[, separator]): one row per line, cells joined by "," or the separator.</summary>
    public static class CSV
    {
        public static TermInfo GetTermInfos_2(SessionProfile sessionProfile)
        {
            return new TermInfo("exportData.CSV", TermType.Function, 2, Translator.GetString("exportData.CSV", sessionProfile));
        }

        public static TermInfo GetTermInfos_3(SessionProfile sessionProfile)
        {
            return new TermInfo("exportData.CSV", TermType.Function, 3, Translator.GetString("exportData.CSV", sessionProfile));
        }

        public static bool IsSupport(Term root)
        {
            return root.Text == "exportData.CSV" && (root.ArgsCount == 2 || root.ArgsCount == 3);
        }

        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store store, ref Term[] result)
        {
            string file = Arguments.File(args[0], ref store);
            // Without a third argument the separator is ","; with one, its text is used as given,
            // so it may be longer than one character.
            string separator = root.ArgsCount == 3 ? Arguments.Text(args[2], ref store) : ",";
            int columns;
            // Cells come row by row, so row r starts at index r * columns: in a 2 by 3 matrix,
            // cells 0 to 2 form the first line and 3 to 5 the second.
            Term[][] cells = Arguments.Cells(Computation.Preprocessing(args[1], ref store), out columns);

            StringBuilder csv = new StringBuilder();
            for (int i = 0; i < cells.Length; i += columns)
            {
                List<string> row = new List<string>();
                for (int j = i; j < i + columns; j++)
                {
                    // A cell holding the separator, a quote or a line break is quoted, its
                    // quotes doubled.
                    string cell = Arguments.CellText(cells[j]);
                    if (cell.Contains(separator) || cell.IndexOfAny(new char[] { '"', '\r', '\n' }) > -1)
                        cell = "\"" + cell.Replace("\"", "\"\"") + "\"";
                    row.Add(cell);
                }
                // Every row, the last one included, ends in CR LF.
                csv.Append(string.Join(separator, row) + "\r\n");
            }
            // An existing file is replaced, not appended to.
            File.WriteAllText(file, csv.ToString());
            result = Arguments.StringResult(file);
            return true;
        }
    }
}
