/*
 * Registers fwrite for two and three arguments; evaluation evaluates the data, turns it into text
 * and either replaces the file or appends to it. A matrix becomes tab-separated lines; any other
 * value becomes its CellText, so a string is written without its quotes and a number as written.
 * The full path comes back as a string result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SMath.Manager;
using SMath.Math;

namespace DataExchange.Export
{
    /// <summary>fwrite(file, data[, mode]): writes data as text; mode "w" replaces, "a" appends.</summary>
    public static class fwrite
    {
        public static TermInfo GetTermInfos_2(SessionProfile sessionProfile)
        {
            return new TermInfo("fwrite", TermType.Function, 2, Translator.GetString("fwrite", sessionProfile));
        }

        public static TermInfo GetTermInfos_3(SessionProfile sessionProfile)
        {
            return new TermInfo("fwrite", TermType.Function, 3, Translator.GetString("fwrite", sessionProfile));
        }

        public static bool IsSupport(Term root)
        {
            return root.Text == "fwrite" && (root.ArgsCount == 2 || root.ArgsCount == 3);
        }

        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store store, ref Term[] result)
        {
            string file = Arguments.File(args[0], ref store);
            // Without a third argument the mode is "w", which replaces the file.
            string mode = root.ArgsCount == 3 ? Arguments.Text(args[2], ref store) : "w";
            Term[] data = Computation.Preprocessing(args[1], ref store);
            string text;
            if (Arguments.IsMatrix(data))
            {
                // A matrix is written one row per line, its cells separated by a tab.
                int columns;
                // Cells come row by row, so each pass of the outer loop takes the next columns
                // cells as one line.
                Term[][] cells = Arguments.Cells(data, out columns);
                List<string> lines = new List<string>();
                for (int i = 0; i < cells.Length; i += columns)
                {
                    List<string> row = new List<string>();
                    for (int j = i; j < i + columns; j++)
                        row.Add(Arguments.CellText(cells[j]));
                    lines.Add(string.Join("\t", row));
                }
                // No line break follows the last row, so a later append in mode "a" continues on
                // the same line.
                text = string.Join(Environment.NewLine, lines);
            }
            else
            {
                text = Arguments.CellText(data);
            }

            // The mode is compared exactly, so "W" or "append" throws; that check comes after the
            // data is built but before the file is touched.
            if (mode == "w")
                File.WriteAllText(file, text);
            else if (mode == "a")
                File.AppendAllText(file, text);
            else
                throw new ArgumentException("The mode must be \"w\" or \"a\".");
            result = Arguments.StringResult(file);
            return true;
        }
    }
}
