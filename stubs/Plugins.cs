// Stand-in for the host program's API (plug-in interfaces, registration and file contexts); not the host itself.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using SMath.Controls;
using SMath.Math;

namespace SMath.Manager
{
    public interface IPlugin : IDisposable
    {
        AssemblyInfo[] Dependences { get; }
        void Initialize();
    }

    public interface IPluginHandleEvaluation : IPlugin
    {
        TermInfo[] GetTermsHandled(SessionProfile sessionProfile);
    }

    public interface IPluginLowLevelEvaluation : IPlugin
    {
        bool ExpressionEvaluation(Term root, Term[][] args, ref Store store, ref Term[] result);
    }

    public interface IPluginHandleFileTypes : IPlugin
    {
        FileType[] FileTypesHandled { get; }
    }

    public interface IPluginSaveFileTypes : IPluginHandleFileTypes
    {
        bool SaveFileType(Stream stream, RegionsManager manager, FileContext context);
    }

    public class AssemblyInfo
    {
        public AssemblyInfo(string title, Version version, Guid guid)
        {
            Title = title;
            Version = version;
            Guid = guid;
        }

        public AssemblyInfo(string title, string fileName)
        {
            Title = title;
            FileName = fileName;
        }

        public string Title { get; private set; }
        public Version Version { get; private set; }
        public Guid Guid { get; private set; }
        public string FileName { get; private set; }
    }

    public class TermInfo
    {
        public TermInfo(string text, TermType type, int argsCount, string description)
        {
            Text = text;
            Type = type;
            ArgsCount = argsCount;
            Description = description;
        }

        public string Text { get; private set; }
        public TermType Type { get; private set; }
        public int ArgsCount { get; private set; }
        public string Description { get; private set; }
    }

    public enum FileBehavior { ExportWhole }

    public class FileType
    {
        public FileType(string description, string[] extensions, FileBehavior behavior)
        {
            Description = description;
            Extensions = extensions;
            Behavior = behavior;
        }

        public string Description { get; private set; }
        public string[] Extensions { get; private set; }
        public FileBehavior Behavior { get; private set; }
    }

    public enum PageOrientation { Portrait, Landscape }

    /// <summary>Page size and margins in hundredths of an inch.</summary>
    public class PageModel
    {
        public PageOrientation Orientation { get; set; }
        public Size Size { get; set; } = new Size(827, 1169);
        public Margins Margins { get; set; } = new Margins(79, 79, 79, 79);
        public bool PrintAreas { get; set; }
    }

    public class WorksheetInfo
    {
        public string Author, Title, Company, Description, Keywords, Translator, LanguageAbbr;
    }

    public class FileContext
    {
        public string FileName { get; set; }
        public string Extension { get; set; }
        public string Action { get; set; }
        public SessionProfile SessionProfile { get; set; } = new SessionProfile();
        public PageModel PageModel { get; set; } = new PageModel();
        public Dictionary<string, WorksheetInfo> MetaData { get; } = new Dictionary<string, WorksheetInfo>();
    }
}
