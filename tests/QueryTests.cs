/*
 * Checks the keyway, circlip, O-ring and bearing-ring lookups at the edges of their tables and for
 * sizes outside them. It also runs a circlip lookup with a diameter read from a selected
 * cylindrical face.
 */
using DorvoRia.Core;
using DorvoRia.SolidWorksLink;
using SolidWorks.Interop.sldworks;
using Xunit;

public class QueryTests {
    [Fact]
    public void TableBoundsAndMisses() {
        Assert.Contains("b × h = 6 × 6", Checks.Keyway(22));
        // 22 still falls in the 6 × 6 row; 22.01 moves to the next row.
        Assert.Contains("b × h = 8 × 7", Checks.Keyway(22.01));
        Assert.Contains("d1 = 25：槽径 d2 = 23.9", Checks.Circlip(24.6));
        Assert.Contains("没有标准卡簧", Checks.Circlip(23.5));
        Assert.Contains("不在键槽表内", Checks.Keyway(2));
        Assert.Contains("没有可用的 O 型圈截面", Checks.Oring(2));
        Assert.Equal("d = 2 mm\n挡圈：没有标准卡簧（表内 10~100 mm）\n定位挡边：高度 h = 0.14~0.2 mm，挡边直径 2.28~2.4 mm", Checks.BearingRing(2));
        // The groove bottom diameter is 11.35 − 2 × 5.67 = 0.01; at 11.34 it would be 0, and the 7
        // mm section is not offered.
        Assert.DoesNotContain("截面 d2 = 7：", Checks.Oring(11.34));
        Assert.Contains("截面 d2 = 7：槽宽 b = 9.5，槽深 t = 5.67，槽底直径 = 0.01", Checks.Oring(11.35));
    }

    [Fact]
    public void CirclipQueryFromSelectedFace() {
        var app = new SwApp();
        // The face radius is in metres: 0.0125 m is 12.5 mm, a 25 mm diameter.
        StartTests.Open(app, "Type Part", "Selected 0.0125");
        string face;
        Assert.Equal("d = 25 mm\n轴用 (GB/T 894) d1 = 25：槽径 d2 = 23.9，槽宽 m = 1.3\n孔用 (GB/T 893) d1 = 25：槽径 d2 = 26.2，槽宽 m = 1.3",
            Checks.Circlip(new SolidWorksHost(app).PickCylinderDiameterMM(out face)));
    }
}
