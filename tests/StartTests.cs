using System.Drawing;
using System.IO;
using DorvoRia.SolidWorksLink;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests {
    [Fact]
    public void EnsureIconsDrawsNineIconStrip() {
        File.Delete(Path.Combine(Path.GetDirectoryName(typeof(SwIcons).Assembly.Location), "DorvoRia_icons.bmp"));
        using (var bmp = new Bitmap(SwIcons.EnsureIcons())) Assert.Equal(new Size(288, 32), bmp.Size);
    }
}
