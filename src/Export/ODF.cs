/*
 * Registers exportData.ODF for two and three arguments; evaluation turns the second argument into
 * MathML, wraps it with Content and packs it through OpenDocument.Write as a formula document
 * whose only listed part is content.xml. The full path comes back as a string result. Content is
 * shared with the .odt save, which embeds one such content.xml per math region.
 */
using System.IO;
using System.Text;
using SMath.Manager;
using SMath.Math;

namespace DataExchange.Export
{
    /// <summary>
    /// exportData.ODF(file, expression[, evaluate]): an OpenDocument formula file holding the
    /// expression in MathML, as typed, or evaluated by the host when evaluate is not 0.
    /// </summary>
    public static class ODF
    {
        public static TermInfo GetTermInfos_2(SessionProfile sessionProfile)
        {
            return new TermInfo("exportData.ODF", TermType.Function, 2, Translator.GetString("exportData.ODF", sessionProfile));
        }

        public static TermInfo GetTermInfos_3(SessionProfile sessionProfile)
        {
            return new TermInfo("exportData.ODF", TermType.Function, 3, Translator.GetString("exportData.ODF", sessionProfile));
        }

        public static bool IsSupport(Term root)
        {
            return root.Text == "exportData.ODF" && (root.ArgsCount == 2 || root.ArgsCount == 3);
        }

        public static bool LowLevelEvaluation(Term root, Term[][] args, ref Store store, ref Term[] result)
        {
            string file = Arguments.File(args[0], ref store);
            // By default the expression's terms are written exactly as passed, without evaluation.
            Term[] expression = args[1];
            // The flag is compared as text, so only an argument whose text is exactly "0" keeps
            // the typed form; any other text, "0.0" included, evaluates.
            if (root.ArgsCount == 3 && Arguments.Text(args[2], ref store) != "0")
                expression = Computation.Preprocessing(expression, ref store);

            using (FileStream stream = File.Create(file))
                OpenDocument.Write(stream, OpenDocument.Formula,
                    new[] { ("content.xml", "text/xml", Content(MathML.ToMathML(expression, new SessionProfile()))) });
            result = Arguments.StringResult(file);
            return true;
        }

        /// <summary>The content.xml of a formula document; the .odt save embeds the same.</summary>
        internal static byte[] Content(string mathML)
        {
            // The argument must already be MathML markup; it is placed unescaped inside one mrow
            // of a block-level math element.
            return Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                + "<math xmlns=\"http://www.w3.org/1998/Math/MathML\" display=\"block\"><mrow>" + mathML + "</mrow></math>");
        }
    }
}
