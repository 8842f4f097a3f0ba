/*
 * Runs as a COM-visible SolidWorks add-in that builds a command group of nine buttons when
 * SolidWorks connects to it; each button calls a check or lookup in the core library. ConnectToSW
 * stores the application and cookie, publishes a host wrapper to shared state, and calls
 * EnsureAll. EnsureAll also runs on every active-document change: it creates the group once, puts
 * its commands on a tab for part, assembly and drawing documents, then tries to show and activate
 * that tab. The group and its item indexes stay in fields for reuse, and DisconnectFromSW unhooks
 * the event and removes the group. Static members write the registry keys SolidWorks reads to list
 * the add-in, and load the core library from this add-in's folder.
 */
using DorvoRia.Core;
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;
using System.Windows.Forms;

namespace DorvoRia.SolidWorksLink
{
    /// <summary>
    /// SolidWorks 插件：自定义标准工具栏按钮 + CommandManager Tab。
    /// </summary>
    [ComVisible(true), Guid("4A7E023E-EDD8-4642-B337-425E02394C81"), ProgId("DorvoRia.SolidWorksLink.SwAddin"), ClassInterface(ClassInterfaceType.AutoDual)]
    public partial class SwAddin : ISwAddin
    {
        /// <summary>
        /// Must equal the Guid attribute on the class, because SolidWorks uses the key named by
        /// this CLSID to find the COM class to create.
        /// </summary>
        private const string AddinClsid = "{4A7E023E-EDD8-4642-B337-425E02394C81}";
        /// <summary>
        /// Serves as the registry title, the command group name and the tab name; MakeTabVisible
        /// finds the tab by comparing names to this exact string.
        /// </summary>
        private const string Title = "DorvoRia Res";
        /// <summary>
        /// The same id goes to CreateCommandGroup and RemoveCommandGroup2, so both must keep using
        /// this one constant.
        /// </summary>
        private const int GroupId = 23130;

        private ISldWorks mSwApp;
        /// <summary>
        /// Cookie from ConnectToSW, needed by every GetCommandManager call and by
        /// SetAddinCallbackInfo.
        /// </summary>
        private int mCookie;
        private DSldWorksEvents_Event mSwEvents;
        /// <summary>
        /// Stays null until SetupCommandGroup runs to the end, so EnsureAll retries creation on the
        /// next document change after a failure.
        /// </summary>
        private ICommandGroup mCmdGroup;
        private readonly object mTabLock = new object();

        /// <summary>
        /// Item indexes from AddCommandItem2 in button order; they are set together with mCmdGroup,
        /// so they are non-null whenever the group is.
        /// </summary>
        private int[] mCmdIndexes;

        // 注册 AssemblyResolve：常规搜索失败时，从本插件所在目录加载 DorvoRia.Core.dll
        static SwAddin()
        {
            // Runs only when normal probing fails; the process base directory belongs to the host
            // executable, so a dependency beside this dll is not found there.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                try
                {
                    // A full name with version and culture reduces to its simple name, so any
                    // requested version of the core library matches the local file.
                    string fileName = new AssemblyName(args.Name).Name;
                    if (fileName == "DorvoRia.Core")
                    {
                        string dir = Path.GetDirectoryName(typeof(SwAddin).Assembly.Location);
                        string candidate = Path.Combine(dir, "DorvoRia.Core.dll");
                        if (File.Exists(candidate)) return Assembly.LoadFrom(candidate);
                    }
                }
                catch { }
                // Other names, a missing file or any exception return null so the runtime reports
                // the load failure as usual.
                return null;
            };
        }

        // ========== COM 注册（regasm 调用） ==========

        [ComRegisterFunction]
        public static void RegisterFunction(Type t)
        {
            // Writing under LocalMachine needs elevated rights, so registration must run as
            // administrator; this key lists the add-in with its title and description.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\SolidWorks\Addins\" + AddinClsid))
            {
                key.SetValue(null, 1);
                key.SetValue("Title", Title);
                key.SetValue("Description", "零件、装配、工程图检查与标准件查询");
            }
            // This per-user startup key covers only the user who ran registration.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\SolidWorks\AddInsStartup\" + AddinClsid))
            {
                key.SetValue(null, 1);
            }
        }

