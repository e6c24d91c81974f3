/*
 * These xUnit tests save sheets of regions as TeX or ODT files and check what was written. Each
 * test builds regions with the Host helpers, calls Save with an extension, an action string, a
 * flag and the regions, and then reads back the file text or named zip entries through Entry.
 * Options come from the action string, from values in Settings.Default, or from a dialog filled in
 * through WithDialog. Settings.Default is shared state that some tests write and later read back.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DataExchange;
using SMath.Controls;
using Xunit;

public class SaveTests : Host
{
    /// <summary>
    /// Each row pairs an action string with the language, definition symbol and equation
    /// environment it should produce; the plain "unattended" row expects english, \coloneq and an
    /// unnumbered equation*.
    /// </summary>
    [Theory]
    [InlineData("language=ESP defsymbol=defover mathenum=true", @"\setmainlanguage{spanish}", @"\defeq}{\eqdef}", @"\begin{equation}")]
    [InlineData("language=Русский defsymbol=simple", @"\setmainlanguage{russian}", @"\defeq}{=}", @"\begin{equation*}")]
    [InlineData("unattended", @"\setmainlanguage{english}", @"\defeq}{\coloneq}", @"\begin{equation*}")]
    public void TexTakesItsOptionsFromTheAction(string action, string language, string symbol, string environment)
    {
        string tex = File.ReadAllText(Save(".tex", action, false, Math("x 1 :")));
        Assert.Contains(language, tex);
        Assert.Contains(symbol, tex);
        // The environment must be followed directly by a line break and the definition, so the
        // formula "x 1 :" is expected to come out as x \defeq 1.
        Assert.Contains(environment + System.Environment.NewLine + "x \\defeq 1", tex);
    }

    [Fact]
    public void TexWritesTextMathAndPictureRegions()
    {
        RegionBase text = new RegionBase("text", "50% of $x_1 & {y}\rnext") {
            Font = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold), TextColor = Color.Red, Border = true };
        string tex = File.ReadAllText(Save(".tex", "mathenum=true", true, text, Math("x arth(1)"), Math("i 1 k 2 for(4)"), new RegionBase("area", null), new RegionBase("picture", null),
            Math("y x n diff(3)"), Math("a\\b 1 2 line(2) :")));

        Assert.Contains(@"\framebox{\textcolor[HTML]{FF0000}{\textbf{50\% of \$x\_1 \& \{y\}\newline", tex);
        Assert.Contains(@"\operatorname{arctanh} \left( x \right)", tex);
        Assert.Contains(@"& \operatorname{for} \:\, i\,,\,1\,,\,k\\& \quad 2\\", tex);
        Assert.Contains(@"\frac{\mathrm d^{n}}{\mathrm d {x}^{n}} {y}", tex);
        Assert.Contains(@"\adjustbox{valign=t}{$ a\ensuremath\backslash\/b  \defeq  $} &", tex);
        // Images take their region index as a name: the area is region 3 and the picture is region
        // 4, so with the flag set to true both become PNG files.
        Assert.Contains(@"\includegraphics[max width=\textwidth]{sheet/3.png}", tex);
        Assert.Contains(@"\includegraphics[max width=\textwidth]{sheet/4.png}", tex);
        Assert.True(File.Exists(Path.Combine(Folder, "sheet", "3.png")) && File.Exists(Path.Combine(Folder, "sheet", "4.png")));
        // With the flag set to false, an area on its own yields no image.
        Assert.DoesNotContain("includegraphics", File.ReadAllText(Save(".tex", "mathenum=true", false, new RegionBase("area", null))));
    }

    [Fact]
    public void TexDialogStartsFromAndStoresTheDefaults()
    {
        string path = null;
        int[] shown = null;
        // The callback gets a lookup from control name to control; shown keeps the indices the
        // dialog opens with, before any change.
        WithDialog("XeLaTeX_Dialog", control => {
            shown = new[] { ((ComboBox)control("cbTextLanguage")).SelectedIndex, ((ComboBox)control("cbDefinitionSymbol")).SelectedIndex,
                ((ComboBox)control("cbFormulaEnumeration")).SelectedIndex };
            ((ComboBox)control("cbTextLanguage")).SelectedIndex = 3;
            ((ComboBox)control("cbDefinitionSymbol")).SelectedIndex = 2;
            ((ComboBox)control("cbFormulaEnumeration")).SelectedIndex = 0;
            ((CheckBox)control("cbEnableSaving")).Checked = true;
        }, () => path = Save(".tex", null, false, Math("x 1 :")));

        Assert.Equal(new[] { 1, 0, 1 }, shown);
        string tex = File.ReadAllText(path);
        Assert.Contains(@"\setmainlanguage{italian}", tex);
        Assert.Contains(@"\defeq}{=}", tex);
        Assert.Contains(@"\begin{equation}", tex);
        // With cbEnableSaving checked, the chosen indices 3, 2 and 0 are stored, and the file
        // shows them as italian, = and a numbered equation.
        Assert.Equal(new[] { 3, 2, 0 }, new[] { Settings.Default.TeX_TextLanguage, Settings.Default.TeX_DefinitionSymbol, Settings.Default.TeX_FormulaEnumeration });
    }

    RegionBase[] OdtSheet()
    {
        // The text holds a line break and XML special characters, the formula is 3 4 + 7 =, and
        // the picture and the area sit at indices 2 and 3.
        return new[] { new RegionBase("text", "first\nsecond <&>"), Math("3 4 + 7 ="), new RegionBase("picture", null), new RegionBase("area", null) };
    }

    [Fact]
    public void OdtHoldsTextFormulasAndPictures()
    {
        List<string> names;
        string file = Save(".odt", "unattended", false, OdtSheet());
        string content = Entry(file, "content.xml", out names);
        // With the flag set to false, the area at index 3 gets no image; the formula goes into its
        // own Object 1 entry.
        Assert.Equal(new[] { "mimetype", "META-INF/manifest.xml", "content.xml", "Object 1/content.xml", "Pictures/2.png" }, names);
        Assert.Contains("<text:p>first<text:line-break/>second &lt;&amp;&gt;</text:p>", content);
        Assert.Contains("xlink:href=\"./Object 1\"", content);
        Assert.Contains("xlink:href=\"Pictures/2.png\"", content);
        Assert.Contains("manifest:full-path=\"Object 1/\" manifest:media-type=\"application/vnd.oasis.opendocument.formula\"", Entry(file, "META-INF/manifest.xml", out names));
        string formula = Entry(file, "Object 1/content.xml", out names);
        Assert.Contains("<mn>3</mn><mo>+</mo><mn>4</mn><mo stretchy=\"false\">=</mo></mrow></math>", formula);
        Assert.Contains("Pictures/3.png", Entry(Save(".odt", "unattended", true, OdtSheet()), "content.xml", out names));
    }

    [Fact]
    public void OdtStoredOptionsTurnTextAndFormulasIntoImagesAndKeepResults()
    {
        List<string> names;
        // Evaluating equations puts the result 7 into the formula's MathML.
        Settings.Default.ODT_EvaluateEquations = true;
        Assert.Contains("<mn>7</mn>", Entry(Save(".odt", "unattended", false, OdtSheet()), "Object 1/content.xml", out names));

        Settings.Default.ODT_ImageForText = true;
        Settings.Default.ODT_ImageForMath = true;
        string content = Entry(Save(".odt", "unattended", false, OdtSheet()), "content.xml", out names);
        // With both image options on, the text (0) and the formula (1) become pictures, and no
        // Object 1 entry is written.
        Assert.Equal(new[] { "mimetype", "META-INF/manifest.xml", "content.xml", "Pictures/0.png", "Pictures/1.png", "Pictures/2.png" }, names);
        Assert.DoesNotContain("first", content);
    }

    [Fact]
    public void OdtDialogChoicesApplyAndAreStored()
    {
        string path = null;
        WithDialog("ODT_Dialog", control => {
            ((CheckBox)control("cbEvaluateEquations")).Checked = true;
            ((CheckBox)control("cbImageForText")).Checked = true;
            ((CheckBox)control("cbEnableSaving")).Checked = true;
        }, () => path = Save(".odt", null, false, OdtSheet()));

        List<string> names;
        Assert.Contains("<mn>7</mn>", Entry(path, "Object 1/content.xml", out names));
        Assert.True(Settings.Default.ODT_EvaluateEquations);
    }
}
