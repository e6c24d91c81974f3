using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using SMath.Controls;
using SMath.Manager;
using SMath.Math;
using Xunit;

// Settings.Default and the dialogs are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Calls the plug-in as the host does, from a fresh folder and stored defaults.</summary>
public abstract class Host
{
    protected readonly DataExchange.DataExchange Plugin = new DataExchange.DataExchange();
    protected Store Store = new Store();
    protected readonly string Folder = Path.Combine(Path.GetTempPath(), "dataexchange-" + Guid.NewGuid().ToString("N"));

    protected Host()
    {
        Plugin.Initialize();
        Directory.CreateDirectory(Folder);
        Directory.SetCurrentDirectory(Folder);
        DataExchange.Settings.Default.ODT_EvaluateEquations = false;
        DataExchange.Settings.Default.ODT_ImageForMath = false;
        DataExchange.Settings.Default.ODT_ImageForText = false;
        DataExchange.Settings.Default.TeX_TextLanguage = 1;
        DataExchange.Settings.Default.TeX_DefinitionSymbol = 0;
        DataExchange.Settings.Default.TeX_FormulaEnumeration = 1;
    }

    protected void Define(string name, string postfix)
    {
        Store.Define(name, Sheet.Parse(postfix));
    }

    /// <summary>Evaluates a function given in the example's token syntax; the result in that syntax.</summary>
    protected string Call(string postfix)
    {
        Term[] terms = Sheet.Parse(postfix);
        int number;
        Term[] result = null;
        Assert.True(Plugin.ExpressionEvaluation(terms[terms.Length - 1], Expression.Split(terms, terms.Length - 1, out number), ref Store, ref result));
        return Sheet.Format(result);
    }

    protected static RegionBase Math(string postfix)
    {
        return new RegionEvaluable(Sheet.Parse(postfix));
    }

    /// <summary>Saves the regions to sheet.tex or sheet.odt in the folder; returns its path.</summary>
    protected string Save(string extension, string action, bool printAreas, params RegionBase[] regions)
    {
        FileContext context = new FileContext { FileName = Path.Combine(Folder, "sheet" + extension), Extension = extension, Action = action };
        context.PageModel.PrintAreas = printAreas;
        using (FileStream stream = File.Create(context.FileName))
            Assert.True(Plugin.SaveFileType(stream, new RegionsManager(regions), context));
        return context.FileName;
    }

    /// <summary>The names of a zip file's entries in order, and the text of one of them.</summary>
    protected static string Entry(string file, string name, out List<string> names)
    {
        using (ZipFile zip = new ZipFile(file))
        {
            names = zip.Cast<ZipEntry>().Select(e => e.Name).ToList();
            ZipEntry entry = zip.GetEntry(name);
            if (entry == null)
                return null;
            using (StreamReader reader = new StreamReader(zip.GetInputStream(entry)))
                return reader.ReadToEnd();
        }
    }

    /// <summary>
    /// Runs save, which opens a dialog, and from another thread waits for the dialog, lets
    /// choose set its controls and presses its OK button.
    /// </summary>
    protected static void WithDialog(string name, Action<Func<string, Control>> choose, Action save)
    {
        Exception failure = null;
        Thread user = new Thread(() => {
            try
            {
                Form form = null;
                for (int i = 0; i < 600 && form == null; i++)
                {
                    Thread.Sleep(100);
                    form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == name && f.Visible);
                }
                form.Invoke((Action)(() => {
                    choose(control => form.Controls.Find(control, true)[0]);
                    ((Button)form.Controls.Find("btnOk", true)[0]).PerformClick();
                }));
            }
            catch (Exception e)
            {
                failure = e;
            }
        });
        user.Start();
        save();
        user.Join();
        Assert.Null(failure);
    }
}
