/*
 * Converts an expression given as an array of Term objects into a LaTeX string for XeLaTeX.
 * Converter walks the array from its last term backwards and uses Expression.Split to get the
 * argument parts of each operator or function, then renders those parts by calling itself
 * recursively. Recognised operators and function names map to LaTeX commands or environments, and
 * functions that are not recognised fall back to an \operatorname form with a list of arguments in
 * parentheses. Operand names pass through CorrectName, which escapes TeX special characters with
 * ReplaceSymbols and turns the first decimal symbol into a subscript, while single Greek letters
 * go through GreekConverter. ToXeLaTeX stores the session profile in a static field before
 * converting, because several branches read its argument separator.
 */
using System;
using System.Text;
using SMath.Manager;

namespace DataExchange
{
    /// <summary>
    /// Static class with no instance state; its output depends only on the terms passed in and on
    /// the SessionProfile field.
    /// </summary>
    public static class TeX
    {
        /// <summary>
        /// Profile of the current conversion, written by ToXeLaTeX and read by Converter only for
        /// ArgumentsSeparator, in three-part ranges, four-part for and the generic function form.
        /// Because the field is static, it keeps the last profile passed until the next call.
        /// </summary>
        private static SessionProfile SessionProfile;

        /// <summary>
        /// Used with IndexOfAny in the operand branch to find names that have a digit somewhere
        /// after their first character.
        /// </summary>
        private static char[] digits = new char[] { '0', '1', '2', '3', '4', '5',
            '6', '7', '8', '9' };

