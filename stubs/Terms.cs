// Stand-in for the host program's API (terms, expressions, the store of definitions); not the host itself.
using System;
using System.Collections.Generic;
using SMath.Math;

namespace SMath.Manager
{
    public enum TermType { Operand, Operator, Function, Bracket }

    public class Term
    {
        public Term(string text, TermType type, int argsCount)
        {
            Text = text;
            Type = type;
            ArgsCount = argsCount;
        }

        public string Text { get; private set; }
        public TermType Type { get; private set; }
        public int ArgsCount { get; private set; }
    }

    public static class Expression
    {
        /// <summary>
        /// The argument groups of the term at index in a postfix array, first argument first;
        /// number is how many terms they take up together.
        /// </summary>
        public static Term[][] Split(Term[] terms, int index, out int number)
        {
            Term[][] parts = new Term[terms[index].ArgsCount][];
            int end = index;
            for (int a = parts.Length - 1; a >= 0; a--)
            {
                int start = Start(terms, end - 1);
                parts[a] = new Term[end - start];
                Array.Copy(terms, start, parts[a], 0, end - start);
                end = start;
            }
            number = index - end;
            return parts;
        }

        // Index of the first term of the subtree whose root is at index.
        static int Start(Term[] terms, int index)
        {
            int start = index;
            for (int a = 0; a < terms[index].ArgsCount; a++)
                start = Start(terms, start - 1);
            return start;
        }
    }

    public static class Functions
    {
        public const string Abs = "abs", Arccos = "arccos", Arccosec = "arccosec", Arcctg = "arcctg",
            Arch = "arch", Arcsec = "arcsec", Arcsin = "arcsin", Arctg = "arctg", Arcth = "arcth",
            Arsh = "arsh", Arth = "arth", Ch = "ch", Cos = "cos", Cosec = "cosec", CosecH = "cosech",
            Ctg = "ctg", Cth = "cth", Det = "det", Diff = "diff", El = "el", Exp = "exp", For = "for",
            If = "if", Int = "int", Line = "line", Ln = "ln", Log = "log", Mat = "mat",
            Nthroot = "nthroot", Product = "product", Range = "range", Sec = "sec", Sech = "sech",
            Sh = "sh", Sin = "sin", Sqrt = "sqrt", Sum = "sum", Sys = "sys", Tg = "tg", Th = "th",
            Transpose = "transpose", While = "while";
    }
}

namespace SMath.Math
{
    using SMath.Manager;

    /// <summary>The definitions made so far in a worksheet, by name.</summary>
    public class Store
    {
        readonly Dictionary<string, Term[]> definitions = new Dictionary<string, Term[]>();

        public void Define(string name, Term[] definition)
        {
            definitions[name] = definition;
        }

        internal bool TryGetDefinition(string name, out Term[] definition)
        {
            return definitions.TryGetValue(name, out definition);
        }
    }

    public static class Computation
    {
        /// <summary>
        /// Replaces each operand that the store defines by its definition, recursively; no
        /// arithmetic is done.
        /// </summary>
        public static Term[] Preprocessing(Term[] terms, ref Store store)
        {
            List<Term> result = new List<Term>();
            foreach (Term term in terms)
            {
                Term[] definition;
                if (term.Type == TermType.Operand && store.TryGetDefinition(term.Text, out definition))
                    result.AddRange(Preprocessing(definition, ref store));
                else
                    result.Add(term);
            }
            return result.ToArray();
        }
    }
}
