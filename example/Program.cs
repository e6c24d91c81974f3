// The start: the host program's part and no more. It loads the plug-in, prints what the plug-in
// registers, reads a sheet file, keeps its definitions, evaluates the plug-in's functions and,
// given an output file, saves the sheet through the plug-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SMath.Controls;
using SMath.Manager;
using SMath.Math;

public static class Sheet
{
    static int Main(string[] args)
    {
        // The sheet path is required; with no arguments the usage goes to stderr and the exit code
        // is 2.
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: Example.exe SHEET [OUTPUT.tex|OUTPUT.odt [ACTION]]");
            return 2;
        }
        DataExchange.DataExchange plugin = new DataExchange.DataExchange();
        // Initialize runs before Dependences, the file types or the functions are read.
        plugin.Initialize();
        foreach (AssemblyInfo dependence in plugin.Dependences)
            Console.WriteLine("dependence: " + dependence.Title + " " + (dependence.FileName ?? ">= " + dependence.Version));
        foreach (FileType fileType in ((IPluginHandleFileTypes)plugin).FileTypesHandled)
            Console.WriteLine("file type: " + string.Join(" ", fileType.Extensions) + " " + fileType.Description);
        // The same profile is used to list the functions and is later put into the save context.
        SessionProfile profile = new SessionProfile();
        TermInfo[] functions = plugin.GetTermsHandled(profile);
        foreach (TermInfo function in functions)
            Console.WriteLine("function: " + function.Text + "(" + function.ArgsCount + ")");

        Store store = new Store();
        List<RegionBase> regions = new List<RegionBase>();
        // Each non-blank line is one region: its first word is the region kind, the rest its
        // content.
        foreach (string line in File.ReadAllLines(args[0]).Where(l => l.Trim() != ""))
        {
            // Splitting into at most two parts keeps any spaces after the first word: "math x 2 :"
            // gives "math" and "x 2 :".
            string[] parts = line.Split(new char[] { ' ' }, 2);
            if (parts[0] != "math")
            {
                // A line that is only a kind word gets null as its content.
                regions.Add(new RegionBase(parts[0], parts.Length > 1 ? parts[1] : null));
                Console.WriteLine(parts[0] + " region");
                continue;
            }
            Term[] terms = Parse(parts[1]);
            regions.Add(new RegionEvaluable(terms));
            Term root = terms[terms.Length - 1];
            int number;
            // The last term is the postfix root; Split returns its operands, so "x 2 :" gives [x]
            // and [2].
            Term[][] operands = Expression.Split(terms, terms.Length - 1, out number);
            // A definition needs ":" with a single-term left side; lines run in order, so a
            // definition only reaches function calls on later lines.
            if (root.Type == TermType.Operator && root.Text == ":" && operands[0].Length == 1)
            {
                store.Define(operands[0][0].Text, operands[1]);
                Console.WriteLine("definition: " + operands[0][0].Text + " := " + Format(operands[1]));
            }
            else if (functions.Any(f => f.Text == root.Text && f.ArgsCount == root.ArgsCount))
            {
                // Reached only when the root's name and argument count match a registered
                // function, as in fwrite(2); the result is filled through ref.
                Term[] result = null;
                try
                {
                    plugin.ExpressionEvaluation(root, operands, ref store, ref result);
                    Console.WriteLine(Format(terms) + " = " + Format(result));
                }
                catch (Exception e)
                {
                    // A failing call, such as a non-string file argument, is reported and the next
                    // line is still processed.
                    Console.WriteLine(Format(terms) + " error: " + e.Message);
                }
            }
            else
            {
                Console.WriteLine("math region: " + Format(terms));
            }
        }

        if (args.Length > 1)
        {
            // When an action is given, the .odt save takes its stored options instead of showing a
            // dialog.
            FileContext context = new FileContext {
                FileName = Path.GetFullPath(args[1]),
                Extension = Path.GetExtension(args[1]),
                Action = args.Length > 2 ? args[2] : null,
                SessionProfile = profile
            };
            bool saved;
            // The output file is created or emptied before the save runs, and it stays on disk
            // even when the save reports false.
            using (FileStream stream = File.Create(context.FileName))
                saved = plugin.SaveFileType(stream, new RegionsManager(regions), context);
            Console.WriteLine((saved ? "saved: " : "not saved: ") + context.FileName);
        }
        return 0;
    }

    /// <summary>
    /// Postfix terms from space-separated tokens: "…" a string; name(N) a function of N
    /// arguments, or an operator when name is made of symbols; a bare symbol an operator of two
    /// arguments; anything else an operand.
    /// </summary>
    public static Term[] Parse(string text)
    {
        List<Term> terms = new List<Term>();
        // A quoted token keeps its spaces and quotes, and any other token is a run of non-space
        // characters: "a b" x(1) gives two tokens.
        foreach (Match token in Regex.Matches(text, "\"[^\"]*\"|\\S+"))
        {
            Match call = Regex.Match(token.Value, @"^(.+)\((\d+)\)$");
            string name = call.Success ? call.Groups[1].Value : token.Value;
            // A symbol has no letter or digit, so "-(1)" is unary minus and "+" a binary operator,
            // while "3" or "x" are operands.
            bool symbol = !token.Value.StartsWith("\"") && !name.Any(char.IsLetterOrDigit);
            if (call.Success)
                terms.Add(new Term(name, symbol ? TermType.Operator : TermType.Function, int.Parse(call.Groups[2].Value)));
            else
                terms.Add(new Term(name, symbol ? TermType.Operator : TermType.Operand, symbol ? 2 : 0));
        }
        return terms.ToArray();
    }

    public static string Format(Term[] terms)
    {
        // Writes terms back in the token form Parse reads: operands and binary operators are bare,
        // and others get their count, as in f(2) or -(1).
        return string.Join(" ", terms.Select(t => t.Type == TermType.Operand || (t.Type == TermType.Operator && t.ArgsCount == 2)
            ? t.Text : t.Text + "(" + t.ArgsCount + ")"));
    }
}
