// Stand-in for the DocX library (Xceed.Document.NET), which no registry here serves: only the
// members that TrackGroup.GetFormat uses, holding the values of a Word text run's formatting.
using System.Drawing;

namespace Xceed.Document.NET
{
    public enum Highlight { none, darkGray }

    public class Formatting
    {
        public Color? FontColor { get; set; }
        public bool? Bold { get; set; }
        public Highlight? Highlight { get; set; }
    }
}
