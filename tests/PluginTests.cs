/*
 * Checks what the plug-in reports to the host at load time, and that it declines terms it does not
 * handle.
 */
using System.Linq;
using SMath.Manager;
using SMath.Math;
using Xunit;

public class PluginTests : Host
{
    [Fact]
    public void LoadRegistersDependencesFileTypesAndFunctions()
    {
        Assert.Equal(new[] { "SMath Studio", "Zip archive manager" }, Plugin.Dependences.Select(d => d.Title));
        Assert.Equal(new System.Version(0, 97), Plugin.Dependences[0].Version);
        Assert.Equal("ICSharpCode.SharpZipLib.dll", Plugin.Dependences[1].FileName);

        FileType[] types = ((IPluginHandleFileTypes)Plugin).FileTypesHandled;
        // One file type per extension, in this order.
        Assert.Equal(new[] { ".tex", ".odt" }, types.Select(t => t.Extensions.Single()));
        Assert.Equal(new[] { "XeLaTeX document", "OpenDocument text" }, types.Select(t => t.Description));

        TermInfo[] functions = Plugin.GetTermsHandled(new SessionProfile());
        // Eleven overloads, each shown with its argument count.
        Assert.Equal(new[] { "fwrite(2)", "fwrite(3)", "exportData.CSV(2)", "exportData.CSV(3)", "exportData.ODF(2)",
            "exportData.ODF(3)", "exportData.ODS(2)", "exportData.ODS(3)", "importData.ODS(2)", "importData.ODS(3)",
            "importData.ODS(4)" }, functions.Select(f => f.Text + "(" + f.ArgsCount + ")"));
        // No Translator key contains a space, so this fails when a description falls back to its
        // bare key.
        Assert.All(functions, f => Assert.Contains(" ", f.Description));
    }

    /// <summary>
    /// The argument counts fwrite(1) and importData.ODS(5) are not handled, and neither are a host
    /// function or an operator. Each must return false and leave result null.
    /// </summary>
    [Theory]
    [InlineData("\"a.txt\" fwrite(1)")]
    [InlineData("\"a.txt\" \"S\" \"A1\" \"B2\" 1 importData.ODS(5)")]
    [InlineData("\"a.txt\" 1 sin(2)")]
    [InlineData("x 1 +")]
    public void OtherTermsAreLeftToTheHost(string postfix)
    {
        Term[] terms = Sheet.Parse(postfix);
        int number;
        Term[] result = null;
        Assert.False(Plugin.ExpressionEvaluation(terms[terms.Length - 1], Expression.Split(terms, terms.Length - 1, out number), ref Store, ref result));
        Assert.Null(result);
    }
}
