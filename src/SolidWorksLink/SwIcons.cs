/*
 * Supplies the icon strip path for the command group: reuses an existing bitmap beside the add-in
 * or builds one from nine tool icons, returning an empty string on any failure.
 */
using System.IO;
using DorvoRia.Core;

namespace DorvoRia.SolidWorksLink
{
    public static class SwIcons
    {
        public static string EnsureIcons()
        {
            try
            {
                string dir = Path.GetDirectoryName(typeof(SwIcons).Assembly.Location);
                string bmpPath = Path.Combine(dir, "DorvoRia_icons.bmp");
                // An existing file is returned as is, so changed icons only appear after it is
                // deleted.
                if (File.Exists(bmpPath)) return bmpPath;
                // Array order fixes each icon's place in the strip and must match image indexes 0
                // to 8 in SwAddin.
                ToolIcon[] icons = new ToolIcon[]
                {
                    ToolIcon.PartCheck, ToolIcon.AssemblyCheck, ToolIcon.DrawingCheck,
                    ToolIcon.ExportReport, ToolIcon.Help, ToolIcon.CirclipQuery,
                    ToolIcon.KeywayQuery, ToolIcon.OringQuery, ToolIcon.BearingRingQuery
                };
                return ToolIcons.CreateStripBmp(icons, 32, bmpPath);
            }
            catch { return ""; }
        }
    }
}
