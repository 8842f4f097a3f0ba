/*
 * Defines the host interface and the plain data the checks read. A host implementation turns a
 * document into a DocSnapshot, and the rules in Checks read only that snapshot. AppState is
 * static, so the host and one set of last-check results are shared between Run and Export.
 */
using System.Collections.Generic;

namespace DorvoRia.Core {
    /// <summary>CAD 宿主：检查与查询通过它取活动文档、写状态栏、测所选圆柱面直径。</summary>
    public interface ICadHost {
        string AppName { get; }
        object GetActiveDocument();
        string GetDocType(object doc);
        void SetStatusText(string text);
        /// <summary>
        /// Query treats any result that is not greater than zero, including NaN, as no cylinder
        /// picked and asks for the diameter instead.
        /// </summary>
        double PickCylinderDiameterMM(out string faceName);
        DocSnapshot Capture(object doc);
    }

    /// <summary>文档快照：检查规则只读它。Kind 为 Part / Assembly / Drawing。</summary>
    public class DocSnapshot {
        public string Kind = "", DisplayName = "", Folder = "", MaterialName = "";
        public bool Dirty;
        public Dictionary<string, string> Props = new Dictionary<string, string>();
        /// <summary>
        /// Model and Asm start null. Run reads Model for parts and Asm for assemblies without a
        /// null test, so Capture must fill the one matching the kind.
        /// </summary>
        public ModelInfo Model;
        public AssemblyInfo Asm;
        public List<SheetInfo> Sheets = new List<SheetInfo>();
        public List<DocInfo> OpenDocs = new List<DocInfo>();
    }
    /// <summary>
    /// Run compares the radius only when MinFilletReadable is true, so the -1 default is never
    /// tested.
    /// </summary>
    public class ModelInfo { public bool MinFilletReadable; public double MinFilletRadiusMM = -1; }
    /// <summary>InterferenceState：0 未发现干涉，1 有干涉，2 干涉检查失败</summary>
    public class AssemblyInfo {
        public int TopLevelCount, InterferenceState;
        public string InterferenceError = "";
        public List<string> OccurrenceNames = new List<string>();
        public List<InterferencePair> Interferences = new List<InterferencePair>();
    }
    public class InterferencePair { public string Name1 = "", Name2 = ""; }
    public class SheetInfo { public string Name = ""; public int ViewCount; public List<string> NotesTexts = new List<string>(); }
    public class DocInfo { public string Name = "", Material = ""; public Dictionary<string, string> Props = new Dictionary<string, string>(); }

    /// <summary>检查项：级别（错误/警告）、类别、说明</summary>
    public class CheckItem { public string Level, Category, Message; }

    /// <summary>全局状态：插件连接时设的宿主，和最近一次检查的结果（供导出报告）。</summary>
    public static class AppState {
        public static ICadHost Host;
        public static string LastCheck = "";
        public static DocSnapshot LastDoc;
        /// <summary>
        /// This stays null until the first Run that passes the document test, and Export uses that
        /// null to refuse.
        /// </summary>
        public static List<CheckItem> LastItems;

        /// <summary>按名称顺序取第一个非空属性值（去空白），都没有时为 ""</summary>
        public static string GetProp(Dictionary<string, string> props, string[] names) {
            // For example, names {代号, 图号} with 代号 = "  " and 图号 = " A-01 " give "A-01"; a null
            // value is skipped like a blank one.
            foreach (string n in names) { string v; if (props.TryGetValue(n, out v) && v != null && v.Trim() != "") return v.Trim(); }
            return "";
        }
    }
}
