/*
 * Draws a toolbar image strip for the nine commands and saves it as a BMP file. Each icon's enum
 * value indexes both Glyphs and Colors, so the enum order, the characters of Glyphs and the colour
 * array must stay aligned.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace DorvoRia.Core {
    public enum ToolIcon { PartCheck, AssemblyCheck, DrawingCheck, ExportReport, Help, CirclipQuery, KeywayQuery, OringQuery, BearingRingQuery }

    /// <summary>按钮图标条：每个图标一格，各自的底色加一个字。</summary>
    public static class ToolIcons {
        private const string Glyphs = "零装图出?卡键O轴";
        private static readonly Color[] Colors = { Color.SteelBlue, Color.SeaGreen, Color.DarkOrange, Color.MediumPurple, Color.Gray, Color.Firebrick, Color.Teal, Color.DarkCyan, Color.SaddleBrown };

        /// <summary>
        /// The strip is size × count pixels wide and size pixels high, with one square cell per
        /// array entry from left to right. For example, 9 icons at 16 px give a 144 × 16 image. The
        /// path is returned as passed.
        /// </summary>
        public static string CreateStripBmp(ToolIcon[] icons, int size, string path) {
            using (var bmp = new Bitmap(size * icons.Length, size))
            using (var g = Graphics.FromImage(bmp))
            using (var font = new Font(FontFamily.GenericSansSerif, size * 0.55f, FontStyle.Bold, GraphicsUnit.Pixel))
            using (var fmt = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center }) {
                for (int i = 0; i < icons.Length; i++) {
                    var cell = new Rectangle(i * size, 0, size, size);
                    using (var b = new SolidBrush(Colors[(int)icons[i]])) g.FillRectangle(b, cell);
                    // The glyph is white and bold, 0.55 of the cell size in pixels, and centred
                    // both ways in its cell.
                    g.DrawString(Glyphs[(int)icons[i]].ToString(), font, Brushes.White, cell, fmt);
                }
                bmp.Save(path, ImageFormat.Bmp);
            }
            return path;
        }
    }
}
