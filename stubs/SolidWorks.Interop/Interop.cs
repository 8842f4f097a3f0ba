// 替身：SolidWorks 的互操作程序集（SolidWorks 在此无法运行）。只有 SwAddin.cs 与 SolidWorksHost.cs 经类型引用用到的类型和成员。
namespace SolidWorks.Interop.swconst {
    public enum swDocumentTypes_e { swDocNONE = 0, swDocPART = 1, swDocASSEMBLY = 2, swDocDRAWING = 3 }
    public enum swCommandTabButtonTextDisplayStyle_e { swCommandTabButton_TextHorizontal }
}

namespace SolidWorks.Interop.swpublished {
    public interface ISwAddin { bool ConnectToSW(object ThisSW, int Cookie); bool DisconnectFromSW(); }
}

namespace SolidWorks.Interop.sldworks {
    public interface ISldWorks {
        ModelDoc2 IActiveDoc2 { get; }
        object GetDocuments();
        ICommandManager GetCommandManager(int cookie);
        bool SetAddinCallbackInfo(int moduleHandle, object callback, int cookie);
    }
    public interface ModelDoc2 { int GetType(); ModelDocExtension Extension { get; } }
    public interface ModelDocExtension { object GetCommandTabs(); void set_CommandTabVisible(int index, bool visible); string ActiveCommandTab { get; set; } }
    public interface ICommandManager {
        ICommandGroup CreateCommandGroup(int userId, string title, string toolTip, string hint, int position);
        ICommandTab GetCommandTab(int docType, string name);
        ICommandTab AddCommandTab(int docType, string name);
        bool RemoveCommandGroup2(int userId, bool runtimeOnly);
    }
    public interface ICommandGroup {
        string LargeIconList { get; set; }
        string SmallIconList { get; set; }
        bool HasToolbar { get; set; }
        bool HasMenu { get; set; }
        int AddCommandItem2(string name, int position, string hint, string toolTip, int imageIndex, string callback, string enableMethod, int userId, int menuTbOption);
        bool Activate();
        int get_CommandID(int index);
    }
    public interface ICommandTab { int GetCommandTabBoxCount(); object CommandTabBoxes(); ICommandTabBox AddCommandTabBox(); }
    public interface ICommandTabBox { bool AddCommands(int[] commandIds, int[] textStyles); }
    public delegate int DSldWorksEvents_ActiveDocChangeNotifyEventHandler();
    public interface DSldWorksEvents_Event { event DSldWorksEvents_ActiveDocChangeNotifyEventHandler ActiveDocChangeNotify; }
}
