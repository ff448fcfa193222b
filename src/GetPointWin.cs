/*
 * Small always-on-top window for picking a screen coordinate. btnBeginGet shrinks the window,
 * opens CopyScreenFormPoint modally with a RetPoinCallBack bound to this window, then restores the
 * size. The callback stores the clicked point in pickedPoint and shows it in tbPoint. tbOk copies
 * pickedPoint to GlobalValues.zbTempX/Y and closes; cancel closes without touching the globals.
 */
using FenteVia.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace FenteVia
{
    /// <summary>
    /// GetPointWin.xaml 的交互逻辑
    /// </summary>
    public partial class GetPointWin : Window
    {
        /// <summary>
        /// -1 is the Win32 HWND_TOPMOST value for the hWndInsertAfter argument of SetWindowPos.
        /// </summary>
        static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        System.Drawing.Point pickedPoint;
        private const int SWP_SHOWWINDOW = 0x0040;

        public GetPointWin()
        {
            InitializeComponent();
            // If no point was picked, OK publishes this (0,0).
            pickedPoint = new System.Drawing.Point(0, 0);
            tbPoint.Text = "[坐标]";
        }

        private void btnBeginGet_Click(object sender, RoutedEventArgs e)
        {
            btnBeginGet.Content = "正在获取";
            btnBeginGet.Foreground = new SolidColorBrush(Color.FromRgb(255, 0, 0));
            tbPoint.Text = "请点击鼠标";
            RetPoinCallBack r = new RetPoinCallBack(this);
            double dWidthTemp = this.Width;
            double dHeightTemp = this.Height;
            // Shrunk to 1x1 so it covers at most one pixel while the full-screen capture is taken
            // and clicked.
            this.Width = 1;
            this.Height = 1;
            CopyScreenFormPoint cs = new CopyScreenFormPoint();
            cs.setPointCallBack(r);
            // Blocks until the capture form closes, so by the time the size is restored the
            // callback has already run.
            cs.ShowDialog();
            this.Width = dWidthTemp;
            this.Height = dHeightTemp;
            btnBeginGet.Content = "获取坐标";
            btnBeginGet.Foreground = new SolidColorBrush(Color.FromRgb(9, 141, 141));
        }

        private void tbOk_Click(object sender, RoutedEventArgs e)
        {
            Tools.GlobalValues.zbTempX = pickedPoint.X;
            Tools.GlobalValues.zbTempY = pickedPoint.Y;
            
            Console.WriteLine("getPoint X:" + pickedPoint.X.ToString() + "Y:" + pickedPoint.Y.ToString());
            Close();
        }

        private void tbCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //强制将窗口置顶
            IntPtr h = new WindowInteropHelper(this).Handle;
            //调用api函数，改变窗口的Z序
            SetWindowPos(h, HWND_TOPMOST, 30, 30, 226, 360, SWP_SHOWWINDOW);
        }

        /// <summary>
        /// Nested so it can write this window's private pickedPoint field and its tbPoint control.
        /// </summary>
        class RetPoinCallBack : Tools.IPointCallBack
        {
            GetPointWin gPointWin;
            public RetPoinCallBack(GetPointWin getPointWin)
            {
                gPointWin = getPointWin;
            }
            public void retPoint(System.Drawing.Point p)
            {
                // The point is in the capture form's picture-box coordinates.
                gPointWin.pickedPoint = p;
                gPointWin.tbPoint.Text = "[" + gPointWin.pickedPoint.X.ToString() + "," + gPointWin.pickedPoint.Y.ToString() + "]";
            }
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
