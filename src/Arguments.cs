using System;
using System.Collections.Generic;
using System.IO;
using SMath.Manager;
using SMath.Math;

namespace DataExchange
{
    /// <summary>
    /// Reads the worksheet functions' arguments and builds their results. Terms are in postfix
    /// order: a string operand carries its quotes, a negative number is unary "-" over a number
    /// and a matrix is its cells, then rows and columns, then the function mat.
    /// </summary>
    internal static class Arguments
    {
        /// <summary>The full path named by a file argument, which must be a string.</summary>
        public static string File(Term[] arg, ref Store store)
        {
            Term[] terms = Computation.Preprocessing(arg, ref store);
            if (!IsString(terms))
                throw new ArgumentException("The file argument must be a string.");
            return Path.GetFullPath(CellText(terms));
        }

        /// <summary>The text of an argument: a string without its quotes, or a number as written.</summary>
        public static string Text(Term[] arg, ref Store store)
        {
            return CellText(Computation.Preprocessing(arg, ref store));
        }

        /// <summary>
        /// The cells of a matrix, row by row, and its number of columns; an argument
        /// that is not a matrix ends in an exception.
        /// </summary>
        public static Term[][] Cells(Term[] terms, out int columns)
        {
            if (!IsMatrix(terms))
                throw new ArgumentException("The data argument must be a matrix.");
            int number;
            Term[][] parts = Expression.Split(terms, terms.Length - 1, out number);
            columns = Convert.ToInt32(parts[parts.Length - 1][0].Text);
            Term[][] cells = new Term[parts.Length - 2][];
            Array.Copy(parts, cells, cells.Length);
            return cells;
        }

        public static bool IsMatrix(Term[] terms)
        {
            Term root = terms[terms.Length - 1];
            return root.Type == TermType.Function && root.Text == Functions.Mat && root.ArgsCount > 2;
        }

        public static bool IsString(Term[] terms)
        {
            return terms.Length == 1 && terms[0].Type == TermType.Operand && terms[0].Text.Length > 1
                && terms[0].Text.StartsWith("\"") && terms[0].Text.EndsWith("\"");
        }

        public static string CellText(Term[] terms)
        {
            if (IsString(terms))
                return terms[0].Text.Substring(1, terms[0].Text.Length - 2);
            Term root = terms[terms.Length - 1];
            if (terms.Length > 1 && root.Text == "-" && root.ArgsCount == 1)
                return "-" + CellText(Expression.Split(terms, terms.Length - 1, out int number)[0]);
            List<string> texts = new List<string>();
            foreach (Term term in terms)
                texts.Add(term.Text);
            return string.Join(" ", texts);
        }

        public static Term[] StringResult(string text)
        {
            return new Term[] { new Term("\"" + text + "\"", TermType.Operand, 0) };
        }

        public static Term[] NumberResult(string number)
        {
            if (number.StartsWith("-"))
                return new Term[] { new Term(number.Substring(1), TermType.Operand, 0), new Term("-", TermType.Operator, 1) };
            return new Term[] { new Term(number, TermType.Operand, 0) };
        }
    }
}
