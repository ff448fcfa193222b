/*
 * Busy window that shows a caller-supplied message and keeps itself on top. The message is set in
 * the constructor. Loaded creates and starts a five-second timer that re-asserts Topmost and
 * Activate. Closed stops the timer if it was ever created. Unlike WpfWaitingBox, it sets no global
 * flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FenteVia
{
    /// <summary>
    /// WpfWaitingTextBox.xaml 的交互逻辑
    /// </summary>
    public partial class WpfWaitingTextBox : Window
    {
        public WpfWaitingTextBox(string sMsg)
        {
            InitializeComponent();
            this.ShowInTaskbar = false;

            this.Topmost = true;
            this.Activate();//激活窗口

            // The text is fixed when the window is built; nothing in this class changes it
            // afterwards.
            this.tbMsg.Text = sMsg;

        }

        /// <summary>
        /// Stays null until Window_Loaded creates the timer, which is why Window_Closed checks it
        /// before stopping.
        /// </summary>
        System.Windows.Threading.DispatcherTimer TopmostTimer = null;


        //定时器
        private void timeCycle(object sender, EventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("等待窗口置顶");
            this.Topmost = true;
            this.Activate();//激活窗口
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("等待窗口关闭");
            //Loaded 之前就关闭时定时器还没建立
            if (TopmostTimer != null)
            {
                TopmostTimer.Stop();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //置顶定时器
            this.TopmostTimer = new System.Windows.Threading.DispatcherTimer();
            this.TopmostTimer.Tick += new System.EventHandler(this.timeCycle);
            // Fixed five-second interval; it does not follow GlobalValues.TopmostRate.
            this.TopmostTimer.Interval = TimeSpan.FromSeconds(5);
            this.TopmostTimer.Start();

        }
    }
}
