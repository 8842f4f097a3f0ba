/*
 * Runs rule checks on the active CAD document and reports them. Run asks AppState.Host for the
 * active document and stops unless its type matches the requested kind. Otherwise it captures a
 * DocSnapshot and turns the rules into CheckItem entries. It stores the title, snapshot and items
 * in AppState, writes an error/warning count to the host status bar, and returns the text that the
 * button commands show. Export reads that stored state, so it needs a Run that got past the
 * document test first; it writes the state as a CSV file in the document's folder or the temp
 * folder. The other half of this partial class holds the standard-size lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace DorvoRia.Core {
    /// <summary>九个按钮的命令（四项标准查询在 Queries.cs）。弹窗之前的部分（Run、Export）不开窗口，可直接调用。</summary>
    public static partial class Checks {
        public static void PartCheck() { MessageBox.Show(Run("Part"), "零件检查"); }
        public static void AssemblyCheck() { MessageBox.Show(Run("Assembly"), "装配检查"); }
        public static void DrawingCheck() { MessageBox.Show(Run("Drawing"), "工程图检查"); }
        public static void ExportReport() { MessageBox.Show(Export(), "导出报告"); }
        public static void Help() { MessageBox.Show(HelpText, "使用说明"); }

        /// <summary>
        /// Has matches materials as case-insensitive substrings, so "SUS304" or "ptfe" passes. PTFE
        /// is in both lists, so a PTFE seal passes either rule.
        /// </summary>
        private static readonly string[] Gmp = { "304", "316", "PTFE", "PEEK" }, Seal = { "EPDM", "FKM", "硅橡胶", "PTFE" };

        /// <summary>检查活动文档（kind: Part/Assembly/Drawing），结果存入 AppState，返回弹窗文字</summary>
        public static string Run(string kind) {
            // Any kind other than Part or Assembly gets the drawing labels, but the document-type
            // test below still compares against kind itself.
            string what = kind == "Part" ? "零件" : kind == "Assembly" ? "装配体" : "工程图";
            string title = kind == "Part" ? "零件检查" : kind == "Assembly" ? "装配检查" : "工程图检查";
            ICadHost host = AppState.Host;
            object doc = host.GetActiveDocument();
            // Returning here leaves AppState untouched, so Export keeps reporting the previous
            // successful check.
            if (doc == null || host.GetDocType(doc) != kind) return "请先打开" + what;
            DocSnapshot s = host.Capture(doc);
            var items = new List<CheckItem>();
            Action<string, string, string> add = (level, cat, msg) => items.Add(new CheckItem { Level = level, Category = cat, Message = msg });

            if (s.Dirty) add("警告", "文档", "文档未保存");
            // Property names are tried in order and the first non-blank value wins, so a blank 代号
            // falls through to 图号 and then to PartNo.
            if (AppState.GetProp(s.Props, new[] { "代号", "图号", "PartNo" }) == "") add("错误", "属性", "缺少代号");
            if (AppState.GetProp(s.Props, new[] { "名称", "Description" }) == "") add("错误", "属性", "缺少名称");
            if (kind == "Part") {
                string mat = AppState.GetProp(s.Props, new[] { "Material", "材料", "材质" });
                // A material property takes precedence; the snapshot's MaterialName is only the
                // fallback when all three properties are blank.
                if (mat == "") mat = s.MaterialName;
                if (mat == "") add("错误", "材料", "未指定材料");
                else if (!Has(mat, Gmp)) add("警告", "GMP", "材料 " + mat + " 不符合 GMP");
                // An unreadable fillet gives a warning instead of a radius test, so the -1 default
                // radius is never compared. A readable radius of 2.5 is reported as "R2.5 小于 R3",
                // while exactly 3 passes.
                if (!s.Model.MinFilletReadable) add("警告", "GMP", "未读取到圆角");
                else if (s.Model.MinFilletRadiusMM < 3) add("警告", "GMP", "最小圆角 R" + s.Model.MinFilletRadiusMM.ToString("0.##") + " 小于 R3");
            }
            if (kind == "Assembly") {
                AssemblyInfo a = s.Asm;
                if (a.TopLevelCount == 0) add("错误", "装配", "装配体中没有零部件");
                // State 1 gives one error per interference pair, state 2 gives a single warning
                // carrying the host's error text, and state 0 gives nothing.
                if (a.InterferenceState == 1) foreach (var p in a.Interferences) add("错误", "干涉", p.Name1 + " 与 " + p.Name2 + " 干涉");
                if (a.InterferenceState == 2) add("警告", "干涉", "干涉检查失败: " + a.InterferenceError);
                foreach (DocInfo p in s.OpenDocs) {
                    // Each entry goes through one material rule only. Missing material is an
                    // error. A name containing 密封 or O型圈 is tested against the seal list and never
                    // the GMP list. Any other name is tested against the GMP list.
                    if (p.Material == "") add("错误", "材料", p.Name + " 未指定材料");
                    else if (Has(p.Name, "密封", "O型圈")) { if (!Has(p.Material, Seal)) add("警告", "密封", p.Name + " 的材料 " + p.Material + " 不是密封材料"); }
                    else if (!Has(p.Material, Gmp)) add("警告", "GMP", p.Name + " 的材料 " + p.Material + " 不符合 GMP");
                    // Only entries whose 类型/Type property contains 外购 get the purchased-part
                    // checks. A missing type property gives "", which skips them.
                    if (!AppState.GetProp(p.Props, new[] { "类型", "Type" }).Contains("外购")) continue;
                    if (AppState.GetProp(p.Props, new[] { "规格", "型号" }) == "") add("错误", "外购件", p.Name + " 缺少规格/型号");
                    if (AppState.GetProp(p.Props, new[] { "品牌", "供应商" }) == "") add("错误", "外购件", p.Name + " 缺少品牌/供应商");
                }
            }
            if (kind == "Drawing") {
                if (s.Sheets.Count == 0) add("错误", "图纸", "没有图纸");
                foreach (SheetInfo sh in s.Sheets) if (sh.ViewCount == 0) add("警告", "图纸", "图纸 " + sh.Name + " 没有视图");
                // The technical-requirements note may sit on any sheet. With no sheets, Any is
                // false, so an empty drawing gets both the 没有图纸 and the 没有技术要求 errors.
                if (!s.Sheets.Any(sh => sh.NotesTexts.Any(n => n.Contains("技术要求")))) add("错误", "技术要求", "没有技术要求");
            }

            // These three are set together so Export sees the title, snapshot and items of the
            // same run.
            AppState.LastCheck = title; AppState.LastDoc = s; AppState.LastItems = items;
            // Every item that is not an error counts as a warning; for example, 2 errors among 5
            // items shows "错误 2, 警告 3".
            int errors = items.Count(i => i.Level == "错误");
            host.SetStatusText(title + ": 错误 " + errors + ", 警告 " + (items.Count - errors));
            return items.Count == 0 ? "检查通过" : string.Join("\n", items.Select(i => "[" + i.Level + "] " + i.Category + ": " + i.Message));
        }

        /// <summary>
        /// True when any of the words occurs anywhere in text, ignoring case; with no words it
        /// returns false.
        /// </summary>
        private static bool Has(string text, params string[] words) { return words.Any(w => text.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0); }

        /// <summary>把最近一次检查写成 CSV（UTF-8 带 BOM），返回弹窗文字</summary>
        public static string Export() {
            if (AppState.LastItems == null) return "请先执行检查";
            DocSnapshot s = AppState.LastDoc;
            // Directory.Exists is false for an empty Folder, so a snapshot without a real folder
            // writes to the system temp folder.
            string dir = Directory.Exists(s.Folder) ? s.Folder : Path.GetTempPath();
            // A display name "base.sldprt" gives "base_检查报告.csv". WriteAllText overwrites an
            // existing file of that name.
            string path = Path.Combine(dir, Path.GetFileNameWithoutExtension(s.DisplayName) + "_检查报告.csv");
            // The first row holds the check title and document name, the second the column
            // headers, then one row follows per item.
            var csv = new StringBuilder(Row(AppState.LastCheck, s.DisplayName) + "级别,类别,说明\r\n");
            foreach (CheckItem i in AppState.LastItems) csv.Append(Row(i.Level, i.Category, i.Message));
            File.WriteAllText(path, csv.ToString(), new UTF8Encoding(true));
            string done = "报告已导出: " + path;
            AppState.Host.SetStatusText(done);
            return done;
        }

        /// <summary>
        /// Quotes every field and doubles embedded quotes, so 材料 "A" becomes "材料 ""A""". Commas and
        /// line breaks therefore stay inside one field, and each row ends with CRLF.
        /// </summary>
        private static string Row(params string[] fields) { return string.Join(",", fields.Select(f => "\"" + f.Replace("\"", "\"\"") + "\"")) + "\r\n"; }

        private const string HelpText = "DorvoRia 九个命令：\n" +
            "零件检查、装配检查、工程图检查：检查当前文档，结果弹窗显示并写到状态栏；\n导出报告：把最近一次检查导出为 CSV；使用说明；\n" +
            "卡簧槽、键槽、O型密封圈、轴承挡圈查询：按直径查国标尺寸。\n\n" +
            "检查项：\n· 所有文档：未保存、缺代号（代号/图号/PartNo）、缺名称（名称/Description）；\n" +
            "· 零件：未指定材料；材料不符合 GMP（304、316、PTFE、PEEK）；未读取到圆角或最小圆角小于 R3；\n" +
            "· 装配：没有零部件；零部件干涉；各零件材料（密封件须为 EPDM、FKM、硅橡胶或 PTFE）；外购件缺规格/型号或品牌/供应商；\n" +
            "· 工程图：没有图纸；图纸没有视图；没有技术要求。\n\n" +
            "查询的直径：先选中一个圆柱面再点查询，直接量取；未选中时弹窗输入直径（mm）。";
    }
}
