namespace DorvoRia.Core {
    /// <summary>九个按钮的命令</summary>
    public static class Checks {
        public static void PartCheck() { }
        public static void AssemblyCheck() { }
        public static void DrawingCheck() { }
        public static void ExportReport() { }
        public static void Help() { }
        public static void CirclipQuery() { }
        public static void KeywayQuery() { }
        public static void OringQuery() { }
        public static void BearingRingQuery() { }
    }
}
