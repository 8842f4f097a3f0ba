/*
 * Implements the CAD host interface on top of a SolidWorks application object and turns the active
 * document into a DocSnapshot of plain values. Capture is the entry point. It classifies the
 * document with GetDocType, reads custom properties and material, then reads fillet radii,
 * components and interferences, or sheets and notes, depending on the kind, and finally lists the
 * open parts. Almost every COM call has its own try/catch, so a failed read leaves that field
 * unset instead of aborting the snapshot. Lengths from the API are in metres and are converted to
 * millimetres.
 */
using System;
using System.Collections.Generic;
using DorvoRia.Core;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace DorvoRia.SolidWorksLink {
    /// <summary>SolidWorks 侧实现：文档取快照、状态栏、单圆柱面测孔径。</summary>
    public class SolidWorksHost : ICadHost {
        private readonly ISldWorks mSwApp;
        public SolidWorksHost(ISldWorks swApp) { mSwApp = swApp; }
        public string AppName { get { return "SolidWorks"; } }
        /// <summary>
        /// Any failure while reading the active document returns null instead of throwing.
        /// </summary>
        public object GetActiveDocument() { try { return mSwApp.IActiveDoc2; } catch { return null; } }

        /// <summary>
        /// Objects that are not ModelDoc2, unlisted type codes and errors all give an empty Kind,
        /// so Capture skips every kind-specific reader for them.
        /// </summary>
        public string GetDocType(object doc) {
            try {
                ModelDoc2 d = doc as ModelDoc2;
                if (d != null) {
                    int t = d.GetType();
                    if (t == (int)swDocumentTypes_e.swDocPART) return "Part";
                    if (t == (int)swDocumentTypes_e.swDocASSEMBLY) return "Assembly";
                    if (t == (int)swDocumentTypes_e.swDocDRAWING) return "Drawing";
                }
            } catch { }
            return "";
        }

        /// <summary>
        /// The call is bound at run time through dynamic, and any error is discarded.
        /// </summary>
        public void SetStatusText(string text) { try { ((dynamic)mSwApp).SetStatusBarText(text); } catch { } }

        /// <summary>
        /// Treats the first selected object as a cylindrical face and doubles its radius, e.g.
        /// 0.005 m gives 0.005 × 2 × 1000 = 10 mm. A missing document, selection manager or
        /// selection, a non-positive radius, or any exception (such as a non-cylindrical surface)
        /// returns 0. faceName keeps its initial value on every path.
        /// </summary>
        public double PickCylinderDiameterMM(out string faceName) {
            faceName = "手动输入";
            try {
                dynamic doc = mSwApp.IActiveDoc2;
                if (doc == null) return 0;
                dynamic selMgr = doc.ISelectionManager;
                if (selMgr == null) return 0;
                dynamic obj = selMgr.GetSelectedObject6(1, -1);
                if (obj == null) return 0;
                double[] axis = new double[3];
                double[] loc = new double[3];
                double radiusM = 0;
                obj.GetSurface().IGetCylinderParams(axis, loc, out radiusM);
                if (radiusM > 0) return radiusM * 2 * 1000.0;
            } catch { }
            return 0;
        }

        public DocSnapshot Capture(object doc) {
            DocSnapshot s = new DocSnapshot();
            dynamic d = doc;
            s.Kind = GetDocType(doc);
            try { s.Dirty = (bool)d.GetSaveFlag(); } catch { }
            try { s.DisplayName = Convert.ToString(d.GetTitle()); } catch { }
            // Keeps the folder with its trailing backslash, e.g. D:\work\a.sldprt gives D:\work\.
            // An empty path, a path with no backslash, or one whose only backslash is at index 0
            // leaves Folder unset.
            try { var p = Convert.ToString(d.GetPathName()); if (!string.IsNullOrEmpty(p)) { int i = p.LastIndexOf('\\'); if (i > 0) s.Folder = p.Substring(0, i + 1); } } catch { }
            s.Props = ReadProps(d);
            s.MaterialName = ReadMaterial(d);
            // Asm is created for parts too, so it is never null when ReadAssemblyInfo writes into
            // it.
            if (s.Kind == "Part" || s.Kind == "Assembly") { s.Model = ReadModelInfo(d); s.Asm = new AssemblyInfo(); }
            if (s.Kind == "Assembly") { ReadAssemblyInfo(d, s); }
            if (s.Kind == "Drawing") { ReadDrawingInfo(d, s); }
            // Runs for every kind, including an empty one.
            ReadOpenDocs(s);
            return s;
        }

        /// <summary>用 Extension.CustomPropertyManager("") 取配置无关的自定义属性</summary>
        private Dictionary<string, string> ReadProps(dynamic d) {
            var dict = new Dictionary<string, string>();
            try {
                dynamic ext = d.Extension;
                if (ext == null) return dict;
                dynamic cpm = ext.CustomPropertyManager("");
                if (cpm == null) return dict;
                dynamic names = cpm.GetNames();
                // A non-array result, such as when there are no properties, returns the empty
                // dictionary.
                if (names is object[]) {
                    foreach (var nm in (object[])names) {
                        try {
                            string name = Convert.ToString(nm);
                            string val = "", val2 = ""; bool wasResolved = false, linkToProp = false;
                            cpm.Get6(name, false, out val, out val2, out wasResolved, out linkToProp);
                            // Empty names are skipped, the first entry for a duplicate name wins,
                            // and a null value is stored as "".
                            if (name != "" && !dict.ContainsKey(name)) dict[name] = val ?? "";
                        } catch { }
                    }
                }
            } catch { }
            return dict;
        }

        /// <summary>取活动配置的材料</summary>
        private string ReadMaterial(dynamic d) {
            try {
                string cfg = "";
                // If the configuration name can't be read, cfg stays empty and the material lookup
                // is still attempted.
                try { cfg = Convert.ToString(d.ConfigurationManager.ActiveConfiguration.Name); } catch { }
                string db = "";
                // db receives the database name, which is discarded.
                return (string)d.GetMaterialPropertyName2(cfg, out db) ?? "";
            } catch { }
            return "";
        }

        /// <summary>
        /// Walks the feature list from first to last and keeps the smallest positive radius among
        /// "Fillet" features, e.g. radii 0.002 and 0.0005 m give 0.5 mm. With none readable,
        /// MinFilletReadable is false and the radius is -1.
        /// </summary>
        private ModelInfo ReadModelInfo(dynamic d) {
            ModelInfo m = new ModelInfo();
            try {
                dynamic fm = d.FeatureManager;
                if (fm == null) return m;
                dynamic f = fm.GetFirstFeature();
                double minFillet = -1; bool hasAny = false;
                while (f != null) {
                    try {
                        string tn = Convert.ToString(f.GetTypeName2());
                        if (tn == "Fillet") {
                            dynamic def = null;
                            try { def = f.GetDefinition(); } catch { }
                            double r = -1;
                            if (def != null) { try { r = (double)def.Radius; } catch { } }
                            if (r > 0) { if (!hasAny || r < minFillet) minFillet = r; hasAny = true; }
                        }
                    } catch { }
                    // This sits outside the inner try, so one unreadable feature doesn't stop the
                    // walk. An exception here jumps to the outer catch before the results are
                    // stored.
                    f = f.GetNextFeature();
                }
                m.MinFilletReadable = hasAny;
                m.MinFilletRadiusMM = hasAny ? minFillet * 1000.0 : -1;
            } catch { }
            return m;
        }

        private void ReadAssemblyInfo(dynamic d, DocSnapshot snap) {
            var ai = snap.Asm;
            try {
                object comps = d.GetComponents(false);
                // The number of returned components becomes TopLevelCount and is reused as the
                // count passed to the interference check.
                if (comps is object[]) { var arr = (object[])comps; ai.TopLevelCount = arr.Length; CollectComponentNames(arr, ai.OccurrenceNames); }
            } catch { }
            try {
                object comps2 = d.GetComponents(false);
                object i1 = null; object i2 = null;
                // i1 and i2 come back as parallel arrays of components, so index ii pairs i1[ii]
                // with i2[ii].
                d.ToolsCheckInterference2(ai.TopLevelCount, comps2, true, out i1, out i2);
                if (i1 is object[]) {
                    int k = ((object[])i1).Length;
                    if (k > 0) {
                        // State 1 means interferences were found. At most 50 pairs are recorded,
                        // e.g. 80 found gives 50 entries. With none found the state isn't touched,
                        // and any exception sets state 2 with its message.
                        ai.InterferenceState = 1;
                        for (int ii = 0; ii < k && ii < 50; ii++) {
                            var pr = new InterferencePair();
                            try {
                                dynamic comp1 = ((object[])i1)[ii]; dynamic comp2 = null;
                                // When i2 is shorter, comp2 stays null, Name2 fails to read and
                                // stays unset, and the pair is still added.
                                if (i2 is object[] && ii < ((object[])i2).Length) comp2 = ((object[])i2)[ii];
                                try { pr.Name1 = Convert.ToString(comp1.Name2); } catch { }
                                try { pr.Name2 = Convert.ToString(comp2.Name2); } catch { }
                                ai.Interferences.Add(pr);
                            } catch { }
                        }
                    }
                }
            } catch (Exception e) { ai.InterferenceState = 2; ai.InterferenceError = e.Message; }
        }

        /// <summary>
        /// Depth-first: each component's name comes before the names of its children.
        /// </summary>
        private void CollectComponentNames(object comps, List<string> names) {
            try {
                var arr = (object[])comps;
                foreach (var c in arr) {
                    try {
                        dynamic comp = c;
                        names.Add(Convert.ToString(comp.Name2));
                        object kids = comp.GetChildren();
                        if (kids is object[] && ((object[])kids).Length > 0) CollectComponentNames(kids, names);
                    } catch { }
                }
            } catch { }
        }

        /// <summary>
        /// Each sheet is activated in turn to read its views, so afterwards the drawing is left on
        /// the last listed sheet.
        /// </summary>
        private void ReadDrawingInfo(dynamic d, DocSnapshot snap) {
            try {
                object sheetNames = d.GetSheetNames();
                string[] names = null;
                if (sheetNames is string[]) names = (string[])sheetNames;
                // Sheet names are accepted as either string[] or object[].
                if (sheetNames is object[]) names = Array.ConvertAll<object, string>((object[])sheetNames, o => Convert.ToString(o));
                if (names == null || names.Length == 0) return;
                foreach (string n in names) {
                    var sh = new SheetInfo { Name = n };
                    try {
                        d.ActivateSheet(n);
                        object vs = d.GetCurrentSheet().GetViews();
                        if (vs is object[]) {
                            sh.ViewCount = ((object[])vs).Length;
                            foreach (dynamic view in (object[])vs) {
                                // Note texts from all views of the sheet go into one list.
                                try { dynamic notes = view.GetNotes(); if (notes is object[]) { foreach (dynamic note in (object[])notes) { try { sh.NotesTexts.Add(Convert.ToString(note.GetText())); } catch { } } } } catch { }
                            }
                        }
                    } catch { }
                    // The sheet is added even if reading its views failed, then carrying only its
                    // name.
                    snap.Sheets.Add(sh);
                }
            } catch { }
        }

        private void ReadOpenDocs(DocSnapshot snap) {
            try {
                object docs = mSwApp.GetDocuments();
                if (!(docs is object[])) return;
                foreach (dynamic doc in (object[])docs) {
                    var di = new DocInfo();
                    try { di.Name = Convert.ToString(doc.GetTitle()); } catch { }
                    // Documents that are not parts, and those whose type can't be read, are
                    // skipped and their DocInfo is dropped.
                    try { if ((int)doc.GetType() != (int)swDocumentTypes_e.swDocPART) continue; } catch { continue; }
                    di.Props = ReadProps(doc);
                    di.Material = AppState.GetProp(di.Props, new[] { "Material", "材料", "材质" });
                    // Falls back to the part's active-configuration material only when the
                    // property lookup returns an empty string.
                    if (di.Material == "") { di.Material = ReadMaterial(doc); }
                    snap.OpenDocs.Add(di);
                }
            } catch { }
        }
    }
}
