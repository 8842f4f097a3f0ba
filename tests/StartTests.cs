using System.Drawing;
using System.IO;
using System.Linq;
using DorvoRia.SolidWorksLink;
using Microsoft.Win32;
using SolidWorks.Interop.sldworks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests {
    /// <summary>在替身 SolidWorks 里打开一份按行写成的文档</summary>
    public static SwDoc Open(SwApp app, params string[] lines) {
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, lines);
        return app.Open(path);
    }

    [Fact]
    public void EnsureIconsDrawsNineIconStrip() {
        // Deleting the cached bitmap makes EnsureIcons draw it again; 288 × 32 is nine 32-pixel
        // icons side by side.
        File.Delete(Path.Combine(Path.GetDirectoryName(typeof(SwIcons).Assembly.Location), "DorvoRia_icons.bmp"));
        using (var bmp = new Bitmap(SwIcons.EnsureIcons())) Assert.Equal(new Size(288, 32), bmp.Size);
    }

    [Fact]
    public void ConnectSetsUpCommandsAndOneBoxPerTabAndDisconnectRemovesGroup() {
        var app = new SwApp();
        var addin = new SwAddin();
        Assert.True(addin.ConnectToSW(app, 1));
        Open(app, "Type Part");
        Assert.Equal(9, app.Group.Callbacks.Count);
        // Every callback name must be a public method of SwAddin, since SwApp.Click looks them up
        // by reflection.
        Assert.All(app.Group.Callbacks, c => Assert.NotNull(typeof(SwAddin).GetMethod(c)));
        // One tab for each of part, assembly and drawing, in that order.
        Assert.Equal(new[] { 1, 2, 3 }, app.Tabs.Select(t => t.DocType));
        Assert.All(app.Tabs, t => Assert.Equal(9, t.Boxes.Single().Ids.Length));
        Assert.True(app.Tabs[0].Active);
        addin.DisconnectFromSW();
        Assert.Null(app.Group);
        // After disconnecting, opening a part no longer marks the tab active, which shows the
        // add-in stopped reacting to document changes.
        app.Tabs[0].Active = false;
        Open(app, "Type Part");
        Assert.False(app.Tabs[0].Active);
    }

    [Fact]
    public void RegisterWritesBothKeysAndUnregisterRemovesThem() {
        string addins = @"SOFTWARE\SolidWorks\Addins\{4A7E023E-EDD8-4642-B337-425E02394C81}", startup = @"Software\SolidWorks\AddInsStartup\{4A7E023E-EDD8-4642-B337-425E02394C81}";
        // Writes under HKEY_LOCAL_MACHINE, so the test needs rights to change that hive.
        SwAddin.RegisterFunction(typeof(SwAddin));
        using (var key = Registry.LocalMachine.OpenSubKey(addins)) { Assert.Equal(1, key.GetValue(null)); Assert.Equal("DorvoRia Res", key.GetValue("Title")); }
        using (var key = Registry.CurrentUser.OpenSubKey(startup)) Assert.Equal(1, key.GetValue(null));
        SwAddin.UnregisterFunction(typeof(SwAddin));
        Assert.Null(Registry.LocalMachine.OpenSubKey(addins));
        Assert.Null(Registry.CurrentUser.OpenSubKey(startup));
    }
}
