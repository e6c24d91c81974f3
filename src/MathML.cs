/*
 * Converts an array of SMath terms into a MathML markup string. The array is read from its last
 * element backwards, and each term's arguments come from Expression.Split. ToMathML stores the
 * session profile in a static field and then calls Converter. Converter picks a rendering by term
 * type, argument count and term text, and calls itself on every argument group to build the nested
 * markup. CorrectName turns identifiers into mi or msub elements. BuildDoubleSideLine lays out an
 * assignment or equality whose right side is a Line block. The shared profile is read only to get
 * the argument separator, so it must be stored before Converter reaches a path that needs it.
 */
using System;
using System.Text;
using System.Web;
using SMath.Manager;

namespace DataExchange
{
    public static class MathML
    {
        /// <summary>
        /// Shared by every call in the process and holds whatever the last ToMathML call stored.
        /// Converter reads it but never sets it, so a direct call to Converter depends on an
        /// earlier ToMathML call having stored a profile.
        /// </summary>
        static SessionProfile SessionProfile; 

        /// <summary>
        /// The entry point that records the profile before converting. Every recursive Converter
        /// call then reads the same profile from the static field.
        /// </summary>
        public static string ToMathML(Term[] terms, SessionProfile sessionProfile)
        {
            // Must come before the conversion, because the default-function path and the
            // three-argument Range path read ArgumentsSeparator from this field.
            SessionProfile = sessionProfile;
            return Converter(terms);
        }

