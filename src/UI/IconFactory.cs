using System.Drawing;

namespace Ctrlvc.UI;

/// <summary>
/// Draws the tray icon at run time, so the program ships no image file.
/// </summary>
public static class IconFactory
{
    /// <summary>A small clipboard: a board with a clip at its top and lines of text.</summary>
    public static Icon CreateTrayIcon()
    {
        using var bitmap = new Bitmap(16, 16);
        using (var g = Graphics.FromImage(bitmap))
        {
            g.Clear(Color.Transparent);
            g.FillRectangle(Brushes.SaddleBrown, 2, 2, 12, 14);
            g.FillRectangle(Brushes.White, 4, 4, 8, 10);
            g.FillRectangle(Brushes.DimGray, 5, 0, 6, 4);
            g.DrawLine(Pens.SteelBlue, 5, 7, 10, 7);
            g.DrawLine(Pens.SteelBlue, 5, 9, 10, 9);
            g.DrawLine(Pens.SteelBlue, 5, 11, 9, 11);
        }
        return Icon.FromHandle(bitmap.GetHicon());
    }
}
