/*
 * Calls each exported function through the plug-in's evaluation entry point, using the Host base
 * class, and checks the files it writes. Each test runs in a fresh temporary folder that is also
 * the current directory, so relative names such as "a.txt" land there. Matrices are written in
 * postfix form: the elements in row order, then the row and column counts, then mat with the total
 * argument count. A negative number n appears as n -(1).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using SMath.Manager;
using Xunit;

public class FunctionTests : Host
{
    [Fact]
    public void FwriteReplacesAndAppendsText()
    {
        // A 2 by 2 matrix with rows 1, 2.5 and "three", -4.
        Define("M", "1 2.5 \"three\" 4 -(1) 2 2 mat(6)");
        // fwrite returns the full path as a quoted string.
        Assert.Equal("\"" + Path.Combine(Folder, "a.txt") + "\"", Call("\"a.txt\" M fwrite(2)"));
        // Columns are tab-separated and strings lose their quotes; rows are joined by
        // Environment.NewLine, with none after the last.
        Assert.Equal("1\t2.5" + Environment.NewLine + "three\t-4", File.ReadAllText("a.txt"));

        Call("\"a.txt\" \"new\" \"w\" fwrite(3)");
        // Mode "w" replaced the matrix text with "new", then "a" appends the number 7 with no
        // separator, giving "new7".
        Call("\"a.txt\" 7 \"a\" fwrite(3)");
        Assert.Equal("new7", File.ReadAllText("a.txt"));
    }

    [Fact]
    public void CsvQuotesCellsHoldingTheSeparatorAQuoteOrALineBreak()
    {
        // q and n go straight into the store as single operand terms, one holding inner quotes and
        // the other a line break.
        Store.Define("q", new[] { new Term("\"say \"hi\"\"", TermType.Operand, 0) });
        Store.Define("n", new[] { new Term("\"two\nlines\"", TermType.Operand, 0) });
        Define("M", "\"a;b\" q n 1.5 -(1) 2 2 mat(6)");

        Call("\"semi.csv\" M \";\" exportData.CSV(3)");
        // With ";" as separator, "a;b" is quoted for holding it, q for holding quotes (which are
        // doubled) and n for its line break. -1.5 stays bare, and every row, the last included,
        // ends in CR LF.
        Assert.Equal("\"a;b\";\"say \"\"hi\"\"\"\r\n\"two\nlines\";-1.5\r\n", File.ReadAllText("semi.csv"));
        Call("\"comma.csv\" M exportData.CSV(2)");
        // With the default comma, "a;b" needs no quotes, while q still does.
        Assert.StartsWith("a;b,\"say", File.ReadAllText("comma.csv"));
    }

    [Fact]
    public void OdsWrittenByExportReadsBackWholeFromACellOrAsABlock()
    {
        // A 2 by 3 matrix with rows 1, "two", 3 and -4, 5, "six & <7>"; the last string checks
        // that XML special characters survive the round trip.
        Define("M", "1 \"two\" 3 4 -(1) 5 \"six & <7>\" 2 3 mat(8)");
        Call("\"m.ods\" M \"Data\" exportData.ODS(3)");
        List<string> names;
        Assert.Contains("table:name=\"Data\"", Entry("m.ods", "content.xml", out names));
        Assert.Equal(new[] { "mimetype", "META-INF/manifest.xml", "content.xml" }, names);

        Assert.Equal("1 \"two\" 3 4 -(1) 5 \"six & <7>\" 2 3 mat(8)", Call("\"m.ods\" \"Data\" importData.ODS(2)"));
        // From B2 the used area is the lower right 1 by 2 block.
        Assert.Equal("5 \"six & <7>\" 1 2 mat(4)", Call("\"m.ods\" \"Data\" \"B2\" importData.ODS(3)"));
        // B1 to C3 takes columns B and C over three rows; row 3 lies beyond the data and comes
        // back as zeros.
        Assert.Equal("\"two\" 3 5 \"six & <7>\" 0 0 3 2 mat(8)", Call("\"m.ods\" \"Data\" \"B1\" \"C3\" importData.ODS(4)"));

        Call("\"s.ods\" M exportData.ODS(2)");
        // Without a sheet name the export uses "Sheet1"; from C1 on only column C remains, giving
        // a 2 by 1 matrix.
        Assert.Equal("3 \"six & <7>\" 2 1 mat(4)", Call("\"s.ods\" \"Sheet1\" \"C1\" importData.ODS(3)"));
    }

    [Fact]
    public void OdsImportExpandsRepeatedCellsAndDropsTrailingEmptyOnes()
    {
        string content = "<office:document-content xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\""
            + " xmlns:table=\"urn:oasis:names:tc:opendocument:xmlns:table:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\">"
            + "<office:body><office:spreadsheet><table:table table:name=\"Other\"><table:table-row><table:table-cell office:value=\"9\"/></table:table-row></table:table>"
            + "<table:table table:name=\"S\">"
            + "<table:table-row><table:table-cell office:value-type=\"float\" office:value=\"1\" table:number-columns-repeated=\"2\"><text:p>1</text:p></table:table-cell>"
            + "<table:table-cell/><table:table-cell office:value-type=\"string\"><text:p>x</text:p></table:table-cell>"
            + "<table:table-cell table:number-columns-repeated=\"1020\"/></table:table-row>"
            + "<table:table-row table:number-rows-repeated=\"2\"><table:table-cell table:number-columns-repeated=\"1024\"/></table:table-row>"
            + "<table:table-row table:number-rows-repeated=\"2\"><table:covered-table-cell/><table:table-cell office:value-type=\"float\" office:value=\"-2.5\"><text:p>-2.5</text:p></table:table-cell></table:table-row>"
            + "<table:table-row table:number-rows-repeated=\"1048570\"><table:table-cell table:number-columns-repeated=\"1024\"/></table:table-row>"
            + "</table:table></office:spreadsheet></office:body></office:document-content>";
        // The archive holds only content.xml, with no mimetype or manifest entry, and the import
        // still reads it.
        using (ZipOutputStream zip = new ZipOutputStream(File.Create("saved.ods")))
        {
            zip.PutNextEntry(new ZipEntry("content.xml"));
            byte[] data = Encoding.UTF8.GetBytes(content);
            zip.Write(data, 0, data.Length);
        }

        // Sheet S gives 5 rows by 4 columns. Row 1 is 1 twice, an empty cell read as 0, then "x".
        // Rows 2 and 3 are the repeated empty row. Rows 4 and 5 repeat a covered cell (0) followed
        // by -2.5. The 1020 trailing empty cells and 1048570 trailing empty rows add nothing, and
        // sheet Other is skipped.
        Assert.Equal("1 1 0 \"x\" 0 0 0 0 0 0 0 0 0 2.5 -(1) 0 0 0 2.5 -(1) 0 0 5 4 mat(22)", Call("\"saved.ods\" \"S\" importData.ODS(2)"));
    }

    [Fact]
    public void OdfHoldsTheExpressionAsTypedOrEvaluated()
    {
        Define("x", "3");
        // The square root of x squared, saved as typed because no third argument is given.
        Call("\"typed.odf\" x 2 ^ sqrt(1) exportData.ODF(2)");
        Call("\"evaluated.odf\" x 2 ^ sqrt(1) 1 exportData.ODF(3)");
        List<string> names;
        string typed = Entry("typed.odf", "content.xml", out names);
        Assert.Contains("<msqrt><mrow><msup><mrow><mi>x</mi></mrow><mrow><mn>2</mn></mrow></msup></mrow></msqrt>", typed);
        // Evaluated, x is replaced by its stored value 3.
        Assert.Contains("<mn>3</mn>", Entry("evaluated.odf", "content.xml", out names));
        Call("\"log.odf\" x 2 log(2) exportData.ODF(2)");
        // A log with a base argument shows the base as a subscript.
        Assert.Contains("<msub><mi>log</mi><mrow><mn>2</mn></mrow></msub>", Entry("log.odf", "content.xml", out names));
        Assert.Equal("application/vnd.oasis.opendocument.formula", Entry("typed.odf", "mimetype", out names));
        // The first entry must be stored uncompressed, as ODF packaging requires of its mimetype
        // entry.
        using (ZipFile zip = new ZipFile("typed.odf"))
            Assert.Equal(CompressionMethod.Stored, zip[0].CompressionMethod);
    }

    [Theory]
    [InlineData("1 \"text\" fwrite(2)", "file argument must be a string")]
    [InlineData("\"a.txt\" \"text\" \"x\" fwrite(3)", "mode must be")]
    [InlineData("\"a.csv\" 5 exportData.CSV(2)", "must be a matrix")]
    [InlineData("\"a.ods\" \"text\" exportData.ODS(2)", "must be a matrix")]
    [InlineData("\"a.ods\" \"Missing\" importData.ODS(2)", "no sheet named \"Missing\"")]
    public void WrongArgumentsEndInAnExceptionSayingSo(string postfix, string message)
    {
        // An ODS file with the default sheet exists first, so the "Missing" case fails on the
        // sheet name and not on a missing file.
        Call("\"a.ods\" 1 1 1 mat(3) exportData.ODS(2)");
        Assert.Contains(message, Assert.ThrowsAny<Exception>(() => Call(postfix)).Message);
    }
}
