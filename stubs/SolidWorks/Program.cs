// 替身：SolidWorks 宿主程序。像 SolidWorks 一样加载插件，按参数顺序打开文本描述的文档、点击命令（回调名或命令名），最后断开插件。
using System;
using System.IO;
using DorvoRia.SolidWorksLink;
using SolidWorks.Interop.sldworks;

static class Program {
    [STAThread]
    static void Main(string[] args) {
        var app = new SwApp();
        var addin = new SwAddin();
        // The cookie is fixed at 1 here; SolidWorks supplies its own.
        addin.ConnectToSW(app, 1);
        foreach (string a in args) {
            try {
                if (File.Exists(a)) app.Open(a);
                else if (!app.Click(a)) Console.WriteLine("[SW] 未知命令: " + a);
            } catch (Exception e) { Console.WriteLine("[SW] " + a + ": " + e.Message); }
        }
        addin.DisconnectFromSW();
    }
}
