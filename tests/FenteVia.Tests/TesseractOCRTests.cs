using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using FenteVia.Tools;
using Xunit;

namespace FenteVia.Tests
{
    /// <summary>
    /// 截屏识别金额：需要X显示（.ci/run 在没有 DISPLAY 时启动 Xvfb）
    /// </summary>
    public class TesseractOCRTests
    {
        [Fact]
        public void GetAmountReadsTheAmountShownInTheRegion()
        {
            // The base directory ends with a separator; AppPath is kept without one.
            GlobalValues.AppPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            // 与 MainWin 构造时从 cfg 的 OrcConfig 读入的一样：区域、缩放、灰度、黑白、自动截取。
            // 区域从屏幕左上角起：截屏按整屏大小取块，Mono 在 X11 上不裁剪超出屏幕的部分
            GlobalValues.scStartX = 0;
            GlobalValues.scStartY = 0;
            GlobalValues.scEndX = 400;
            GlobalValues.scEndY = 100;
            GlobalValues.scScale = 100;
            GlobalValues.scGrayFlag = true;
            GlobalValues.scBlackFlag = true;
            GlobalValues.scAutoCutFlag = true;
            GlobalValues.scManualFlag = false;

            // 收银屏上：浅灰边框的金额框（右边超出区域），框外左边一个小的数字；
            // 黑白化后边框消失，自动截取按边框把框外的数字裁掉
            string amount = "128.50", other = "2";
            using (Form form = new Form())
            using (Font big = new Font(FontFamily.GenericSansSerif, 40))
            using (Font small = new Font(FontFamily.GenericSansSerif, 16))
            using (Pen border = new Pen(Color.FromArgb(200, 200, 200), 2))
            {
                form.FormBorderStyle = FormBorderStyle.None;
                form.StartPosition = FormStartPosition.Manual;
                // The form covers the 400 by 100 region from the screen's corner, so the capture
                // sees only the form.
                form.Bounds = new Rectangle(0, 0, 500, 200);
                form.BackColor = Color.White;
                form.Paint += (s, e) =>
                {
                    // The box runs from x 120 to 480, past the region's right edge at 400.
                    e.Graphics.DrawRectangle(border, 120, 8, 360, 84);
                    // This "2" lies inside the region but left of the box, so auto-cut has to drop
                    // it.
                    e.Graphics.DrawString(other, small, Brushes.Black, 30, 35);
                    e.Graphics.DrawString(amount, big, Brushes.Black, 140, 15);
                };
                form.Show();

                Paint(form);
                Assert.Equal("128.50", TesseractOCR.getAmount());
                // 区域无效截屏失败：不识别上次留下的截图
                GlobalValues.scEndX = GlobalValues.scStartX;
                Assert.Equal("", TesseractOCR.getAmount());
                GlobalValues.scEndX = 400;

                // Text with no digits must give an empty amount.
                amount = "TOTAL";
                other = "";
                Paint(form);
                Assert.Equal("", TesseractOCR.getAmount());
            }
        }

        /// <summary>
        /// Repaint, then pump messages for 500 ms so the drawing reaches the screen before the
        /// capture.
        /// </summary>
        private static void Paint(Form form)
        {
            form.Refresh();
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 500)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
