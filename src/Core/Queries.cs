/*
 * Answers four diameter-based size lookups from tables held in this half of the partial class.
 * Each button goes through Query, which measures the selected cylinder through the host or,
 * failing that, asks for a number. Query then passes the diameter to a lookup function and shows
 * its text. The tables are flat arrays read in fixed-width rows: each loop index points at the
 * start of a row, and the other columns are read by offset. Circlip and BearingRing share the row
 * search CirclipRow, Keyway matches range rows, and Oring lists every section that fits.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace DorvoRia.Core {
    /// <summary>四项标准查询：直径取自所选圆柱面，没有时弹窗输入。查表部分（Circlip 等）不开窗口。</summary>
    public static partial class Checks {
        public static void CirclipQuery() { Query("卡簧槽查询", Circlip); }
        public static void KeywayQuery() { Query("键槽查询", Keyway); }
        public static void OringQuery() { Query("O型密封圈查询", Oring); }
        public static void BearingRingQuery() { Query("轴承挡圈查询", BearingRing); }

        // 卡簧槽，每行：d1，轴用 (GB/T 894) 槽径 d2、槽宽 m，孔用 (GB/T 893) 槽径 d2、槽宽 m
        private static readonly double[] CirclipTable = {
            10, 9.6, 1.1, 10.4, 1.1, 12, 11.5, 1.1, 12.5, 1.1, 14, 13.4, 1.1, 14.6, 1.1, 15, 14.3, 1.1, 15.7, 1.1, 16, 15.2, 1.1, 16.8, 1.1,
            17, 16.2, 1.1, 17.8, 1.1, 18, 17, 1.3, 19, 1.1, 20, 19, 1.3, 21, 1.1, 22, 21, 1.3, 23, 1.1, 25, 23.9, 1.3, 26.2, 1.3,
            28, 26.6, 1.6, 29.4, 1.3, 30, 28.6, 1.6, 31.4, 1.3, 32, 30.3, 1.6, 33.7, 1.3, 35, 33, 1.6, 37, 1.6, 38, 36, 1.85, 40, 1.6,
            40, 37.5, 1.85, 42.5, 1.85, 42, 39.5, 1.85, 44.5, 1.85, 45, 42.5, 1.85, 47.5, 1.85, 48, 45.5, 1.85, 50.5, 1.85, 50, 47, 2.15, 53, 2.15,
            55, 52, 2.15, 58, 2.15, 60, 57, 2.15, 63, 2.15, 65, 62, 2.65, 68, 2.65, 70, 67, 2.65, 73, 2.65, 75, 72, 2.65, 78, 2.65,
            80, 76.5, 2.65, 83.5, 2.65, 85, 81.5, 3.15, 88.5, 3.15, 90, 86.5, 3.15, 93.5, 3.15, 95, 91.5, 3.15, 98.5, 3.15, 100, 96.5, 3.15, 103.5, 3.15 };
        // 平键键槽 GB/T 1095，每行：lo < d <= hi，键 b、h，轴槽深 t1，毂槽深 t2
        private static readonly double[] KeywayTable = {
            6, 8, 2, 2, 1.2, 1.0, 8, 10, 3, 3, 1.8, 1.4, 10, 12, 4, 4, 2.5, 1.8, 12, 17, 5, 5, 3.0, 2.3, 17, 22, 6, 6, 3.5, 2.8,
            22, 30, 8, 7, 4.0, 3.3, 30, 38, 10, 8, 5.0, 3.3, 38, 44, 12, 8, 5.0, 3.3, 44, 50, 14, 9, 5.5, 3.8, 50, 58, 16, 10, 6.0, 4.3,
            58, 65, 18, 11, 7.0, 4.4, 65, 75, 20, 12, 7.5, 4.9, 75, 85, 22, 14, 9.0, 5.4, 85, 95, 25, 14, 9.0, 5.4, 95, 110, 28, 16, 10.0, 6.4,
            110, 130, 32, 18, 11.0, 7.4, 130, 150, 36, 20, 12.0, 8.4, 150, 170, 40, 22, 13.0, 9.4, 170, 200, 45, 25, 15.0, 10.4, 200, 230, 50, 28, 17.0, 11.4 };
        // O 型圈截面 GB/T 3452.1 与径向静密封沟槽 GB/T 3452.3，每行：截面 d2，槽宽 b，槽深 t
        private static readonly double[] OringTable = { 1.8, 2.4, 1.38, 2.65, 3.6, 2.07, 3.55, 4.8, 2.74, 5.3, 7.1, 4.19, 7.0, 9.5, 5.67 };

        /// <summary>
        /// Formats to at most two decimals with trailing zeros dropped: 1.10 gives "1.1" and 3.0
        /// gives "3".
        /// </summary>
        private static string F(double x) { return x.ToString("0.##"); }

        /// <summary>最接近 d 且相差不超过 0.5 mm 的卡簧行首下标，没有时 -1</summary>
        private static int CirclipRow(double d) {
            int best = -1;
            // Steps over 5-value rows. A later row replaces best only when strictly closer, so on
            // a tie the smaller d1 wins. For example, d = 24.6 is 0.4 from 25 and gives that row,
            // while d = 39.2 is 1.2 from 38 and 0.8 from 40, so the result is -1.
            for (int i = 0; i < CirclipTable.Length; i += 5)
                if (Math.Abs(CirclipTable[i] - d) <= 0.5 && (best < 0 || Math.Abs(CirclipTable[i] - d) < Math.Abs(CirclipTable[best] - d))) best = i;
            return best;
        }

        /// <summary>
        /// i must be a row start from CirclipRow. Offsets 1 and 2 are the shaft groove columns;
        /// Circlip reads offsets 3 and 4 for the bore.
        /// </summary>
        private static string ShaftCirclip(int i) { return "轴用 (GB/T 894) d1 = " + F(CirclipTable[i]) + "：槽径 d2 = " + F(CirclipTable[i + 1]) + "，槽宽 m = " + F(CirclipTable[i + 2]); }

        public static string Circlip(double d) {
            int i = CirclipRow(d);
            if (i < 0) return "d = " + F(d) + " mm：没有标准卡簧（表内 10~100 mm）";
            return "d = " + F(d) + " mm\n" + ShaftCirclip(i) + "\n孔用 (GB/T 893) d1 = " + F(CirclipTable[i]) + "：槽径 d2 = " + F(CirclipTable[i + 3]) + "，槽宽 m = " + F(CirclipTable[i + 4]);
        }

        public static string Keyway(double d) {
            // Rows are half-open ranges lo < d ≤ hi, so a boundary diameter belongs to the lower
            // row: d = 8 gives b × h = 2 × 2, and d = 8.01 gives 3 × 3. The range limits and key
            // sizes are printed with default formatting, not F.
            for (int i = 0; i < KeywayTable.Length; i += 6)
                if (d > KeywayTable[i] && d <= KeywayTable[i + 1])
                    return "d = " + F(d) + " mm（" + KeywayTable[i] + " < d ≤ " + KeywayTable[i + 1] + "，GB/T 1095）\n平键 b × h = " + KeywayTable[i + 2] + " × " + KeywayTable[i + 3] +
                        "\n轴槽深 t1 = " + F(KeywayTable[i + 4]) + "，毂槽深 t2 = " + F(KeywayTable[i + 5]);
            // This is reached for d ≤ 6, for d > 230, and for NaN.
            return "d = " + F(d) + " mm：不在键槽表内（6 < d ≤ 230 mm）";
        }

        public static string Oring(double d) {
            var sb = new StringBuilder("轴径 d = " + F(d) + " mm，径向静密封沟槽（GB/T 3452.3）：");
            bool any = false;
            for (int i = 0; i < OringTable.Length; i += 3) {
                // The groove bottom is the shaft diameter less twice the groove depth, and
                // sections leaving no positive bottom are skipped. For example, d = 10 gives
                // bottoms 7.24, 5.86, 4.52 and 1.62 and drops the 7.0 section (10 − 11.34 < 0).
                double bottom = d - 2 * OringTable[i + 2];
                if (bottom <= 0) continue;
                sb.Append("\n截面 d2 = " + F(OringTable[i]) + "：槽宽 b = " + F(OringTable[i + 1]) + "，槽深 t = " + F(OringTable[i + 2]) + "，槽底直径 = " + F(bottom));
                any = true;
            }
            // Happens when d ≤ 2.76, twice the smallest groove depth.
            if (!any) return "d = " + F(d) + " mm：太小，没有可用的 O 型圈截面";
            // Concatenating the StringBuilder with a string calls its ToString.
            return sb + "\nO 型圈内径 d1 取等于或略小于槽底直径（GB/T 3452.1）";
        }

        public static string BearingRing(double d) {
            int i = CirclipRow(d);
            // The shoulder sizes are plain ratios of d and are shown even when no circlip matches:
            // d = 40 gives h = 2.8~4 mm and a shoulder diameter of 45.6~48 mm.
            return "d = " + F(d) + " mm\n挡圈：" + (i < 0 ? "没有标准卡簧（表内 10~100 mm）" : ShaftCirclip(i)) +
                "\n定位挡边：高度 h = " + F(0.07 * d) + "~" + F(0.1 * d) + " mm，挡边直径 " + F(1.14 * d) + "~" + F(1.2 * d) + " mm";
        }

        private static void Query(string title, Func<double, string> lookup) {
            string face;
            double d = AppState.Host.PickCylinderDiameterMM(out face);
            // !(d > 0) also catches NaN, which a d <= 0 test would let through.
            if (!(d > 0)) {
                string text = AskDiameter(title);
                // Cancel ends the command without any message.
                if (text == null) return;
                // An empty entry fails TryParse and gets the invalid-diameter message. Parsing
                // uses the current culture's number format.
                if (!double.TryParse(text, out d) || !(d > 0)) { MessageBox.Show("请输入有效的直径", title); return; }
            }
            MessageBox.Show(lookup(d), title);
        }

        /// <summary>四项查询共用的直径输入框，取消时返回 null</summary>
        private static string AskDiameter(string title) {
            using (var f = new Form { Text = title, ClientSize = new System.Drawing.Size(260, 80), FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterScreen }) {
                var box = new TextBox { Left = 100, Top = 12, Width = 145 };
                var ok = new Button { Text = "确定", Left = 90, Top = 45, DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "取消", Left = 170, Top = 45, DialogResult = DialogResult.Cancel };
                f.Controls.AddRange(new Control[] { new Label { Text = "直径 (mm)：", Left = 10, Top = 15, Width = 90 }, box, ok, cancel });
                // Enter presses OK and Esc presses Cancel, and the buttons' DialogResult values
                // close the dialog.
                f.AcceptButton = ok; f.CancelButton = cancel;
                // The text is read inside the using block, before the form is disposed.
                return f.ShowDialog() == DialogResult.OK ? box.Text.Trim() : null;
            }
        }
    }
}
