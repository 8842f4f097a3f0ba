// 替身：最小的 SolidWorks 应用，照 SwAddin.cs 与 SolidWorksHost.cs 的调用（类型与 dynamic）写成。文档是文本文件，格式见 README。
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SolidWorks.Interop.swconst;

namespace SolidWorks.Interop.sldworks {
    /// <summary>应用本身，也充当命令管理器</summary>
    public class SwApp : ISldWorks, DSldWorksEvents_Event, ICommandManager {
        public List<SwDoc> Docs = new List<SwDoc>();
        public SwDoc Active;
        public object Callback;
        public SwCommandGroup Group;
        public List<SwCommandTab> Tabs = new List<SwCommandTab>();
        public event DSldWorksEvents_ActiveDocChangeNotifyEventHandler ActiveDocChangeNotify;

        public ModelDoc2 IActiveDoc2 { get { return Active; } }
        public object GetDocuments() { return Docs.ToArray(); }
        /// <summary>
        /// Ignores the cookie and returns the app itself, whereas SolidWorks returns a separate
        /// command manager object.
        /// </summary>
        public ICommandManager GetCommandManager(int cookie) { return this; }
        public bool SetAddinCallbackInfo(int moduleHandle, object callback, int cookie) { Callback = callback; return true; }
        public void SetStatusBarText(string text) { Console.WriteLine("[状态栏] " + text); }

        public SwDoc Open(string file) {
            var d = new SwDoc { App = this, Title = Path.GetFileName(file) };
            foreach (string raw in File.ReadAllLines(file)) {
                string line = raw.Trim();
                if (line == "" || line.StartsWith("#")) continue;
                int sp = line.IndexOf(' ');
                string key = sp < 0 ? line : line.Substring(0, sp), val = sp < 0 ? "" : line.Substring(sp + 1).Trim();
                switch (key) {
                    case "Type": d.Type = Array.IndexOf(new[] { "", "Part", "Assembly", "Drawing" }, val); break;
                    case "Title": d.Title = val; break;
                    case "Path": d.Path = val; break;
                    case "Dirty": d.Dirty = true; break;
                    case "Prop": int eq = val.IndexOf('='); d.Props[val.Substring(0, eq).Trim()] = val.Substring(eq + 1).Trim(); break;
                    case "Material": d.Material = val; break;
                    case "Fillet": d.Fillets.Add(Num(val)); break;
                    case "Selected": d.Selected = new SwFace { Radius = Num(val) }; break;
                    case "Component": string[] p = val.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries); d.Components.Add(new SwComponent { Name2 = p[0], Box = p.Skip(1).Select(Num).ToArray() }); break;
                    case "Sheet": d.Sheets.Add(new SwSheet { Name = val }); break;
                    case "View": d.Sheets.Last().Views.Add(new SwView { Notes = val.Split('|').Select(t => new SwNote { Text = t.Trim() }).ToArray() }); break;
                    default: throw new FormatException(file + ": 不认识的行 “" + line + "”");
                }
            }
            Docs.Add(d); Active = d;
            Console.WriteLine("[SW] 打开 " + d.Title);
            if (ActiveDocChangeNotify != null) ActiveDocChangeNotify();
            return d;
        }
        private static double Num(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }

        /// <summary>像按下按钮一样，按回调名（或命令名）反射调用回调对象的公共方法</summary>
        public bool Click(string name) {
            if (Group == null) return false;
            int i = Group.Callbacks.IndexOf(name);
            if (i < 0) i = Group.Names.IndexOf(name);
            if (i < 0) return false;
            Console.WriteLine("[SW] 点击 " + Group.Names[i]);
            Callback.GetType().GetMethod(Group.Callbacks[i]).Invoke(Callback, null);
            return true;
        }