        /// <summary>
        /// MathML converter
        /// </summary>
        /// <param name="terms">expression to convert</param>
        /// <returns>MathML expression</returns>
        public static string Converter(Term[] terms)
        {
            // Each recursive call builds its own string, which the caller then appends in place.
            // The nesting of the output therefore follows the nesting of the calls.
            StringBuilder sb = new StringBuilder();

            // Set by Expression.Split on each pass. It is read only to decide how far the loop
            // steps back.
            int level = 0;
            // Walks from the last term toward the first. After handling term i, the index drops by
            // level + 1, so the positions counted in level are reached only through the recursive
            // calls on termParts. Any terms still before them are converted next, and their markup
            // is appended after the earlier output. For example, with three terms and level 2 at
            // index 2, i becomes 2 - 2 - 1 = -1 and the loop ends. An empty array never enters the
            // loop and yields an empty string.
            for (int i = terms.Length - 1; i >= 0; i -= level, i--)
            {
                string term = terms[i].Text;
                // Argument groups for the term at i. Every branch below treats termParts[k] as the
                // k-th argument, so the first operand is at index 0.
                Term[][] termParts = Expression.Split(terms, i, out level);
                // Dispatches on Operator, Function, Bracket and Operand. A term of any other type
                // adds no markup.
                if (terms[i].Type == TermType.Operator)
                {
                    // The inner chain ends in its own else. Because of that, the else if for one
                    // argument that follows binds to this argument-count test. Removing that final
                    // else would attach the later branches to the wrong if.
                    if (terms[i].ArgsCount == 2)
                        if (term.Equals(":")) // assign
                        {
                            // Looks at the right operand's last term, which is where Split is
                            // asked to start in BuildDoubleSideLine. If that term is a Line block,
                            // the operator is aligned with the block's rows instead of sitting
                            // inline.
                            if (termParts[1][termParts[1].Length - 1].Text.Equals(Functions.Line))
                            {
                                sb.Append(BuildDoubleSideLine(termParts[0], termParts[1], "≝"));
                            }
                            else
                            {
                                // Without a Line block, the two sides are written inline around
                                // the definition sign.
                                sb.Append(Converter(termParts[0]));
                                sb.Append("<mrow><mo stretchy=\"false\">≝</mo></mrow>");
                                sb.Append(Converter(termParts[1]));
                            }
                        }
                        else if (term.Equals("=")) // equal operator
                        {
                            // Same Line-block check as for assignment, this time with a plain
                            // equals sign.
                            if (termParts[1][termParts[1].Length - 1].Text.Equals(Functions.Line))
                            {
                                sb.Append(BuildDoubleSideLine(termParts[0], termParts[1], "="));
                            }
                            else
                            {
                                sb.Append(Converter(termParts[0]));
                                sb.Append("<mrow><mo stretchy=\"false\">=</mo></mrow>");
                                sb.Append(Converter(termParts[1]));
                            }
                        }
                        else if (term.Equals("/")) // divide cases with two arguments
                        {
                            // mfrac takes exactly two children, numerator then denominator.
                            // Wrapping each argument in mrow keeps a multi-element operand as a
                            // single child.
                            sb.Append("<mfrac>");
                            sb.AppendFormat("<mrow>{0}</mrow>", Converter(termParts[0]));
                            sb.AppendFormat("<mrow>{0}</mrow>", Converter(termParts[1]));
                            sb.Append("</mfrac>");
                        }
                        else if (term.Equals("*"))
                        {
                            sb.Append("<mrow>");
                            sb.Append(Converter(termParts[0]));
                            // No multiplication dot is written when the right operand starts with
                            // a text term. Text terms begin with an apostrophe, as the Operand
                            // branch shows. So a number times a unit label such as 'm is drawn
                            // without a dot.
                            sb.Append(termParts[1][0].Text.StartsWith("'") ? "" : "<mo stretchy=\"false\">⋅</mo>");
                            sb.Append(Converter(termParts[1]));
                            sb.Append("</mrow>");
                        }
                        else if (term.Equals("^"))
                        {
                            sb.Append("<mrow>");
                            // msup also needs exactly two children, base then exponent, hence the
                            // mrow around each argument.
                            sb.Append("<msup>");
                            sb.AppendFormat("<mrow>{0}</mrow>", Converter(termParts[0]));
                            sb.AppendFormat("<mrow>{0}</mrow>", Converter(termParts[1]));
                            sb.Append("</msup>");
                            sb.Append("</mrow>");
                        }
                        else if (term.Equals("@"))
                        {
                            sb.Append("<mrow>");
                            sb.Append(Converter(termParts[0]));
                            // If the right operand is exactly the single term "#", only the left
                            // operand is written. Otherwise the right operand is treated like the
                            // right side of a product, with the same text-term rule for the dot.
                            if (termParts[1].Length != 1 || termParts[1][0].Text != "#")
                            {
                                sb.Append(termParts[1][0].Text.StartsWith("'") ? "" : "<mo stretchy=\"false\">⋅</mo>");
                                sb.Append(Converter(termParts[1]));
                            }
                            sb.Append("</mrow>");
                        }
                        else if (term.Equals("†"))
                        {
                            // This operator is drawn as a multiplication cross between its
                            // operands.
                            sb.Append("<mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("<mo stretchy=\"false\">×</mo>");
                            sb.Append(Converter(termParts[1]));
                            sb.Append("</mrow>");
                        }
                        else if (term.Equals("&"))
                        {
                            // Rendered as the logical-and sign ∧.
                            sb.Append("<mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("<mo stretchy=\"false\">∧</mo>");
                            sb.Append(Converter(termParts[1]));
                            sb.Append("</mrow>");
                        }
                        else if (term.Equals("|"))
                        {
                            // Rendered as the logical-or sign ∨.
                            sb.Append("<mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("<mo stretchy=\"false\">∨</mo>");
                            sb.Append(Converter(termParts[1]));
                            sb.Append("</mrow>");
                        }
                        else if (term.Equals("¤"))
                        {
                            // Rendered as the exclusive-or sign ⊕.
                            sb.Append("<mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("<mo stretchy=\"false\">⊕</mo>");
                            sb.Append(Converter(termParts[1]));
                            sb.Append("</mrow>");
                        }
                        else if (term.Equals("≡"))
                        {
                            // Shares the equality layout and draws a plain equals sign rather than
                            // ≡, with the same Line-block alignment rule.
                            if (termParts[1][termParts[1].Length - 1].Text.Equals(Functions.Line))
                            {
                                sb.Append(BuildDoubleSideLine(termParts[0], termParts[1], "="));
                            }
                            else
                            {
                                sb.Append(Converter(termParts[0]));
                                sb.Append("<mrow><mo stretchy=\"false\">=</mo></mrow>");
                                sb.Append(Converter(termParts[1]));
                            }
                        }
                        else if (term.Equals("<"))
                        {
                            sb.Append(Converter(termParts[0]));
                            // The less-than sign must be written as the &lt; entity. A raw < would
                            // be read as the start of a tag and break the markup.
                            sb.Append("<mo stretchy=\"false\">&lt;</mo>");
                            sb.Append(Converter(termParts[1]));
                        }
                        else if (term.Equals("≤"))
                        {
                            sb.Append(Converter(termParts[0]));
                            sb.Append("<mo stretchy=\"false\">≤</mo>");
                            sb.Append(Converter(termParts[1]));
                        }
                        else if (term.Equals(">"))
                        {
                            sb.Append(Converter(termParts[0]));
                            // Escaped as &gt; for the same reason as the less-than case.
                            sb.Append("<mo stretchy=\"false\">&gt;</mo>");
                            sb.Append(Converter(termParts[1]));
                        }
                        else if (term.Equals("≥"))
                        {
                            sb.Append(Converter(termParts[0]));
                            sb.Append("<mo stretchy=\"false\">≥</mo>");
                            sb.Append(Converter(termParts[1]));
                        }
                        else if (term.Equals("≠"))
                        {
                            sb.Append(Converter(termParts[0]));
                            sb.Append("<mo stretchy=\"false\">≠</mo>");
                            sb.Append(Converter(termParts[1]));
                        }
                        else if (term.Equals("∓"))
                        {
                            sb.Append(Converter(termParts[0]));
                            sb.Append("<mo stretchy=\"false\">∓</mo>");
                            sb.Append(Converter(termParts[1]));
                        }
                        else if (term.Equals("±"))
                        {
                            sb.Append(Converter(termParts[0]));
                            sb.Append("<mo stretchy=\"false\">±</mo>");
                            sb.Append(Converter(termParts[1]));
                        }
                        else // normal operator
                        {
                            sb.Append(Converter(termParts[0]));
                            // Any two-argument operator without its own case falls here. Its own
                            // text goes into a plain mo element between the operands, without the
                            // stretchy attribute used by the named cases.
                            sb.AppendFormat("<mo>{0}</mo>", term);
                            sb.Append(Converter(termParts[1]));
                        }
                    else if (terms[i].ArgsCount == 1)
                        if (term.Equals("¬")) // cases such as ¬variable
                        {
                            // Negation is drawn before its operand.
                            sb.Append("<mo stretchy=\"false\">¬</mo>");
                            sb.Append(Converter(termParts[0]));
                        }
                        else if (term.Equals("!")) // cases such as variable!
                        {
                            // The factorial mark is the only one-argument operator drawn after its
                            // operand.
                            sb.Append(Converter(termParts[0]));
                            sb.Append("<mo stretchy=\"false\">!</mo>");
                        }
                        else
                        {                            
                            // Every other one-argument operator is drawn before its operand, using
                            // its own text.
                            sb.AppendFormat("<mo stretchy=\"false\">{0}</mo>", term);
                            sb.Append(Converter(termParts[0]));
                        }
                    else if (terms[i].ArgsCount == 0)
                        sb.AppendFormat("<mo stretchy=\"false\">{0}</mo>", term);
                }
                else if (terms[i].Type == TermType.Function)
                {
                    // Set by any branch that does not recognise the name and argument count. The
                    // generic name(args) rendering is then used after the chain.
                    bool buildDefaultFunction = false;
                    // Needs more than two arguments. The same name with fewer arguments falls to
                    // the branches below and, with no match there, to the default rendering.
                    if (terms[i].ArgsCount > 2 && term.Equals(Functions.Mat)) // matrix definition
                    {
                        // Opens the bracketed table and its first cell. Each separator written in
                        // the loop closes the current cell before starting the next one.
                        sb.Append("<mfenced open=\"[\" close=\"]\"><mrow><mtable><mtr><mtd>");

                        // The column count is read from the first term of the last argument.
                        // Convert.ToInt32 throws FormatException if that text is not an integer. A
                        // value of zero makes the % test throw DivideByZeroException once there is
                        // a second cell. The second-to-last argument is never read by this branch.
                        int column = Convert.ToInt32(termParts[termParts.Length - 1][0].Text); // number of columns

                        // loop and elements
                        for (int r = 0; r < termParts.Length - 2; r++)
                        {
                            sb.Append(Converter(termParts[r]));
                            if (r != termParts.Length - 3) 
                            {
                                // Closes a row after every "column" elements. For example, with column =
                                // 2 and four cells a, b, c, d, the rows are [a b] and [c d]. No
                                // separator follows the last cell (index Length - 3), so the table
                                // closes cleanly after the loop.
                                if ((r + 1) % column == 0) 
                                {
                                    sb.Append("</mtd></mtr><mtr><mtd>");
                                } 
                                else 
                                {
                                    sb.Append("</mtd><mtd>");
                                }
                            }
                        }

                        // Closes the last open cell, the row, the table and the bracket fence.
                        sb.Append("</mtd></mtr></mtable></mrow></mfenced>");
                    }
                    else if( terms[i].ArgsCount > 2 && term.Equals(Functions.Sys)) // system of equations
                    {
                        // Only a left brace is drawn. The empty separators attribute stops mfenced
                        // from inserting its default commas between children.
                        sb.Append("<mfenced open=\"{\" close=\"\" separators=\"\">");
                        // A narrow space follows the brace, and the equations are left-aligned in
                        // a one-column table.
                        sb.Append("<mrow><mi>\u2006</mi><mtable columnalign=\"left\"><mtr><mtd>");
                        // The first equation is written before the loop, so row breaks appear only
                        // between equations.
                        sb.Append(Converter(termParts[0]));

                        // Arguments 1 through Length - 3 become further rows, and the last two
                        // arguments are not rendered. For example, five arguments give rows for
                        // parts 0, 1 and 2.
                        for (int r = 1; r < termParts.Length - 2; r++)
                        {
                            // Closes the current cell, adds an empty second cell, and opens the
                            // next row and cell.
                            sb.Append(@"</mtd><mtd></mtd></mtr><mtr><mtd>");
                            sb.Append(Converter(termParts[r]));
                        }
                        sb.Append("</mtd><mtd></mtd></mtr></mtable></mrow>");
                        sb.Append("</mfenced>");
                    }
                    else if (terms[i].ArgsCount > 2 && term.Equals(Functions.Line))
                    {
                        // Same row layout as the system of equations, with a vertical bar on the
                        // left. BuildDoubleSideLine relies on this row count: Length - 2 rows for
                        // Length arguments.
                        sb.Append("<mfenced open=\"|\" close=\"\" separators=\"\">");
                        sb.Append("<mrow><mi>\u2006</mi><mtable columnalign=\"left\"><mtr><mtd>");
                        sb.Append(Converter(termParts[0]));

                        for (int r = 1; r < termParts.Length - 2; r++)
                        {
                            sb.Append(@"</mtd><mtd></mtd></mtr><mtr><mtd>");
                            sb.Append(Converter(termParts[r]));
                        }
                        sb.Append("</mtd><mtd></mtd></mtr></mtable></mrow>");
                        sb.Append("</mfenced>");
                    }
                    else if (terms[i].ArgsCount > 2 && term.Equals("cases")) // special system of equations
                    {
                        // Piecewise definition: a left brace only, with no commas added by
                        // mfenced.
                        sb.Append(@"<mfenced open=""{"" close="""" separators="""">");
                        sb.Append("<mrow><mi>\u2006</mi><mtable columnalign=\"left\">");

                        // Arguments are read as (value, condition) pairs while r < Length - 2. For
                        // example, with three arguments, parts 0 and 1 form one "if" row and part
                        // 2 becomes the "otherwise" row.
                        for (int r = 0; r < termParts.Length - 2; r += 2)
                        {
                            sb.Append("<mtr><mtd>");
                            sb.Append(Converter(termParts[r]));
                            sb.Append("</mtd><mtd>");
                            // The word "if" is followed by a wide space before the condition.
                            sb.Append("<mi>if</mi><mi>\u2003</mi>");
                            sb.Append(Converter(termParts[r + 1]));
                            sb.Append("</mtd></mtr>");
                        }

                        sb.Append("<mtr><mtd>");
                        // The last argument always fills the "otherwise" row.
                        sb.Append(Converter(termParts[termParts.Length - 1]));
                        sb.Append("</mtd><mtd><mi>otherwise</mi></mtd></mtr>");
                        sb.Append("</mtable></mrow>");
                        sb.Append("</mfenced>");
                    }
                    else if (terms[i].ArgsCount == 1) 
                    {
                        if (term.Equals("vectorize")) // vectorize
                        {
                            // An accented arrow is placed over the argument.
                            sb.Append("<mover accent=\"true\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow>");
                            sb.Append("<mo>&#x02192;</mo></mover>");
                        }
                        else if (term.Equals(Functions.Sqrt)) // sqrt
                        {
                            // msqrt wraps its whole content, so the argument markup needs no extra
                            // mrow.
                            sb.Append("<msqrt>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</msqrt>");
                        }
                        else if (term.Equals(Functions.Abs) || term.Equals(Functions.Det)) // abs
                        {
                            // Absolute value and determinant share the same bar glyphs on both
                            // sides.
                            sb.Append("<mfenced open=\"∣\" close=\"∣\">");
                            sb.Append("<mrow>" + Converter(termParts[0]) + "</mrow>");
                            sb.Append("</mfenced>");
                        }
                        else if (term.Equals(Functions.Exp)) // exp
                        {
                            // Named one-argument functions use the same pattern: an mi holding the
                            // name, then the argument in parentheses.
                            sb.Append("<mi>exp</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Ln)) // ln
                        {
                            sb.Append("<mi>ln</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Log)) // log
                        {
                            sb.Append("<mi>log</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Sum)) // sum
                        {
                            sb.Append("<mrow><mo stretchy=\"false\">∑</mo>");
                            sb.Append("<mrow>" + Converter(termParts[0]) + "</mrow>");
                            sb.Append("</mrow>");
                        }
                        else if (term.Equals(Functions.Product)) // product
                        {
                            sb.Append("<mrow><mo stretchy=\"false\">∏</mo>");
                            sb.Append("<mrow>" + Converter(termParts[0]) + "</mrow>");
                            sb.Append("</mrow>");
                        }
                        else if (term.Equals(Functions.Transpose)) // transpose
                        {
                            sb.Append("<mrow><msup>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("<mrow><mi>T</mi></mrow>");
                            sb.Append("</msup></mrow>");
                        }
                        else if (term.Equals(Functions.Sin)) // sin
                        {
                            sb.Append("<mi>sin</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Cos)) // cos
                        {
                            sb.Append("<mi>cos</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Tg)) // tg
                        {
                            // The printed names here, such as tan, cot and the hyperbolic forms
                            // below, are fixed strings. They do not depend on the text of the
                            // matching Functions constant.
                            sb.Append("<mi>tan</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Ctg)) // ctg
                        {
                            sb.Append("<mi>cot</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Sh)) // sh
                        {
                            sb.Append("<mi>sinh</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Ch)) // ch
                        {
                            sb.Append("<mi>cosh</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Th)) // th
                        {
                            sb.Append("<mi>tanh</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Cth)) // cth
                        {
                            sb.Append("<mi>coth</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Arcsin)) // arcsin
                        {
                            sb.Append("<mi>arcsin</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Arccos)) // arccos
                        {
                            sb.Append("<mi>arccos</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Arctg)) // arctan
                        {
                            sb.Append("<mi>arctan</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Arcctg)) // arccot
                        {
                            sb.Append("<mi>arccot</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Arsh)) // arsinh
                        {
                            sb.Append("<mi>arcsinh</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Arch)) // arcosh
                        {
                            sb.Append("<mi>arcosh</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Arth)) // arctanh
                        {
                            sb.Append("<mi>arctanh</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Arcth)) // arccoth
                        {
                            sb.Append("<mi>arccoth</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Sec)) // sec
                        {
                            sb.Append("<mi>sec</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Cosec)) // cosec
                        {
                            sb.Append("<mi>csc</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Sech)) // sech
                        {
                            sb.Append("<mi>sech</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.CosecH)) // csch
                        {
                            sb.Append("<mi>csch</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Arcsec)) // arcsec
                        {
                            sb.Append("<mi>arcsec</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Arccosec)) // arccosec
                        {
                            sb.Append("<mi>arccsc</mi>");
                            sb.Append("<mrow><mfenced open=\"(\" close=\")\"><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals("Ceil")) // ceil
                        {
                            // Ceiling brackets are written as numeric character references around
                            // the argument.
                            sb.Append(@"<mfenced open=""&#x02308;"" close=""&#x02309;"">");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mfenced>");
                        }
                        else if (term.Equals("Floor")) // floor
                        {
                            // Floor brackets, written the same way as the ceiling brackets.
                            sb.Append(@"<mfenced open=""&#x0230A;"" close=""&#x0230B;"">");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mfenced>");
                        }
                        else if (term.Equals("Conjugate")) // conjugate
                        {
                            // Complex conjugate is drawn as a bar over the argument.
                            sb.Append(@"<mover><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow>");
                            sb.Append("<mo>&#x000AF;</mo></mover>");
                        }
                        else
                            buildDefaultFunction = true;
                    }
                    else if (terms[i].ArgsCount == 2)
                    {
                        if (term.Equals(Functions.Nthroot)) // nthroot
                        {
                            // mroot takes the base first and the index second. So the first
                            // argument goes under the radical and the second becomes the small
                            // index.
                            sb.Append(@"<mroot><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow><mrow>");
                            sb.Append(Converter(termParts[1]));
                            sb.Append("</mrow></mroot>");
                        }
                        else if (term.Equals(Functions.Log)) // log
                        {
                            // The two-argument logarithm puts its second argument as the subscript
                            // base and its first in parentheses. So log(8, 2) renders as log₂(8).
                            sb.Append(@"<msub><mi>log</mi><mrow>" + Converter(termParts[1]) + "</mrow></msub>");
                            sb.Append(@"<mrow><mfenced open=""("" close="")""><mrow>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append(@"</mrow></mfenced></mrow>");
                        }
                        else if (term.Equals(Functions.Int)) // integrate
                        {
                            // Indefinite integral: the sign and integrand, then a no-break space,
                            // then d and the variable taken from the second argument.
                            sb.Append("<mrow>");
                            sb.Append(@"<mrow><mo stretchy=""false"">∫</mo>");
                            sb.Append("<mrow>" + Converter(termParts[0]) + "</mrow>");
                            sb.Append("</mrow><mi>&#x000A0;</mi><mi>d</mi>");
                            sb.Append("<mrow>" + Converter(termParts[1]) + "</mrow>");
                            sb.Append("</mrow>");
                        }
                        else if (term.Equals(Functions.Diff)) // derivate
                        {
                            // First derivative: a fraction with d over d plus the variable (second
                            // argument), followed by the expression (first argument).
                            sb.Append(@"<mrow>");
                            sb.Append(@"<mfrac><mi>d</mi>");
                            sb.Append("<mrow><mi>d</mi>" + Converter(termParts[1]) + "</mrow>");
                            sb.Append("</mfrac>");
                            sb.Append("<mrow>" + Converter(termParts[0]) + "</mrow>");
                            sb.Append("</mrow>");
                        }
                        else if (term.Equals(Functions.El)) // el
                        {
                            // Element access: the second argument is written as a subscript of the
                            // first.
                            sb.Append(@"<mrow><msub>");
                            sb.Append("<mrow>" + Converter(termParts[0]) + "</mrow>");
                            sb.Append("<mrow>" + Converter(termParts[1]) + "</mrow>");
                            sb.Append("</msub></mrow>");
                        }
                        else if (term.Equals(Functions.While)) // while
                        {
                            // Three-column table with empty outer cells. The first row holds the
                            // keyword and the condition; the second row holds the body, indented.
                            sb.Append("<mtable>");
                            sb.Append("<mtr><mtd>");
                            sb.Append("</mtd>");

                            sb.Append("<mtd><mrow>");
                            // The keyword is set in normal (upright) style and followed by a small
                            // space.
                            sb.Append("<mstyle mathvariant=\"normal\"><mrow><mi>while</mi><mi>\u2004</mi></mrow></mstyle>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("</mrow></mtd>");

                            sb.Append("<mtd></mtd></mtr>");
                            // The body row starts with a wide space, which indents it under the
                            // condition.
                            sb.Append("<mtr><mtd></mtd><mtd><mrow><mi>\u2003</mi>" + Converter(termParts[1]) + "</mrow></mtd><mtd></mtd></mtr>");
                            sb.Append("</mtable>");
                        }
                        else if (term.Equals(Functions.Range))
                        {
                            // Two-argument range: start, bold double dot, end, with spaces around
                            // the dots.
                            sb.Append("<mrow>" + Converter(termParts[0]) + @"<mi>&#x000A0;</mi></mrow>");
                            sb.Append("<mstyle mathvariant=\"bold\"><mrow><mrow><mi>\u200A</mi><mn>.</mn><mn>.</mn></mrow></mrow></mstyle>");
                            sb.Append("<mrow><mi>&#x000A0;</mi>" + Converter(termParts[1]) + "</mrow>");
                        }
                        else if (term.Equals("at"))
                        {
                            // The first argument is drawn with a bar on its right, and the second
                            // argument is its subscript.
                            sb.Append(@"<msub>");
                            sb.Append(@"<menclose notation=""right"">" + Converter(termParts[0]) + "</menclose>");
                            sb.Append("<mrow><mi>&#x000A0;</mi>" + Converter(termParts[1]) + "</mrow>");
                            sb.Append("</msub>");
                        }
                        else
                            buildDefaultFunction = true;
                    }
                    else if (terms[i].ArgsCount == 3)
                    {
                        if (term.Equals(Functions.Diff)) // nth derivative
                        {
                            sb.Append("<mrow>");
                            // Derivative of order n: the third argument appears twice, as the
                            // exponent of d in the numerator and as the exponent of the variable
                            // in the denominator. For example, arguments f, x, 2 give d²/dx² f.
                            sb.Append(@"<mfrac><msup><mi>d</mi>");
                            sb.Append("<mrow>" + Converter(termParts[2]) + "</mrow>");
                            sb.Append("</msup>");
                            sb.Append("<mrow><mi>d</mi><msup>" + Converter(termParts[1]));
                            sb.Append("<mrow>" + Converter(termParts[2]) + "</mrow>");
                            sb.Append("</msup></mrow></mfrac>");
                            sb.Append("<mrow>" + Converter(termParts[0]) + "</mrow>");
                            sb.Append("</mrow>");
                        }
                        else if (term.Equals(Functions.El)) // el
                        {
                            sb.Append(@"<mrow><msub>");
                            sb.Append("<mrow>" + Converter(termParts[0]) + "</mrow>");
                            // Both indices are written one after the other in a single subscript,
                            // with no separator between them.
                            sb.Append("<mrow>" + Converter(termParts[1]) + Converter(termParts[2]) + "</mrow>");
                            sb.Append("</msub></mrow>");
                        }
                        else if (term.Equals(Functions.For)) // loop
                        {
                            // Three-argument loop: a header row "for variable ∈ range", then the
                            // body indented on the next row.
                            sb.Append("<mtable>");
                            sb.Append("<mtr><mtd>");
                            sb.Append("</mtd>");

                            sb.Append("<mtd><mrow>");
                            sb.Append("<mstyle mathvariant=\"normal\"><mrow><mi>for</mi><mi>\u2004</mi></mrow></mstyle>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append(@"<mrow><mo stretchy=""false"">∈</mo></mrow>");
                            sb.Append(Converter(termParts[1]));
                            sb.Append("</mrow></mtd>");

                            sb.Append("<mtd></mtd></mtr>");
                            sb.Append("<mtr><mtd></mtd><mtd><mrow><mi>\u2003</mi>" + Converter(termParts[2]) + "</mrow></mtd><mtd></mtd></mtr>");
                            sb.Append("</mtable>");
                        }
                        else if (term.Equals(Functions.If)) // condition
                        {
                            // Conditional as four rows: "if" with the condition, the then-branch
                            // indented, "else", then the else-branch indented. The first and third
                            // cells of each row stay empty.
                            sb.Append("<mtable>");

                            sb.Append("<mtr>");
                            sb.Append("<mtd></mtd>");
                            sb.Append("<mtd><mrow><mstyle mathvariant=\"normal\"><mrow><mi>if</mi><mi>\u2004</mi></mrow></mstyle>" + Converter(termParts[0]) + "</mrow></mtd>");
                            sb.Append("<mtd></mtd>");
                            sb.Append("</mtr>");

                            sb.Append("<mtr>");
                            sb.Append("<mtd></mtd>");
                            sb.Append("<mtd><mrow><mi>\u2003</mi>" + Converter(termParts[1]) + "</mrow></mtd>");
                            sb.Append("<mtd></mtd>");
                            sb.Append("</mtr>");

                            sb.Append("<mtr>");
                            sb.Append("<mtd></mtd>");
                            sb.Append(@"<mtd><mrow><mstyle mathvariant=""normal""><mrow><mi>else</mi></mrow></mstyle></mrow></mtd>");
                            sb.Append("<mtd></mtd>");
                            sb.Append("</mtr>");

                            sb.Append("<mtr>");
                            sb.Append("<mtd></mtd>");
                            sb.Append("<mtd><mrow><mi>\u2003</mi>" + Converter(termParts[2]) + "</mrow></mtd>");
                            sb.Append("<mtd></mtd>");
                            sb.Append("</mtr>");

                            sb.Append("</mtable>");
                        }
                        else if (term.Equals(Functions.Range))
                        {
                            // Three-argument range renders parts in the order 0, 2, 1. The
                            // profile's argument separator goes between the first two, and the
                            // double dot goes before the last. For example, parts 1, 10, 2 display
                            // as 1, separator, 2, .., 10.
                            sb.Append("<mrow>" + Converter(termParts[0]) + @"<mi>&#x000A0;</mi></mrow>");
                            sb.Append(@"<mstyle mathvariant=""bold""><mrow><mi>" + SessionProfile.ArgumentsSeparator + "</mi></mrow></mstyle>");
                            sb.Append("<mrow><mi>&#x000A0;</mi>" + Converter(termParts[2]) + @"<mi>&#x000A0;</mi></mrow>");
                            sb.Append(@"<mstyle mathvariant=""bold""><mrow><mrow><mn>.</mn><mn>.</mn></mrow></mrow></mstyle>");
                            sb.Append("<mrow><mi>&#x000A0;</mi>" + Converter(termParts[1]) + "</mrow>");
                        }
                        else if (term.Equals("at"))
                        {
                            // Like the two-argument form, but the third argument is added as a
                            // superscript.
                            sb.Append(@"<msubsup>");
                            sb.Append(@"<menclose notation=""right"">" + Converter(termParts[0]) + "</menclose>");
                            sb.Append("<mrow><mi>&#x000A0;</mi>" + Converter(termParts[1]) + "</mrow>");
                            sb.Append("<mrow><mi>&#x000A0;</mi>" + Converter(termParts[2]) + "</mrow>");
                            sb.Append("</msubsup>");
                        }
                        else if (term.Equals("ltlt"))
                        {
                            // Chained comparison: the first argument sits in the middle. So ltlt
                            // with arguments x, a, b reads a < x < b. In the other names below,
                            // the first two letters set the left relation and the last two letters
                            // set the right one.
                            sb.Append(Converter(termParts[1]) + @"<mo stretchy=""false"">&lt;</mo>" + Converter(termParts[0]) + @"<mo stretchy=""false"">&lt;</mo>" + Converter(termParts[2]));
                        }
                        else if (term.Equals("lelt"))
                        {
                            sb.Append(Converter(termParts[1]) + @"<mo stretchy=""false"">≤</mo>" + Converter(termParts[0]) + @"<mo stretchy=""false"">&lt;</mo>" + Converter(termParts[2]));
                        }
                        else if (term.Equals("ltle"))
                        {
                            sb.Append(Converter(termParts[1]) + @"<mo stretchy=""false"">&lt;</mo>" + Converter(termParts[0]) + @"<mo stretchy=""false"">≤</mo>" + Converter(termParts[2]));
                        }
                        else if (term.Equals("lele"))
                        {
                            sb.Append(Converter(termParts[1]) + @"<mo stretchy=""false"">≤</mo>" + Converter(termParts[0]) + @"<mo stretchy=""false"">≤</mo>" + Converter(termParts[2]));
                        }
                        else if (term.Equals("gtgt"))
                        {
                            sb.Append(Converter(termParts[1]) + @"<mo stretchy=""false"">&gt;</mo>" + Converter(termParts[0]) + @"<mo stretchy=""false"">&gt;</mo>" + Converter(termParts[2]));
                        }
                        else if (term.Equals("gegt"))
                        {
                            sb.Append(Converter(termParts[1]) + @"<mo stretchy=""false"">≥</mo>" + Converter(termParts[0]) + @"<mo stretchy=""false"">&gt;</mo>" + Converter(termParts[2]));
                        }
                        else if (term.Equals("gtge"))
                        {
                            sb.Append(Converter(termParts[1]) + @"<mo stretchy=""false"">&gt;</mo>" + Converter(termParts[0]) + @"<mo stretchy=""false"">≥</mo>" + Converter(termParts[2]));
                        }
                        else if (term.Equals("gege"))
                        {
                            sb.Append(Converter(termParts[1]) + @"<mo stretchy=""false"">≥</mo>" + Converter(termParts[0]) + @"<mo stretchy=""false"">≥</mo>" + Converter(termParts[2]));
                        }
                        else
                            buildDefaultFunction = true;
                    }
                    else if (terms[i].ArgsCount == 4)
                    {
                        if (term.Equals(Functions.Int)) // integrate
                        {
                            // Definite integral: the third argument goes under the sign and the
                            // fourth above it. The integrand follows, then d and the variable from
                            // the second argument.
                            sb.Append(@"<mrow><munderover><mo stretchy=""false"">∫</mo>");
                            sb.Append("<mrow>" + Converter(termParts[2]) + "</mrow>");
                            sb.Append("<mrow>" + Converter(termParts[3]) + "</mrow>");
                            sb.Append("</munderover>");
                            sb.Append("<mrow>" + Converter(termParts[0]) + "</mrow>");
                            sb.Append("</mrow><mi>&#x000A0;</mi><mi>d</mi>");
                            sb.Append("<mrow>" + Converter(termParts[1]) + "</mrow>");
                        }
                        else if (term.Equals(Functions.Sum)) // sum
                        {
                            // The lower limit is written as "second argument = third argument",
                            // the upper limit is the fourth argument, and the summand is the
                            // first.
                            sb.Append(@"<mrow><munderover><mo stretchy=""false"">∑</mo>");
                            sb.Append(@"<mrow><mrow>" + Converter(termParts[1]));
                            sb.Append(@"<mo stretchy=""false"">=</mo>");
                            sb.Append(Converter(termParts[2]) + "</mrow></mrow>");
                            sb.Append("<mrow>" + Converter(termParts[3]) + "</mrow></munderover>");
                            sb.Append("<mrow>" + Converter(termParts[0]) + "</mrow>");
                            sb.Append("</mrow>");
                        }
                        else if (term.Equals(Functions.Product)) // product
                        {
                            // Same limits layout as the sum, with the product sign.
                            sb.Append(@"<mrow><munderover><mo stretchy=""false"">∏</mo>");
                            sb.Append(@"<mrow><mrow>" + Converter(termParts[1]));
                            sb.Append(@"<mo stretchy=""false"">=</mo>");
                            sb.Append(Converter(termParts[2]) + "</mrow></mrow>");
                            sb.Append("<mrow>" + Converter(termParts[3]) + "</mrow></munderover>");
                            sb.Append("<mrow>" + Converter(termParts[0]) + "</mrow>");
                            sb.Append("</mrow>");
                        }
                        else if (term.Equals(Functions.For)) // loop
                        {
                            // Four-argument loop: the first three arguments go in the header,
                            // separated by commas with spaces, and the fourth is the indented
                            // body.
                            sb.Append("<mtable>");
                            sb.Append("<mtr>");
                            sb.Append("<mtd></mtd>");

                            sb.Append("<mtd><mrow>");
                            sb.Append("<mstyle mathvariant=\"normal\"><mrow><mi>for</mi><mi>\u2004</mi></mrow></mstyle>");
                            sb.Append(Converter(termParts[0]));
                            sb.Append("<mi>&#x000A0;</mi><mi>,</mi><mi>&#x000A0;</mi>");
                            sb.Append(Converter(termParts[1]));
                            sb.Append("<mi>&#x000A0;</mi><mi>,</mi><mi>&#x000A0;</mi>");
                            sb.Append(Converter(termParts[2]));
                            sb.Append("</mrow></mtd>");

                            sb.Append("<mtd></mtd></mtr>");
                            sb.Append("<mtr><mtd></mtd><mtd><mrow><mi>\u2003</mi>" + Converter(termParts[3]) + "</mrow></mtd><mtd></mtd></mtr>");
                            sb.Append("</mtable>");
                        }
                        else
                            buildDefaultFunction = true;
                    }
                    else
                        buildDefaultFunction = true;

                    // Reached for unrecognised names and for unmatched argument counts. Matrix,
                    // system, Line and cases with more than two arguments never get here.
                    if (buildDefaultFunction)
                    {
                        sb.Append("<mrow>");

                        // we put the indexing after the variable
                        if (term.StartsWith("~")) // force vector/matrix representation
                        {
                            // A leading "~" is dropped and every mi produced for the name is made
                            // bold, including the subscript part when the name was split.
                            sb.Append(CorrectName(term.Substring(1)).Replace("<mi>", "<mi mathvariant=\"bold\">"));
                        }
                        else
                        {
                            sb.Append(CorrectName(term));
                        }
                        // Arguments are placed in parentheses. The first argument goes in without
                        // a separator, and each later one is preceded by the shared profile's
                        // separator.
                        sb.Append("<mfenced open=\"(\" close=\")\"><mrow>");
                        sb.Append(Converter(termParts[0]));

                        for (int j = 1; j < termParts.Length; j++)
                        {
                            sb.Append("<mi>" + SessionProfile.ArgumentsSeparator + "</mi>");
                            sb.Append(Converter(termParts[j]));
                        }

                        sb.Append("</mrow></mfenced></mrow>");
                    }
                }
                else if (terms[i].Type == TermType.Bracket)
                {
                    // A bracket term draws parentheses around its single argument group.
                    sb.Append("<mfenced open=\"(\" close=\")\"><mrow>");
                    sb.Append(Converter(termParts[0]));
                    sb.Append("</mrow></mfenced>");
                }
                else if (terms[i].Type == TermType.Operand)
                {
                    // Infinity and pi are written as mo elements. The three single-character
                    // markers #, ~ and ' become an ellipsis.
                    if (term.Length == 1 && term.Equals("∞"))
                        sb.Append("<mo stretchy=\"false\">∞</mo>");
                    else if (term.Length == 1 && term.Equals("π"))
                        sb.Append("<mo stretchy=\"false\">π</mo>");
                    else if (term.Length == 1 && (term.Equals("#") || term.Equals("~") || term.Equals("'")))
                        sb.Append("<mo stretchy=\"false\">…</mo>");
                    else
                        if (term.Length > 1 && term.StartsWith("'")) // simple text
                        {
                            // An apostrophe-prefixed operand is text. The apostrophe is removed,
                            // the rest is set upright after a small space, and it is still passed
                            // through CorrectName.
                            sb.Append(@"<mstyle mathvariant=""normal"">");
                            sb.AppendFormat("<mrow><mspace width=\"0.1em\"/>{0}</mrow>", CorrectName(term.Substring(1)));
                            sb.Append("</mstyle>");
                        }
                        else if (term.Length > 1 && term.StartsWith("~")) // force vector/matrix representation
                        {
                            // Same bolding as for "~" function names: every mi that CorrectName
                            // produces is made bold.
                            sb.Append(CorrectName(term.Substring(1)).Replace("<mi>", "<mi mathvariant=\"bold\">"));
                        }
                        else if (term.Length > 1 && term.StartsWith("\"") && term.EndsWith("\"")) // text
                        {
                            // A quoted string is shown in a red monospace mtext, with literal
                            // quote characters written as entities around it.
                            sb.Append(@"<mtext mathcolor=""#B80000"" mathvariant=""monospace"">&#x22;");
                            // Only the text between the outer quotes is kept. Inner quote
                            // characters become two apostrophes, then HtmlEncode escapes <, > and
                            // &, so "a<b" becomes a&lt;b.
                            sb.Append(HttpUtility.HtmlEncode(term.Substring(1, term.Length - 2).Replace("\"", "''")));
                            sb.Append(@"&#x22;</mtext>");
                        }
                        else if (char.IsDigit(term[0]))
                            sb.AppendFormat("<mn>{0}</mn>", term);
                        else // normal variables (x, y, pi, etc)
                            sb.Append(CorrectName(term));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds the identifier markup. Names that start with a quote, a digit or the decimal
        /// symbol come back unchanged. Any other name becomes an mi, or an msub when it contains
        /// the decimal symbol. An empty string throws IndexOutOfRangeException at name[0].
        /// </summary>
        private static string CorrectName(string name)
        {
            if (name[0] != '\"' && !char.IsDigit(name[0]) && name[0] != GlobalProfile.DecimalSymbolStandard)
            {
                // for indexing without _
                int i = name.IndexOf(GlobalProfile.DecimalSymbolStandard);
                // The name is split only at the first decimal symbol. For a name made of x, the
                // symbol and 1, the result is an msub with base x and subscript 1. Any later
                // symbols stay in the subscript text.
                if (i != -1)
                    name = string.Format("<msub><mi>{0}</mi><mrow><mi>{1}</mi></mrow></msub>", name.Substring(0, i), name.Substring(i + 1));
                else
                    name = string.Format("<mi>{0}</mi>", name);
            }

            return name;
        }

        /// <summary>
        /// Lays out an operator whose right side is a Line block. The left side and operator go in
        /// a right-aligned table padded with empty rows, and the right side is appended after that
        /// table.
        /// </summary>
        private static string BuildDoubleSideLine(Term[] leftSide, Term[] rightSide, string operatorSymbol)
        {
            StringBuilder sb = new StringBuilder();

            // Right alignment keeps the operator at the right edge, next to the block that
            // follows.
            sb.Append("<mtable columnalign=\"right\">");
            sb.Append("<mtr><mtd><mrow>");
            sb.Append(Converter(leftSide));
            sb.AppendFormat("<mrow><mo stretchy=\"false\">{0}</mo></mrow>", operatorSymbol);
            sb.Append("</mrow></mtd></mtr>");

            int level = 0;
            // Splits at the last term, the Line function itself, to count its arguments. The level
            // value is not used here.
            Term[][] rightSideArguments = Expression.Split(rightSide, rightSide.Length - 1, out level);
            // Adds Length - 3 empty rows, so the table has Length - 2 rows, the same number the
            // Line branch draws. For example, five arguments give one operator row plus two
            // padding rows, matching three Line rows.
            for (int i = 1; i < rightSideArguments.Length - 2; i++)
                sb.Append(@"<mtr><mtd></mtd></mtr>");

            sb.Append("</mtable>");
            // The whole right side goes back through Converter, which reaches the Line branch and
            // draws the bar-fenced block.
            sb.Append(Converter(rightSide));

            return sb.ToString();
        }
    }
}
