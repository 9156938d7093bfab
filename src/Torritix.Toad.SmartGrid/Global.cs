using System.Drawing;

namespace Torritix.Toad.SmartGrid
{
    public static class Global
    {
        /// <summary>The folder of the grid templates, set when the plug-in starts.</summary>
        public static string TemplateDirectory { get; set; }
    }
}

namespace Torritix.Toad.SmartGrid.Properties
{
    /// <summary>
    /// The add-on's icons. Their art is missing: each is a blank 16x16 placeholder.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap smartgrid16 => new Bitmap(16, 16);
        internal static Bitmap timeron => new Bitmap(16, 16);
        internal static Bitmap timeroff => new Bitmap(16, 16);
    }
}
