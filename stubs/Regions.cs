// Stand-in for the host program's API (worksheet regions); not the host itself. The host's
// renderer is not rebuilt: DrawToBitmap gives a blank bitmap of the region's size.
using System.Collections.Generic;
using System.Drawing;
using SMath.Manager;

namespace SMath.Controls
{
    public class WrappedImage
    {
        readonly object image;

        public WrappedImage(object image)
        {
            this.image = image;
        }

        public T Unwrap<T>() where T : class
        {
            return image as T;
        }
    }

    public class RegionBase
    {
        readonly string text;

        /// <param name="tagName">"text", "math", "area" or another tag such as "picture".</param>
        public RegionBase(string tagName, string text)
        {
            TagName = tagName;
            this.text = text;
        }

        internal string TagName { get; private set; }
        public Font Font { get; set; } = new Font(FontFamily.GenericSansSerif, 10f);
        public Color TextColor { get; set; } = Color.Black;
        public Color BackColor { get; set; } = Color.White;
        public bool Border { get; set; }
        public Size Size { get; set; } = new Size(120, 24);

        public WrappedImage DrawToBitmap()
        {
            return new WrappedImage(new Bitmap(Size.Width, Size.Height));
        }

        public override string ToString()
        {
            return text ?? "";
        }
    }

    public class RegionEvaluable : RegionBase
    {
        public RegionEvaluable(Term[] terms) : base("math", null)
        {
            Terms = terms;
        }

        public Term[] Terms { get; private set; }
    }

    public static class Worksheet
    {
        public static string GetAssemblyTagName(RegionBase region)
        {
            return region.TagName;
        }
    }

    public class RegionsManager
    {
        readonly List<RegionBase> regions;

        public RegionsManager(IEnumerable<RegionBase> regions)
        {
            this.regions = new List<RegionBase>(regions);
        }

        public RegionsEnumerator Content
        {
            get { return new RegionsEnumerator(regions); }
        }
    }

    public class RegionsEnumerator
    {
        readonly List<RegionBase> regions;

        internal RegionsEnumerator(List<RegionBase> regions)
        {
            this.regions = regions;
            CurrentIndex = -1;
        }

        public int CurrentIndex { get; private set; }

        public RegionBase Current
        {
            get { return regions[CurrentIndex]; }
        }

        public bool MoveNext()
        {
            return ++CurrentIndex < regions.Count;
        }
    }
}
