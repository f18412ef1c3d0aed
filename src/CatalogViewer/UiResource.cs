/*
 * Builds a shared list of brushes, one per configured color label and in the same order, from
 * packed integer colors. Init must run before LabelBrushes is read.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Common;

namespace CatalogViewer
{
    public static class UiResource
    {
        public static List<System.Windows.Media.Brush> LabelBrushes;

        public static void Init()
        {
            LabelBrushes = new List<System.Windows.Media.Brush>();
            if (Config.nv.ColorLabels != null)
            {
                System.Windows.Media.Brush brush;
                foreach (var cl in Config.nv.ColorLabels)
                {
                    // The top three bytes are taken as red, green and blue, and the lowest byte is
                    // dropped. For example, 0xFF800000 gives R=0xFF, G=0x80, B=0x00.
                    brush = new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)(cl.Color >> 24), (byte)(cl.Color >> 16), (byte)(cl.Color >> 8)));
                    LabelBrushes.Add(brush);
                }
            }
        }
    }
}
