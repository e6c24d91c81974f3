// Stand-in for the host program's API (profiles and global parameters); not the host itself.
using System.Drawing;

namespace SMath.Manager
{
    public class Language
    {
        public string Abbr { get; set; } = "ENG";
    }

    public class SessionProfile
    {
        public char ArgumentsSeparator { get; set; } = ',';
        public Language CurrentLanguage { get; set; } = new Language();
    }

    public static class GlobalProfile
    {
        public static char DecimalSymbolStandard { get { return '.'; } }

        public static string ColorToWebColor(Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }
    }

    public static class GlobalParams
    {
        public static string CurLang3Letter { get; set; } = "ENG";
    }
}