        /// <summary>
        /// Public entry point: stores sessionProfile for Converter, then returns the LaTeX for
        /// terms. The field must be set before Converter runs, since the separator-dependent
        /// branches read it.
        /// </summary>
        public static string ToXeLaTeX(Term[] terms, SessionProfile sessionProfile)
        {
            SessionProfile = sessionProfile;
            return Converter(terms);
        }
        /// <summary>
        /// Recursive core: every argument part is rendered by a further call on its own sub-array,
        /// each with its own StringBuilder, and the returned strings are spliced into this call's
        /// output. An empty array gives an empty string because the loop body never runs.
        /// </summary>
        private static string Converter(Term[] terms)
        {
            StringBuilder sb = new StringBuilder();
            // Walks backwards, handling terms[ri] and rendering its parts by recursion, then jumps
            // back past them through ri -= number at the bottom of the loop. If terms still has
            // earlier terms after that, they are appended in turn with nothing in between.
            for (int ri = terms.Length - 1; ri >= 0; ri--)
            {
                int number = 0;

                string current = terms[ri].Text;
                // Split gets the whole array and the current index; the branches below use
                // termParts[0] as the first argument or left operand, termParts[1] as the second,
                // and so on. number is the count of extra terms to step over once this term is
                // done.
                Term[][] termParts = Expression.Split(terms, ri, out number);

                // Terms of any type other than Operator, Function, Bracket or Operand add nothing
                // to the output, because the chain has no final else.
                if (terms[ri].Type == TermType.Operator)
                {
                    if (terms[ri].ArgsCount == 2)
                    {
                        // ":" is shown as \defeq, which is not a built-in LaTeX command, so the
                        // document that receives this output has to define it.
                        if (current == ":")
                        {
                            // The right side's last term is treated as its root, so this reads
                            // which function, if any, the right side is built from.
                            string operatorAtRightSide = termParts[1][termParts[1].Length - 1].Text;

                            // These four functions render as multi-row blocks (aligned or split
                            // environments below), so the definition is laid out as a two-cell
                            // table rather than inline.
                            if (operatorAtRightSide == Functions.Line || operatorAtRightSide == Functions.If
                                || operatorAtRightSide == Functions.For || operatorAtRightSide == Functions.While)
                            {
                                sb.Append(BuildDoubleSide(termParts[0], termParts[1], " \\defeq "));
                            }
                            else
                            {
                                // A right side that is not such a block is rendered inline around
                                // the operator.
                                sb.Append(Converter(termParts[0]));
                                sb.Append(" \\defeq ");
                                sb.Append(Converter(termParts[1]));
                            }
                        }
                        else if (current == "=")
                        {
                            // Same check as for ":" but with a plain equals sign, so a computed
                            // block on the right also sits beside its left side in a table.
                            string operatorAtRightSide = termParts[1][termParts[1].Length - 1].Text;

                            if (operatorAtRightSide == Functions.Line || operatorAtRightSide == Functions.If
                                || operatorAtRightSide == Functions.For || operatorAtRightSide == Functions.While)
                            {
                                sb.Append(BuildDoubleSide(termParts[0], termParts[1], " = "));
                            }
                            else
                            {
                                sb.Append(Converter(termParts[0]));
                                sb.Append(" = ");
                                sb.Append(Converter(termParts[1]));
                            }
                        }
                        else if (current == "/")
                        {
                            // Part 0 is the numerator and part 1 the denominator, each braced:
                            // parts [a] and [b] give \frac{a}{b}.
                            sb.Append("\\frac");
                            sb.Append("{" + Converter(termParts[0]) + "}");
                            sb.Append("{" + Converter(termParts[1]) + "}");
                        }
                        else if (current == "*")
                        {
                            // Example: parts [5] and ['m] give "5 \: \mathrm{m}", because the
                            // right part's first term starts with ' and the operand branch sets
                            // such names upright.
                            sb.Append(Converter(termParts[0]));
                            // checks if unit at right side
                            sb.Append(termParts[1][0].Text.StartsWith("'") ? " \\: " : " \\cdot ");
                            sb.Append(Converter(termParts[1]));
                        }
                        else if (current == "^")
                        {
                            // The exponent is braced so that multi-character exponents stay
                            // together, for example x and 10 give x^{10}; the base is not braced.
                            sb.Append(Converter(termParts[0]));
                            sb.Append("^{" + Converter(termParts[1]) + "}");
                        }
                        else if (current == "@")
                        {
                            // The whole product is braced so it acts as one group. A right part
                            // made of exactly the single term # is left out, so x@# renders as
                            // {x}; any other right part is joined with the same spacing rule as
                            // "*".
                            sb.Append("{" + Converter(termParts[0]));
                            if (termParts[1].Length != 1 || termParts[1][0].Text != "#")
                            {
                                sb.Append(termParts[1][0].Text.StartsWith("'") ? " \\: " : " \\cdot ");
                                sb.Append(Converter(termParts[1]));
                            }
                            sb.Append("}");
                        }
                        else if (current == "†")
                        {
                            // † is written as \times between the two parts.
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" \\times ");
                            sb.Append(Converter(termParts[1]));
                        }
                        else if (current == "&")
                        {
                            // A raw & is TeX's alignment character, so &, | and ¤ are mapped to
                            // \wedge, \vee and \oplus instead of being copied.
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" \\wedge ");
                            sb.Append(Converter(termParts[1]));
                        }
                        else if (current == "|")
                        {
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" \\vee ");
                            sb.Append(Converter(termParts[1]));
                        }
                        else if (current == "¤")
                        {
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" \\oplus ");
                            sb.Append(Converter(termParts[1]));
                        }
                        else if (current == "≡")
                        {
                            // ≡ prints as a plain =, so in the output it looks the same as the =
                            // operator.
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" = ");
                            sb.Append(Converter(termParts[1]));
                        }
                        else if (current == "<")
                        {
                            // < and > are valid in math mode and are copied with spaces around
                            // them, while ≤, ≥, ≠, ∓ and ± below are replaced by their LaTeX
                            // commands.
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" < ");
                            sb.Append(Converter(termParts[1]));
                        }
                        else if (current == "≤")
                        {
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" \\leq ");
                            sb.Append(Converter(termParts[1]));
                        }
                        else if (current == ">")
                        {
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" > ");
                            sb.Append(Converter(termParts[1]));
                        }
                        else if (current == "≥")
                        {
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" \\geq ");
                            sb.Append(Converter(termParts[1]));
                        }
                        else if (current == "≠")
                        {
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" \\neq ");
                            sb.Append(Converter(termParts[1]));
                        }
                        else if (current == "∓")
                        {
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" \\mp ");
                            sb.Append(Converter(termParts[1]));
                        }
                        else if (current == "±")
                        {
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" \\pm ");
                            sb.Append(Converter(termParts[1]));
                        }
                        else
                        {
                            // Any other binary operator is written as its own text with no added
                            // spaces, so parts [a] and [b] around + give a+b.
                            sb.Append(Converter(termParts[0]));
                            sb.Append(current);
                            sb.Append(Converter(termParts[1]));
                        }
                    }
                    else if (terms[ri].ArgsCount == 1)
                    {
                        if (current == "¬")
                        {
                            // Negation is a prefix and factorial below a postfix; both need
                            // exactly one part.
                            sb.Append("\\neg " + Converter(termParts[0]));
                        }
                        else if (current == "!")
                        {
                            sb.Append(Converter(termParts[0]) + "!");
                        }
                        else
                        {
                            // Any other unary operator with text op gives " \operatorname{op} "
                            // followed by its operand.
                            sb.Append(" \\operatorname{" + current + "} " + Converter(termParts[0]));
                        }
                    }
                    else if (terms[ri].ArgsCount == 0)
                    {
                        // Operators that take no arguments print only their name.
                        sb.Append(" \\operatorname{" + current + "}");
                    }
                }
                else if (terms[ri].Type == TermType.Function)
                {
                    // Set by every branch that does not recognise the name for its argument count;
                    // checked after the chain to use the generic layout.
                    bool other = false;
                    // Mat, Sys, Line and cases are tested first for any count above two; a name
                    // that fails these tests continues to the branches chosen by count.
                    if (terms[ri].ArgsCount > 2 && current.Equals(Functions.Mat))
                    {
                        //Mat
                        int column = Convert.ToInt32(termParts[termParts.Length - 1][0]
                            .Text);
                        // The column count comes from the first term of the last part, and
                        // Convert.ToInt32 throws FormatException if that text is not a number. A
                        // count of 3 gives the column spec ccc, three centred columns.
                        string columnsArguments = new string('c', column);
                        sb.AppendLine();
                        sb.AppendLine(@"\left[ \begin{array}{" + columnsArguments + "}");
                        // Only the first termParts.Length - 2 parts are cells; the last two are
                        // not rendered. With column = 2 and six parts, cell 0 is followed by " &
                        // ", cell 1 by a row break, cell 2 by " & ", and cell 3, the last (i ==
                        // termParts.Length - 3), by nothing. When column is 0 and there is more
                        // than one cell, (i + 1) % column throws DivideByZeroException.
                        for (int i = 0; i < termParts.Length - 2; i++)
                        {
                            sb.Append(Converter(termParts[i]));
                            // for last elemnt
                            if (i != termParts.Length - 3)
                            {
                                if ((i + 1) % column == 0)
                                {
                                    // Ends a matrix row with \\ and asks for 0.5em of extra space
                                    // before the next row.
                                    sb.AppendLine(@" \\ [0.5em]");
                                }
                                else
                                {
                                    sb.Append(" & ");
                                }
                            }
                        }
                        sb.Append(@"\end{array} \right]");
                    }
                    else if (terms[ri].ArgsCount > 2 && current.Equals(Functions.Sys))
                    {
                        //Sys
                        sb.AppendLine();
                        // A left brace sized to all rows, closed by \right., the invisible
                        // delimiter that \left needs. As with Mat, the last two parts are not
                        // rendered as rows.
                        sb.AppendLine(@"\left\{ \begin{aligned}");
                        // Each row starts with &, so all rows align at their left edge; the first
                        // row is written before the loop so that line breaks go only between rows.
                        sb.Append(@"& " + Converter(termParts[0]));

                        for (int i = 1; i < termParts.Length - 2; i++)
                        {
                            sb.AppendLine(@" \\");
                            sb.Append(@"& " + Converter(termParts[i]));

                        }
                        sb.Append(@"\end{aligned} \right.");
                    }
                    else if (terms[ri].ArgsCount > 2 && current.Equals(Functions.Line))
                    {
                        //Line
                        sb.AppendLine();
                        // Same layout as Sys, but with a vertical bar on the left and a thin space
                        // \, before each row's alignment point.
                        sb.AppendLine(@"\left| \begin{aligned}");
                        sb.Append(@"\,&" + Converter(termParts[0]));

                        for (int i = 1; i < termParts.Length - 2; i++)
                        {
                            sb.AppendLine(@" \\");
                            sb.Append(@"\,&" + Converter(termParts[i]));

                        }
                        sb.Append(@"\end{aligned} \right.");
                    }
                    else if (terms[ri].ArgsCount > 2 && current.Equals("cases"))
                    {
                        //cases
                        sb.AppendLine();
                        sb.AppendLine(@"\begin{cases}");

                        // Parts come in value/condition pairs, and the very last part is the
                        // otherwise value. With five parts, i = 0 renders part 0 if part 1, i = 2
                        // renders part 2 if part 3, the loop stops at i = 4 (not below 3), and
                        // part 4 forms the otherwise row.
                        for (int i = 0; i < termParts.Length - 2; i += 2)
                        {
                            sb.AppendLine(@"\ " + Converter(termParts[i])
                                + @" & \text{if\quad}{" + Converter(termParts[i + 1])
                                + @"} \\ ");
                        }
                        sb.AppendLine(@"\ " + Converter(termParts[termParts.Length - 1])
                            + @" & \text{otherwise}");
                        sb.Append(@"\end{cases}");
                    }
                    else if (terms[ri].ArgsCount == 1)
                    {
                        //one argument
                        if (current.Equals(@"vectorize"))
                        {
                            // \overrightarrow draws an arrow over the whole rendered argument.
                            sb.Append(@"\overrightarrow{" + Converter(termParts[0]) + "}");
                        }
                        else if (current.Equals(Functions.Sqrt))
                        {
                            sb.Append(@"\sqrt{" + Converter(termParts[0]) + "}");
                        }
                        else if (current.Equals(Functions.Abs))
                        {
                            // \left| and \right| make the bars grow with the height of the
                            // argument.
                            sb.Append(@"\left| " + Converter(termParts[0])
                                + @" \right|");
                        }
                        else if (current.Equals(Functions.Det))
                        {
                            // Vmatrix, from amsmath, encloses the argument between double vertical
                            // bars.
                            sb.Append(@"\begin{Vmatrix} "
                                + Converter(termParts[0])
                                + @" \end{Vmatrix}");
                        }
                        else if (current.Equals(Functions.Exp))
                        {
                            // exp, ln and log use \operatorname, and like the trigonometric cases
                            // below they wrap the argument in \left( \right) so the parentheses
                            // scale with it.
                            sb.Append(@"\operatorname{exp} \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Ln))
                        {
                            sb.Append(@"\operatorname{ln} \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Log))
                        {
                            sb.Append(@"\operatorname{log} \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Sin))
                        {
                            // Sin through Cth map to LaTeX's built-in operator commands, with
                            // Functions.Tg and Functions.Ctg shown as \tan and \cot.
                            sb.Append(@"\sin \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Cos))
                        {
                            sb.Append(@"\cos \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Tg))
                        {
                            sb.Append(@"\tan \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Ctg))
                        {
                            sb.Append(@"\cot \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Sh))
                        {
                            sb.Append(@"\sinh \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Ch))
                        {
                            sb.Append(@"\cosh \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Th))
                        {
                            sb.Append(@"\tanh \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Cth))
                        {
                            sb.Append(@"\coth \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Arcsin))
                        {
                            sb.Append(@"\arcsin \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Arccos))
                        {
                            sb.Append(@"\arccos \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Arctg))
                        {
                            sb.Append(@"\arctan \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Arcctg))
                        {
                            // \arccot, and \arccoth further down, are not built-in LaTeX commands,
                            // so the receiving document has to define them.
                            sb.Append(@"\arccot \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Arsh))
                        {
                            // The inverse hyperbolic functions have no built-in command and are
                            // written with \operatorname instead.
                            sb.Append(@"\operatorname{arcsinh} \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Arch))
                        {
                            sb.Append(@"\operatorname{arccosh} \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Arth))
                        {
                            sb.Append(@"\operatorname{arctanh} \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Arcth))
                        {
                            sb.Append(@"\arccoth \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Sec))
                        {
                            sb.Append(@"\sec \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Cosec))
                        {
                            sb.Append(@"\csc \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Sech))
                        {
                            sb.Append(@"\operatorname{sech} \left("
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.CosecH))
                        {
                            sb.Append(@"\operatorname{cosech} \left("
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Arcsec))
                        {
                            sb.Append(@"\operatorname{arcsec} \left("
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Arccosec))
                        {
                            sb.Append(@"\operatorname{arccsc} \left("
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Sum))
                        {
                            // With one argument, sum and product print only the symbol followed by
                            // the braced argument, with no limits; the four-argument forms below
                            // add them.
                            sb.Append(@"\sum {"
                                + Converter(termParts[0])
                                + @"}");
                        }
                        else if (current.Equals(Functions.Product))
                        {
                            sb.Append(@"\prod {"
                                + Converter(termParts[0])
                                + @"}");
                        }
                        else if (current.Equals(Functions.Transpose))
                        {
                            // Appends a superscript T; \mathsmaller comes from the relsize package
                            // and sets the T smaller than a normal superscript.
                            sb.Append(Converter(termParts[0])
                                + @"^{\mathsmaller T}");
                        }
                        else if (current.Equals("Ceil"))
                        {
                            // \ceil*, \floor* and \conjugate below are not LaTeX kernel commands
                            // and must be defined by the receiving document. These three names are
                            // matched as literal strings rather than through Functions.
                            sb.Append(@"\ceil*{"
                                + Converter(termParts[0])
                                + @"}");
                        }
                        else if (current.Equals("Floor"))
                        {
                            sb.Append(@"\floor*{"
                                + Converter(termParts[0])
                                + @"}");
                        }
                        else if (current.Equals("Conjugate"))
                        {
                            sb.Append(@"\conjugate{"
                                + Converter(termParts[0])
                                + @"}");
                        }
                        else
                        {
                            other = true;
                        }

                    }
                    else if (terms[ri].ArgsCount == 2)
                    {
                        //two arguments
                        if (current.Equals(Functions.Nthroot))
                        {
                            // Part 1 is the root index and part 0 the radicand, so parts [x] and
                            // [3] give \sqrt[3]{x}.
                            sb.Append(@"\sqrt[" + Converter(termParts[1]) + @"]{"
                                + Converter(termParts[0]) + "}");
                        }
                        else if (current.Equals(Functions.Log))
                        {
                            // Part 1 becomes the subscripted base: parts [x] and [2] give
                            // \operatorname{log}_{2} \left( x \right).
                            sb.Append(@"\operatorname{log}_{"
                                + Converter(termParts[1])
                                + @"} \left( "
                                + Converter(termParts[0])
                                + @" \right)");
                        }
                        else if (current.Equals(Functions.Int))
                        {
                            // Indefinite integral: part 0 is the integrand and part 1 the
                            // variable. \! pulls the integrand closer to the integral sign, and \:
                            // adds a medium space before the upright d.
                            sb.Append(@"\int "
                                + @"\! "
                                + Converter(termParts[0])
                                + @" \: \mathrm d "
                                + Converter(termParts[1]));
                        }
                        else if (current.Equals(Functions.Diff))
                        {
                            // First derivative: parts [y] and [x] give \frac{\mathrm d}{\mathrm d
                            // x} {y}.
                            sb.Append(@"\frac{\mathrm d}{\mathrm d "
                                + Converter(termParts[1])
                                + "} {"
                                + Converter(termParts[0])
                                + "}");
                        }
                        else if (current.Equals(Functions.El))
                        {
                            // Part 0 gets part 1 as a subscript padded with thin spaces; the outer
                            // braces keep a compound part 0 as one base for the subscript.
                            sb.Append("{"
                                + Converter(termParts[0])
                                + @"}_{\,"
                                + Converter(termParts[1])
                                + @"\,}");
                        }
                        else if (current.Equals(Functions.While))
                        {
                            // while is drawn as two split rows: the condition after the keyword,
                            // then the body indented by \quad. The & at the start of each row
                            // aligns them on the left.
                            sb.Append(@"\begin{split}");
                            sb.Append(@"& \operatorname{while} \:\, "
                                + Converter(termParts[0]) + @"\\");
                            sb.Append(@"& \quad "
                                + Converter(termParts[1]) + @"\\");
                            sb.Append(@"\end{split}");
                        }
                        else if (current.Equals(Functions.Range))
                        {
                            // A two-part range prints start .. end with bold dots, each end braced
                            // so it stays a single group.
                            sb.Append("{" + Converter(termParts[0]) + "}");
                            sb.Append(@" \textbf{\,.\,.\,} ");
                            sb.Append("{" + Converter(termParts[1]) + "}");
                        }
                        else if (current.Equals("at"))
                        {
                            // Evaluation bar: \left. is an invisible opening delimiter that lets
                            // \right| size the bar to part 0, with part 1 as its subscript.
                            sb.Append(@"\left.{"
                                + Converter(termParts[0])
                                + @"}\right|_{"
                                + Converter(termParts[1]) + @"}");
                        }
                        else
                        {
                            other = true;
                        }
                    }
                    else if (terms[ri].ArgsCount == 3)
                    {
                        //three arguments
                        if (current == Functions.Diff)
                        {
                            // Higher derivative: part 2 is the order and appears twice, part 1 is
                            // the variable and part 0 the function. Parts [y], [x] and [2] give
                            // \frac{\mathrm d^{2}}{\mathrm d {x}^{2}} {y}.
                            sb.Append(@"\frac{\mathrm d^{"
                                + Converter(termParts[2]) + "}}{\\mathrm d {"
                                + Converter(termParts[1]) + "}^{"
                                + Converter(termParts[2]) + "}} {"
                                + Converter(termParts[0])
                                + "}");
                        }
                        else if (current == Functions.El)
                        {
                            // Two indices in one subscript, part 1 and part 2 separated by a thin
                            // space.
                            sb.Append("{"
                                + Converter(termParts[0])
                                + @"}_{\,"
                                + Converter(termParts[1]) + @"\,"
                                + Converter(termParts[2]) + @"\,}");
                        }
                        else if (current == Functions.For)
                        {
                            // Three-part for: part 0 is the loop variable and part 1 the
                            // collection it ranges over, joined by \in; part 2 is the body on an
                            // indented second row.
                            sb.Append(@"\begin{split}");
                            sb.Append(@"& \operatorname{for} \:\, "
                                + Converter(termParts[0]) + @" \in "
                                + Converter(termParts[1]) + @"\\");
                            sb.Append(@"& \quad "
                                + Converter(termParts[2]) + @"\\");
                            sb.Append(@"\end{split}");
                        }
                        else if (current == Functions.If)
                        {
                            // if: the condition, the then-branch, the else keyword and the
                            // else-branch on four split rows, with the two branch bodies indented
                            // by \quad.
                            sb.Append(@"\begin{split}");
                            sb.Append(@"& \operatorname{if} \:\, "
                                + Converter(termParts[0]) + @"\\");
                            sb.Append(@"& \quad "
                                + Converter(termParts[1]) + @"\\");
                            sb.Append(@"& \operatorname{else} \\");
                            sb.Append(@"& \quad "
                                + Converter(termParts[2]) + @"\\");
                            sb.Append(@"\end{split}");
                        }
                        else if (current == Functions.Range)
                        {
                            sb.Append("{" + Converter(termParts[0]) + "}");
                            // A three-part range prints part 0, the profile's argument separator,
                            // part 2, the bold dots and then part 1, so the second and third parts
                            // swap places in the output.
                            sb.Append(@" \textbf{\," + SessionProfile.ArgumentsSeparator + @"\,} ");
                            sb.Append("{" + Converter(termParts[2]) + "}");
                            sb.Append(@" \textbf{\,.\,.\,} ");
                            sb.Append("{" + Converter(termParts[1]) + "}");
                        }
                        else if (current.Equals("at"))
                        {
                            // Evaluation bar with both limits: part 1 goes below the bar and part
                            // 2 above it.
                            sb.Append(@"\left.{"
                                + Converter(termParts[0])
                                + @"}\right|_{"
                                + Converter(termParts[1]) + @"}^{"
                                + Converter(termParts[2]) + @"}");
                        }
                        else if (current.Equals("ltlt"))
                        {
                            // ltlt through gege render a double inequality with part 0 in the
                            // middle and parts 1 and 2 as its outer bounds. Each letter pair in
                            // the name picks the left or right relation: lt for <, le for \leq, gt
                            // for > and ge for \geq. Parts [x], [0] and [1] under ltlt give 0 < x
                            // < 1.
                            sb.Append(Converter(termParts[1]));
                            sb.Append(" < ");
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" < ");
                            sb.Append(Converter(termParts[2]));
                        }
                        else if (current.Equals("lelt"))
                        {
                            sb.Append(Converter(termParts[1]));
                            sb.Append(" \\leq ");
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" < ");
                            sb.Append(Converter(termParts[2]));
                        }
                        else if (current.Equals("ltle"))
                        {
                            sb.Append(Converter(termParts[1]));
                            sb.Append(" < ");
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" \\leq ");
                            sb.Append(Converter(termParts[2]));
                        }
                        else if (current.Equals("lele"))
                        {
                            sb.Append(Converter(termParts[1]));
                            sb.Append(" \\leq ");
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" \\leq ");
                            sb.Append(Converter(termParts[2]));
                        }
                        else if (current.Equals("gtgt"))
                        {
                            sb.Append(Converter(termParts[1]));
                            sb.Append(" > ");
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" > ");
                            sb.Append(Converter(termParts[2]));
                        }
                        else if (current.Equals("gegt"))
                        {
                            sb.Append(Converter(termParts[1]));
                            sb.Append(" \\geq ");
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" > ");
                            sb.Append(Converter(termParts[2]));
                        }
                        else if (current.Equals("gtge"))
                        {
                            sb.Append(Converter(termParts[1]));
                            sb.Append(" > ");
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" \\geq ");
                            sb.Append(Converter(termParts[2]));
                        }
                        else if (current.Equals("gege"))
                        {
                            sb.Append(Converter(termParts[1]));
                            sb.Append(" \\geq ");
                            sb.Append(Converter(termParts[0]));
                            sb.Append(" \\geq ");
                            sb.Append(Converter(termParts[2]));
                        }
                        else
                        {
                            other = true;
                        }
                    }
                    else if (terms[ri].ArgsCount == 4)
                    {
                        //four arguments
                        if (current == Functions.Int)
                        {
                            // Definite integral: part 2 is the lower limit and part 3 the upper
                            // limit; part 0 is the integrand and part 1 the variable, all braced.
                            sb.Append(@"\int_{"
                                + Converter(termParts[2])
                                + @"}^{"
                                + Converter(termParts[3])
                                + @"}");
                            sb.Append(@" \! {"
                                + Converter(termParts[0])
                                + @"} \: \mathrm d {"
                                + Converter(termParts[1])
                                + @"}");
                        }
                        else if (current == Functions.Sum)
                        {
                            // Sum with limits: part 1 is the index, part 2 its start value, part 3
                            // the upper limit and part 0 the summand. Parts [a], [i], [1] and [n]
                            // give \sum_{i = 1}^{n} {a}.
                            sb.Append(@"\sum_{"
                                + Converter(termParts[1])
                                + @" = "
                                + Converter(termParts[2])
                                + @"}");
                            sb.Append(@"^{"
                                + Converter(termParts[3])
                                + @"} {"
                                + Converter(termParts[0])
                                + @"}");
                        }
                        else if (current == Functions.Product)
                        {
                            // Uses the same layout as sum, but with no spaces around the equals
                            // sign in the lower limit.
                            sb.Append(@"\prod_{"
                                + Converter(termParts[1])
                                + @"="
                                + Converter(termParts[2])
                                + @"}");
                            sb.Append(@"^{"
                                + Converter(termParts[3])
                                + @"} {"
                                + Converter(termParts[0])
                                + @"}");
                        }
                        else if (current == Functions.For)
                        {
                            // Four-part for: the first three parts go on the first row, joined by
                            // the profile's argument separator, and part 3 is the indented body.
                            sb.Append(@"\begin{split}");
                            sb.Append(@"& \operatorname{for} \:\, ");
                            sb.Append(Converter(termParts[0]));
                            sb.Append(@"\," + SessionProfile.ArgumentsSeparator + @"\,");
                            sb.Append(Converter(termParts[1]));
                            sb.Append(@"\," + SessionProfile.ArgumentsSeparator + @"\,");
                            sb.Append(Converter(termParts[2]) + @"\\");
                            sb.Append(@"& \quad "
                                + Converter(termParts[3]) + @"\\");
                            sb.Append(@"\end{split}");
                        }
                        else
                        {
                            other = true;
                        }
                    }
                    else
                    {
                        // Argument counts outside 1 to 4 that none of the Mat, Sys, Line or cases
                        // branches took end up here.
                        other = true;
                    }
                    // Generic form: \operatorname{name} followed by every part in scaling
                    // parentheses, separated by the profile's argument separator. For a function f
                    // with parts [a] and [b] and a comma as separator, the output is
                    // \operatorname{f} \left( a \,,\, b \right).
                    if (other)
                    {
                        //any other function
                        if (current.StartsWith("~"))
                        {
                            // A leading ~ is dropped, and the rest of the name is set in bold
                            // inside the operator name.
                            sb.Append(@"\operatorname{\mathbf{"
                                    + CorrectName(current.Substring(1)) + @"}} \left( ");
                        }
                        else
                        {
                            sb.Append(@"\operatorname{"
                                    + CorrectName(current) + @"} \left( ");
                        }
                        // The first part is written before the loop, so the separator appears only
                        // between parts.
                        sb.Append(Converter(termParts[0]));
                        for (int i = 1; i < termParts.Length; i++)
                        {
                            sb.Append(@" \," + SessionProfile.ArgumentsSeparator + @"\, ");
                            sb.Append(Converter(termParts[i]));
                        }
                        sb.Append(" \\right)");
                    }
                }
                else if (terms[ri].Type == TermType.Bracket)
                {
                    // A bracket term's single part is its content, wrapped in parentheses that
                    // scale with it.
                    sb.Append(@"\left( " + Converter(termParts[0]) + @" \right)");
                }
                else if (terms[ri].Type == TermType.Operand)
                {
                    // Operand cases are tried in order and the first match wins; for example, a
                    // lone # reaches the \dots case before the digit or default cases.
                    if (current.Length == 1 && current.Equals("∞"))
                    {
                        sb.Append(@"\infty"); //∞
                    }
                    else if (current.Length == 1 && current.Equals("e"))
                    {
                        // A lone e is set upright, while other single Latin letters fall through
                        // to the default case and stay italic.
                        sb.Append(@"\mathrm e");
                    }
                    else if (current.Length == 1 && ((current[0] >= 913 && current[0] <= 937) ||
                        (current[0] >= 945 && current[0] <= 969)))
                    {
                        // 913 to 937 and 945 to 969 are the Unicode Greek capital and small letter
                        // code points, U+0391 to U+03A9 and U+03B1 to U+03C9, which GreekConverter
                        // maps to TeX commands.
                        sb.Append(GreekConverter(current));
                    }
                    else if (current.Length == 1 && (current == "#" || current == "~" || current == "'"))
                    {
                        // A lone #, ~ or ' is shown as an ellipsis.
                        sb.Append(@"\dots");
                    }
                    else if (current.Length > 1 && current.StartsWith("'"))
                    {
                        // Names with a leading ' are set upright without the marker, so 'kg gives
                        // \mathrm{kg}; the * and @ branches look for the same leading ' to use a
                        // medium space instead of \cdot.
                        sb.Append(@"\mathrm{" + CorrectName(current.Substring(1)) + @"}");
                    }
                    else if (current.Length > 1 && current.StartsWith("~"))
                    {
                        // Bold italic for names with a leading ~. The Replace closes the groups
                        // before a subscript and reopens them inside it: a name of v, the decimal
                        // symbol and 1 becomes v_{1} in CorrectName and then
                        // \textbf{\textit{v}}_{\textbf{\textit{1}}}.
                        sb.Append(@"\textbf{\textit{" +
                            CorrectName(current.Substring(1)).Replace(@"_{", @"}}_{\textbf{\textit{") + @"}}");
                    }
                    else if (current.Length > 1 && current.StartsWith("\"") && current.EndsWith("\""))
                    {
                        // Quoted text keeps its escaping but gets no subscript, since CorrectName
                        // skips names starting with a quote. Each ' gains a thin space after it,
                        // the outer quotes are cut off and TeX `` '' quotes are added: "it's"
                        // gives \text{\textcolor{MathStringColor}{``it'\,s''}}. MathStringColor
                        // must be defined as a colour by the receiving document.
                        string textString = CorrectName(current).Replace(@"'", @"'\,");
                        sb.Append(@"\text{\textcolor{MathStringColor}{``" +
                            textString.Substring(1, textString.Length - 2) + @"''}}");
                    }
                    else if (current.IndexOfAny(digits) > 0)
                    {
                        // digit after the first character
                        sb.Append(@"\textit{" +
                            CorrectName(current).Replace(@"_{", @"}_{\textit{") + @"}");
                    }
                    else
                    {
                        // Default: plain names and numbers, escaped and possibly subscripted by
                        // CorrectName; 12 stays 12.
                        sb.Append(CorrectName(current));
                    }
                }
                // Together with the loop's own ri--, this moves past the terms Split assigned to
                // the current term's parts, so they are not rendered a second time at this level.
                ri -= number;
            }
            return sb.ToString();
        }
        /// <summary>
        /// Maps each character of s that falls in the Greek capital or small letter range to a
        /// LaTeX command, using a table indexed by its offset from the start of the range, and
        /// braces every result so it forms one group. Other characters are copied unchanged. For
        /// example α (945) gives {\alpha} and Δ (916) gives {\Delta}.
        /// </summary>
        private static string GreekConverter(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                int x = s[i];
                if (x >= 913 && x <= 937) // uppercase
                {
                    // Capitals that look like Latin letters are written as upright Latin letters
                    // with \mathrm, because LaTeX has no commands such as \Alpha.
                    string[] letters = new string[] {
                        @"\mathrm{A}", @"\mathrm{B}", @"\Gamma", @"\Delta", @"\mathrm{E}",
                        @"\mathrm{Z}", @"\mathrm{H}", @"\Theta", @"\mathrm{I}", @"\mathrm{K}", @"\Lambda",
                        @"\mathrm{M}", @"\mathrm{N}", @"\Xi", @"\mathrm{O}", @"\Pi", @"\mathrm{P}", @"",
                        @"\Sigma", @"\mathrm{T}", @"\Upsilon", @"\Phi", @"\mathrm{X}", @"\Psi", @"\Omega" };
                    sb.Append("{" + letters[x - 913] + "}");
                }
                else if (x >= 945 && x <= 969) // lowercase
                {
                    // Index 4 maps to \varepsilon and index 17, the final sigma, to \varsigma;
                    // plain \sigma is index 18.
                    string[] letters = new string[] {
                        @"\alpha", @"\beta", @"\gamma", @"\delta", @"\varepsilon",@"\zeta",
                        @"\eta", @"\theta",@"\iota", @"\kappa", @"\lambda",@"\mu", @"\nu",
                        @"\xi",@"\omicron", @"\pi",@"\rho", @"\varsigma",@"\sigma",@"\tau",
                        @"\upsilon", @"\phi",@"\chi",@"\psi", @"\omega" };
                    sb.Append("{" + letters[x - 945] + "}");
                }
                else
                {
                    // Characters outside both ranges are appended as they are, without escaping.
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Escapes TeX special characters with ReplaceSymbols and then, for names that do not start
        /// with a quote, a digit or the decimal symbol, turns the first decimal symbol into a
        /// subscript.
        /// </summary>
        private static string CorrectName(string name)
        {
            name = ReplaceSymbols(name);
            // These exclusions keep quoted text and numbers intact, so in 1.5-style numbers the
            // decimal symbol stays a decimal mark. An empty name makes name[0] throw
            // IndexOutOfRangeException.
            if (name[0] != '\"' && !Char.IsDigit(name[0]) &&
                name[0] != GlobalProfile.DecimalSymbolStandard)
            {
                int subscriptIndex = name.IndexOf(GlobalProfile.DecimalSymbolStandard);
                if (subscriptIndex != -1)
                {
                    // Everything after the first decimal symbol becomes the subscript, and any
                    // later decimal symbols stay inside it. A name made of x, the decimal symbol
                    // and max gives x_{max}. The check runs on the escaped text, so escapes added
                    // by ReplaceSymbols stay where they are.
                    name = name.Substring(0, subscriptIndex) + @"_{" + name.Substring(subscriptIndex + 1) + @"}";
                }
            }
            return name;
        }
        /// <summary>
        /// Backslash has to be escaped first; doing it later would double the backslashes added by
        /// the other replacements. Braces are escaped before the replacements below add their own
        /// braces. A backslash prints in text and in math, and the control symbol \/ after it keeps
        /// a following space.
        /// </summary>
        public static string ReplaceSymbols(string name)
        {
            name = name.Replace(@"\", @"\ensuremath\backslash\/");
            name = name.Replace(@"{", @"\{");
            name = name.Replace(@"}", @"\}");
            // _ and ^ would start a subscript or superscript in math mode; CorrectName adds its
            // own _{ only after this escaping.
            name = name.Replace(@"_", @"\_");
            // $, %, & and # are TeX special characters (math shift, comment, alignment and
            // parameter), so each is escaped with a backslash.
            name = name.Replace(@"$", @"\$");
            name = name.Replace(@"%", @"\%");
            name = name.Replace(@"&", @"\&");
            name = name.Replace(@"#", @"\#");
            name = name.Replace(@"∞", @"{\infty}");
            // ~ would otherwise be TeX's non-breaking space and ^ a superscript, so both are
            // replaced by braced math symbols, as is ∞.
            name = name.Replace(@"~", @"{\sim}");
            name = name.Replace(@"^", @"{\wedge}");
            return name;
        }
        /// <summary>
        /// Places an equation or definition whose right side is a multi-row block in a two-column
        /// table. The left cell holds the left side and the operator, right-aligned, and the right
        /// cell holds the block, left-aligned. @{} removes the padding before the first column, and
        /// valign=t from the adjustbox package aligns both cells at their top, so the left side
        /// sits beside the block's first row.
        /// </summary>
        private static string BuildDoubleSide(Term[] leftSide, Term[] rightSide, string operatorSymbol)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"\begin{tabular}{@{}rl}");
            // Table cells are in text mode, so each side is wrapped in $ ... $ to return to math
            // mode for its content.
            sb.AppendLine(@"\adjustbox{valign=t}{$ " + Converter(leftSide) + " " + operatorSymbol + @" $} &");
            sb.AppendLine(@"\adjustbox{valign=t}{$ " + Converter(rightSide) + @" $}");
            sb.Append(@"\end{tabular}");
            return sb.ToString();
        }
    }
}