        [ComUnregisterFunction]
        public static void UnregisterFunction(Type t)
        {
            // Passing false means missing keys do not throw, so unregistering twice is harmless.
            Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\SolidWorks\Addins\" + AddinClsid, false);
            Registry.CurrentUser.DeleteSubKey(@"Software\SolidWorks\AddInsStartup\" + AddinClsid, false);
        }

        // ========== 回调 ==========

        private int OnActiveDocChange()
        {
            EnsureAll();
            return 0;
        }

        private void EnsureAll()
        {
            // The lock keeps overlapping calls from creating a second group or adding duplicate
            // tab boxes.
            lock (mTabLock)
            {
                try
                {
                    if (mCmdGroup == null)
                    {
                        SetupCommandGroup();
                        Log("SetupCommandGroup: " + (mCmdGroup != null ? "OK" : "NULL"));
                    }
                    if (mCmdGroup != null)
                    {
                        // Runs on every call; AddCommandManagerTabs itself skips tabs that already
                        // hold commands.
                        AddCommandManagerTabs();
                    }
                    // Called even when no group exists, so the log still records which tabs the
                    // document has.
                    MakeTabVisible();
                }
                catch (System.Exception ex)
                {
                    Log("EnsureAll 异常: " + ex.Message);
                }
            }
        }

        public bool ConnectToSW(object ThisSW, int Cookie)
        {
            mSwApp = (ISldWorks)ThisSW;
            mCookie = Cookie;
            // Published before any button can be clicked, so the core checks can reach SolidWorks
            // through the shared state.
            AppState.Host = new SolidWorksHost(mSwApp);
            // The event interface is needed to subscribe; the same object is kept so
            // DisconnectFromSW can unsubscribe.
            mSwEvents = (DSldWorksEvents_Event)mSwApp;
            mSwEvents.ActiveDocChangeNotify += OnActiveDocChange;
            // Initial call covers a document that is already open when the add-in loads.
            EnsureAll();
            return true;
        }

        public bool DisconnectFromSW()
        {
            Log("DisconnectFromSW 被调用!");
            // Unsubscribing first stops a document change from rebuilding the group during
            // teardown; removal errors are ignored so disconnect still returns true.
            mSwEvents.ActiveDocChangeNotify -= OnActiveDocChange;
            try
            {
                ICommandManager cmdMgr = mSwApp.GetCommandManager(mCookie);
                cmdMgr.RemoveCommandGroup2(GroupId, true);
            }
            catch { }
            return true;
        }

        /// <summary>
        /// Returns 1 for every button, so no button's state depends on the document type.
        /// </summary>
        public int EnableMethod() { return 1; }

        // ========== 命令组 ==========

        private void SetupCommandGroup()
        {
            try
            {
                ICommandManager cmdMgr = mSwApp.GetCommandManager(mCookie);
                // Registers this object as the callback target, so the callback names passed to
                // AddCommandItem2 resolve to the public methods below.
                mSwApp.SetAddinCallbackInfo(0, this, mCookie);
                    string iconList = "";
                    // If building the icon strip fails, iconList stays empty and the group is
                    // created without icons.
                    try { iconList = SwIcons.EnsureIcons(); } catch { }
                    ICommandGroup cmdGroup = cmdMgr.CreateCommandGroup(GroupId, Title, Title, "",
                        -1);
                if (cmdGroup == null) return;
                if (iconList != "")
                {
                    try { cmdGroup.LargeIconList = iconList; } catch { }
                    try { cmdGroup.SmallIconList = iconList; } catch { }
                }

                // For each item, the image index (0 to 8) is its position in the strip from
                // SwIcons, and its callback string names a method below; array order sets the
                // button order on the tabs.
                int[] cmdIndex = new int[9];
                cmdIndex[0] = cmdGroup.AddCommandItem2("零件检查", -1, "对当前零件进行三维标注、公差配合、GMP 检查", "零件检查", 0, "PartCheck", "EnableMethod", 0, 1);
                cmdIndex[1] = cmdGroup.AddCommandItem2("装配检查", -1, "对当前装配进行 GMP、密封、干涉、外购件检查", "装配检查", 1, "AssemblyCheck", "EnableMethod", 1, 1);
                cmdIndex[2] = cmdGroup.AddCommandItem2("工程图检查", -1, "对当前工程图进行标注与 spec 技术要求检查", "工程图检查", 2, "DrawingCheck", "EnableMethod", 2, 1);
                cmdIndex[3] = cmdGroup.AddCommandItem2("导出报告", -1, "导出检查报告(Excel/CSV)", "导出报告", 3, "ExportReport", "EnableMethod", 3, 1);
                cmdIndex[4] = cmdGroup.AddCommandItem2("使用说明", -1, "查看检查项清单与使用说明", "使用说明", 4, "Help", "EnableMethod", 4, 1);
				cmdIndex[5] = cmdGroup.AddCommandItem2("卡簧槽查询", -1, "轴用/孔用弹性挡圈槽尺寸查询 (GB/T 894)", "卡簧槽查询", 5, "CirclipQuery", "EnableMethod", 5, 1);
				cmdIndex[6] = cmdGroup.AddCommandItem2("键槽查询", -1, "平键键槽尺寸查询 (GB/T 1095)", "键槽查询", 6, "KeywayQuery", "EnableMethod", 6, 1);
				cmdIndex[7] = cmdGroup.AddCommandItem2("O型密封圈查询", -1, "O 型密封圈设计与沟槽尺寸查询 (GB/T 3452.1)", "O型密封圈查询", 7, "OringQuery", "EnableMethod", 7, 1);
				cmdIndex[8] = cmdGroup.AddCommandItem2("轴承挡圈查询", -1, "轴承挡圈与挡边设计查询", "轴承挡圈查询", 8, "BearingRingQuery", "EnableMethod", 8, 1);

                try { cmdGroup.HasToolbar = true; } catch { }
                try { cmdGroup.HasMenu = true; } catch { }
                cmdGroup.Activate();

                // Assigned only after Activate succeeds, so any earlier exception leaves mCmdGroup
                // null for a retry.
                mCmdGroup = cmdGroup;
                mCmdIndexes = cmdIndex;
            }
            catch { }
        }

        // ========== CommandManager Tab ==========

        private void AddCommandManagerTabs()
        {
            try
            {
                ICommandManager cmdMgr = mSwApp.GetCommandManager(mCookie);
                // Each document type has its own tab list, so the same titled tab is looked up or
                // created three times.
                int[] docTypes = new int[] { (int)swDocumentTypes_e.swDocPART, (int)swDocumentTypes_e.swDocASSEMBLY, (int)swDocumentTypes_e.swDocDRAWING };
                for (int i = 0; i < docTypes.Length; i++)
                {
                    int docType = docTypes[i];
                    try
                    {
                        // Reusing an existing tab prevents duplicate tabs when EnsureAll runs on
                        // each document change.
                        ICommandTab cmdTab = cmdMgr.GetCommandTab(docType, Title);
                        if (cmdTab == null)
                        {
                            cmdTab = cmdMgr.AddCommandTab(docType, Title);
                        }
                        if (cmdTab != null)
                        {
                            int boxCount = cmdTab.GetCommandTabBoxCount();
                            bool hasOurCmds = false;
                            if (boxCount > 0)
                            {
                                // The boxes come back as untyped objects, so dynamic is used to
                                // call GetCommands; any box reporting one or more commands marks
                                // the tab as filled.
                                object boxesObj = cmdTab.CommandTabBoxes();
                                if (boxesObj is object[])
                                {
                                    object[] boxes = (object[])boxesObj;
                                    for (int bi = 0; bi < boxes.Length; bi++)
                                    {
                                        object box = boxes[bi];
                                        try
                                        {
                                            dynamic b = box;
                                            object idsObj = null, stylesObj = null;
                                            if (b.GetCommands(out idsObj, out stylesObj) > 0) hasOurCmds = true;
                                        }
                                        catch { }
                                    }
                                }
                            }
                            if (hasOurCmds)
                            {
                                Log("docType=" + docType + " 已有命令, 跳过");
                            }
                            else
                            {
                                // A new box receives every group command, converted from item
                                // index to command ID, with its text shown horizontally.
                                ICommandTabBox cmdBox = cmdTab.AddCommandTabBox();
                                int[] cmdIDs = new int[mCmdIndexes.Length];
                                int[] textDisplayStyles = new int[mCmdIndexes.Length];
                                for (int i2 = 0; i2 < mCmdIndexes.Length; i2++)
                                {
                                    cmdIDs[i2] = mCmdGroup.get_CommandID(mCmdIndexes[i2]);
                                    textDisplayStyles[i2] = (int)swCommandTabButtonTextDisplayStyle_e.swCommandTabButton_TextHorizontal;
                                }
                                cmdBox.AddCommands(cmdIDs, textDisplayStyles);
                                Log("docType=" + docType + " AddCommands " + cmdIDs.Length + " 个");
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        private void MakeTabVisible()
        {
            try
            {
                ModelDoc2 active = mSwApp.IActiveDoc2;
                if (active == null) { Log("MakeTabVisible: 无文档"); return; }
                ModelDocExtension ext = active.Extension;
                if (ext == null) return;
                // The names come back in tab order, and that index is what set_CommandTabVisible
                // expects.
                object tabNames = ext.GetCommandTabs();
                if (tabNames is string[])
                {
                    string[] names = (string[])tabNames;
                    Log("GetCommandTabs 共 " + names.Length + " 个");
                    for (int i = 0; i < names.Length; i++)
                    {
                        Log("  Tab[" + i + "]=" + names[i]);
                        if (names[i] == Title)
                        {
                            ext.set_CommandTabVisible(i, true);
                            try
                            {
                                ICommandManager cmdMgr = mSwApp.GetCommandManager(mCookie);
                                // This always fetches the part-document tab, whatever the active
                                // document type; dynamic is used to set Active.
                                dynamic tab = cmdMgr.GetCommandTab((int)swDocumentTypes_e.swDocPART, Title);
                                if (tab != null)
                                {
                                    tab.Active = true;
                                    Log("tab.Active=true");
                                }
                                else
                                {
                                    Log("GetCommandTab 返回 null");
                                }
                            }
                            catch (System.Exception exA) { Log("tab.Active 失败: " + exA.Message); }
                            // Each activation attempt has its own try, so one failing still lets
                            // the other run; the loop then stops at the first matching name.
                            try
                            {
                                ext.ActiveCommandTab = Title;
                                Log("ActiveCommandTab 已设");
                            }
                            catch (System.Exception exB) { Log("ActiveCommandTab 失败: " + exB.Message); }
                            return;
                        }
                    }
                    Log("未找到 " + Title);
                }
            }
            catch (System.Exception ex) { Log("MakeTabVisible 异常: " + ex.Message); }
        }

        // ========== 日志 ==========

        private static void Log(string msg)
        {
            try
            {
                // Appends to one file in the user's temp folder, adding a millisecond timestamp;
                // any write error is swallowed so logging never breaks a caller.
                string path = Path.Combine(Path.GetTempPath(), "DorvoRia_SW.log");
                File.AppendAllText(path, DateTime.Now.ToString("HH:mm:ss.fff") + " " + msg + Environment.NewLine);
            }
            catch { }
        }

        // ========== 按钮回调（方法名 = 回调名） ==========

        public void PartCheck() { Safe(Checks.PartCheck); }
        /// <summary>
        /// These public method names must match the callback strings given to AddCommandItem2,
        /// because SolidWorks calls them by name on the registered callback object.
        /// </summary>
        public void AssemblyCheck() { Safe(Checks.AssemblyCheck); }
        public void DrawingCheck() { Safe(Checks.DrawingCheck); }
        public void ExportReport() { Safe(Checks.ExportReport); }
        public void Help() { Safe(Checks.Help); }
        public void CirclipQuery() { Safe(Checks.CirclipQuery); }
        public void KeywayQuery() { Safe(Checks.KeywayQuery); }
        public void OringQuery() { Safe(Checks.OringQuery); }
        public void BearingRingQuery() { Safe(Checks.BearingRingQuery); }
        /// <summary>
        /// Shows any exception in a message box, so a failing check never propagates into
        /// SolidWorks.
        /// </summary>
        private static void Safe(Action action)
        {
            try { action(); }
            catch (Exception ex) { MessageBox.Show("执行出错: " + ex.Message); }
        }
    }
}
