/*
 * Busy window shown while a transaction runs; it signals other threads through
 * GlobalValues.IsTranRunning. Loaded sets the flag to true and starts a five-second timer that
 * keeps the window on top. Closed clears the flag and stops the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using FenteVia.Tools;

namespace FenteVia
{
    /// <summary>
    /// WpfWaitingBox.xaml 的交互逻辑
    /// </summary>
    public partial class WpfWaitingBox : Window
    {
        public WpfWaitingBox()
        {
            InitializeComponent();
            this.ShowInTaskbar = false;

            this.Topmost = true;
            this.Activate();//激活窗口
        }

        /// <summary>
        /// Stays null until Window_Loaded creates the timer, which is why Window_Closed checks it.
        /// </summary>
        System.Windows.Threading.DispatcherTimer TopmostTimer = null;


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //通知后台线程，交易开始
            GlobalValues.IsTranRunning = true;

            //置顶定时器
            this.TopmostTimer = new System.Windows.Threading.DispatcherTimer();
            this.TopmostTimer.Tick += new System.EventHandler(this.timeCycle);
            // Fixed five-second interval; this window does not use GlobalValues.TopmostRate.
            this.TopmostTimer.Interval = TimeSpan.FromSeconds(5);
            this.TopmostTimer.Start();

        }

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

            //通知后台线程，交易结束
            GlobalValues.IsTranRunning = false;

            //Loaded 之前就关闭时定时器还没建立
            if (TopmostTimer != null)
            {
                TopmostTimer.Stop();
            }
        }
    }
}