        public ICommandGroup CreateCommandGroup(int userId, string title, string toolTip, string hint, int position) { return Group = new SwCommandGroup { Id = userId, Title = title }; }
        public ICommandTab GetCommandTab(int docType, string name) { return Tabs.Find(t => t.DocType == docType && t.Name == name); }
        public ICommandTab AddCommandTab(int docType, string name) {
            var t = new SwCommandTab { DocType = docType, Name = name };
            Tabs.Add(t);
            Console.WriteLine("[SW] 标签页 " + name + " (" + (swDocumentTypes_e)docType + ")");
            return t;
        }
        public bool RemoveCommandGroup2(int userId, bool runtimeOnly) {
            if (Group == null || Group.Id != userId) return false;
            Console.WriteLine("[SW] 移除命令组 " + Group.Title);
            Group = null;
            return true;
        }
    }

    public class SwCommandGroup : ICommandGroup {
        public int Id;
        public string Title;
        public List<string> Names = new List<string>(), Callbacks = new List<string>();
        public string LargeIconList { get; set; }
        public string SmallIconList { get; set; }
        public bool HasToolbar { get; set; }
        public bool HasMenu { get; set; }
        public int AddCommandItem2(string name, int position, string hint, string toolTip, int imageIndex, string callback, string enableMethod, int userId, int menuTbOption) {
            Names.Add(name); Callbacks.Add(callback);
            return Names.Count - 1;
        }
        public bool Activate() {
            Console.WriteLine("[SW] 命令组 " + Title + "，图标 " + LargeIconList);
            for (int i = 0; i < Names.Count; i++) Console.WriteLine("[SW]   " + Names[i] + " -> " + Callbacks[i]);
            return true;
        }
        /// <summary>
        /// The command ID is just the item's index, unlike SolidWorks, which assigns its own IDs to
        /// commands.
        /// </summary>
        public int get_CommandID(int index) { return index; }
    }

    public class SwCommandTab : ICommandTab {
        public int DocType;
        public string Name;
        public bool Active;
        public List<SwCommandTabBox> Boxes = new List<SwCommandTabBox>();
        public int GetCommandTabBoxCount() { return Boxes.Count; }
        public object CommandTabBoxes() { return Boxes.ToArray(); }
        public ICommandTabBox AddCommandTabBox() { var b = new SwCommandTabBox(); Boxes.Add(b); return b; }
    }

    public class SwCommandTabBox : ICommandTabBox {
        public int[] Ids = new int[0];
        /// <summary>
        /// textStyles is ignored.
        /// </summary>
        public bool AddCommands(int[] commandIds, int[] textStyles) { Ids = commandIds; return true; }
        public int GetCommands(out object ids, out object styles) { ids = Ids; styles = null; return Ids.Length; }
    }

    /// <summary>文档，也充当它的扩展、自定义属性、配置、特征与选择管理器</summary>
    public class SwDoc : ModelDoc2, ModelDocExtension {
        public SwApp App;
        public int Type;
        public string Title = "", Path = "", Material = "";
        public bool Dirty;
        public Dictionary<string, string> Props = new Dictionary<string, string>();
        public List<double> Fillets = new List<double>();
        public SwFace Selected;
        public List<SwComponent> Components = new List<SwComponent>();
        public List<SwSheet> Sheets = new List<SwSheet>();
        private SwSheet mSheet;

        public new int GetType() { return Type; }
        public string GetTitle() { return Title; }
        public string GetPathName() { return Path; }
        public bool GetSaveFlag() { return Dirty; }
        public ModelDocExtension Extension { get { return this; } }
        /// <summary>
        /// The configuration name is ignored, so all configurations share one property set, unlike
        /// SolidWorks, which keeps custom properties per configuration.
        /// </summary>
        public SwDoc CustomPropertyManager(string config) { return this; }
        public object GetNames() { return Props.Keys.ToArray(); }
        public int Get6(string name, bool useCached, out string val, out string resolved, out bool wasResolved, out bool linkToProp) {
            val = resolved = Props[name]; wasResolved = true; linkToProp = false;
            return 0;
        }
        public SwDoc ConfigurationManager { get { return this; } }
        public SwDoc ActiveConfiguration { get { return this; } }
        /// <summary>
        /// Always the same fixed name, whichever configuration SolidWorks would have active.
        /// </summary>
        public string Name { get { return "默认"; } }
        public string GetMaterialPropertyName2(string config, out string database) { database = ""; return Material; }
        public SwDoc FeatureManager { get { return this; } }
        public SwFeature GetFirstFeature() {
            SwFeature f = null;
            for (int i = Fillets.Count - 1; i >= 0; i--) f = new SwFeature { Radius = Fillets[i], Next = f };
            return f;
        }
        public object GetComponents(bool topLevelOnly) { return Components.ToArray(); }
        /// <summary>前 count 个零部件中包围盒相交的每对：第一个放 a，第二个放 b</summary>
        public void ToolsCheckInterference2(int count, object comps, bool coincidentIsInterference, out object a, out object b) {
            var c = ((SwComponent[])comps).Take(count).ToArray(); var la = new List<object>(); var lb = new List<object>();
            for (int i = 0; i < c.Length; i++)
                for (int j = i + 1; j < c.Length; j++)
                    if (Enumerable.Range(0, 3).All(k => c[i].Box[k] < c[j].Box[k + 3] && c[j].Box[k] < c[i].Box[k + 3])) { la.Add(c[i]); lb.Add(c[j]); }
            a = la.ToArray(); b = lb.ToArray();
        }
        public object GetSheetNames() { return Sheets.Select(s => s.Name).ToArray(); }
        public bool ActivateSheet(string name) { mSheet = Sheets.Find(s => s.Name == name); return mSheet != null; }
        public SwSheet GetCurrentSheet() { return mSheet; }
        public SwDoc ISelectionManager { get { return this; } }
        /// <summary>
        /// Ignores index and mark and returns the single face from the last Selected line, or null
        /// if there was none.
        /// </summary>
        public object GetSelectedObject6(int index, int mark) { return Selected; }
        public object GetCommandTabs() { return App.Tabs.Where(t => t.DocType == Type).Select(t => t.Name).ToArray(); }
        /// <summary>
        /// Empty body: visibility is not recorded, whereas SolidWorks shows or hides the tab.
        /// </summary>
        public void set_CommandTabVisible(int index, bool visible) { }
        public string ActiveCommandTab { get; set; }
    }

    public class SwFeature {
        public double Radius;
        public SwFeature Next;
        /// <summary>
        /// Every feature reports itself as a fillet, since only Fillet lines become features here.
        /// </summary>
        public string GetTypeName2() { return "Fillet"; }
        public SwFeature GetDefinition() { return this; }
        public SwFeature GetNextFeature() { return Next; }
    }
    public class SwFace { public double Radius; public SwSurface GetSurface() { return new SwSurface { Radius = Radius }; } }
    public class SwSurface { public double Radius; public void IGetCylinderParams(double[] axis, double[] origin, out double radius) { radius = Radius; } }
    public class SwComponent { public string Name2; public double[] Box; public object GetChildren() { return null; } }
    public class SwSheet { public string Name; public List<SwView> Views = new List<SwView>(); public object GetViews() { return Views.ToArray(); } }
    public class SwView { public SwNote[] Notes; public object GetNotes() { return Notes; } }
    public class SwNote { public string Text; public string GetText() { return Text; } }
}
