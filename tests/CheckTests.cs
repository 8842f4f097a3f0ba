using System.IO;
using DorvoRia.Core;
using DorvoRia.SolidWorksLink;
using SolidWorks.Interop.sldworks;
using Xunit;

public class CheckTests {
    /// <summary>新的替身 SolidWorks 作为插件宿主，依次打开文档（最后一个为活动文档）</summary>
    static void Open(params string[][] docs) {
        var app = new SwApp();
        AppState.Host = new SolidWorksHost(app);
        foreach (string[] d in docs) StartTests.Open(app, d);
    }

    [Fact]
    public void PartCheckRules() {
        Open(new[] { "Type Part", "Dirty" });
        // The Dirty line makes the document report itself unsaved; the missing properties,
        // material and fillets give the other four messages.
        Assert.Equal("[警告] 文档: 文档未保存\n[错误] 属性: 缺少代号\n[错误] 属性: 缺少名称\n[错误] 材料: 未指定材料\n[警告] GMP: 未读取到圆角", Checks.Run("Part"));
        Open(new[] { "Type Part", "Prop 图号=P1", "Prop Description=轴", "Material 45钢", "Fillet 0.005", "Fillet 0.002" });
        // Fillet values are in metres: the smallest, 0.002, shows as R2 and is reported against
        // R3.
        Assert.Equal("[警告] GMP: 材料 45钢 不符合 GMP\n[警告] GMP: 最小圆角 R2 小于 R3", Checks.Run("Part"));
        // Fillet 0.003 gives R3, equal to the limit, and is not reported.
        Open(new[] { "Type Part", "Prop 代号=P1", "Prop 名称=轴", "Prop 材料=aisi 316l", "Material 45钢", "Fillet 0.003" });
        Assert.Equal("检查通过", Checks.Run("Part"));
        Assert.Equal("请先打开装配体", Checks.Run("Assembly"));
    }

    [Fact]
    public void AssemblyCheckRules() {
        Open(new[] { "Type Part", "Title 密封圈", "Material NBR", "Prop 类型=外购件", "Prop 型号=25x2.65" },
            new[] { "Type Part", "Title 轴", "Material 45钢" },
            new[] { "Type Part", "Title 座" },
            new[] { "Type Assembly", "Prop 代号=A1", "Prop 名称=泵", "Component 轴-1 0 0 0 2 2 2", "Component 座-1 1 1 1 3 3 3", "Component 板-1 2 0 0 4 1 1" });
        Assert.Equal("[错误] 干涉: 轴-1 与 座-1 干涉\n[警告] 密封: 密封圈 的材料 NBR 不是密封材料\n[错误] 外购件: 密封圈 缺少品牌/供应商\n" +
            "[警告] GMP: 轴 的材料 45钢 不符合 GMP\n[错误] 材料: 座 未指定材料", Checks.Run("Assembly"));
        Open(new[] { "Type Part", "Title O型圈", "Material FKM", "Prop 类型=外购", "Prop 规格=25x2.65", "Prop 供应商=某" },
            new[] { "Type Assembly", "Prop 代号=A1", "Prop 名称=泵" });
        Assert.Equal("[错误] 装配: 装配体中没有零部件", Checks.Run("Assembly"));
    }

    [Fact]
    public void DrawingCheckRulesAndExport() {
        Open(new[] { "Type Drawing", "Title 泵轴.SLDDRW", "Prop 代号=D1", "Prop 名称=泵轴", "Sheet 图纸1", "View Ra0.8", "Sheet 图纸2" });
        Assert.Equal("[警告] 图纸: 图纸 图纸2 没有视图\n[错误] 技术要求: 没有技术要求", Checks.Run("Drawing"));
        // Export's message ends with the file path, which is cut out here so the file can be read.
        string path = Checks.Export().Replace("报告已导出: ", "");
        // The report starts with a UTF-8 byte order mark and uses CRLF line ends. Every field is
        // quoted except those of the column header row.
        Assert.Equal("\uFEFF\"工程图检查\",\"泵轴.SLDDRW\"\r\n级别,类别,说明\r\n\"警告\",\"图纸\",\"图纸 图纸2 没有视图\"\r\n\"错误\",\"技术要求\",\"没有技术要求\"\r\n",
            System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(path)));
        Open(new[] { "Type Drawing", "Prop 代号=D1", "Prop 名称=泵轴", "Sheet 图纸1", "View 技术要求：去毛刺|Ra0.8" });
        Assert.Equal("检查通过", Checks.Run("Drawing"));
        Open(new[] { "Type Drawing", "Prop 代号=D1", "Prop 名称=泵轴" });
        Assert.Equal("[错误] 图纸: 没有图纸\n[错误] 技术要求: 没有技术要求", Checks.Run("Drawing"));
        // With no stored results Export answers with a prompt instead of writing a file.
        AppState.LastItems = null;
        Assert.Equal("请先执行检查", Checks.Export());
    }
}
