/*
 * Modal yes/no confirmation window whose DialogResult is the caller's answer. A DispatcherTimer
 * started in the constructor keeps re-asserting Topmost and Activate every
 * GlobalValues.TopmostRate seconds. The caller must set gsMessage before showing, because Loaded
 * copies it into the text block. OK sets true; Cancel and Escape set false. Closing stops the
 * timer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using FenteVia.Tools;

namespace FenteVia
{
    /// <summary>
    /// WpfConfirmBox.xaml 的交互逻辑
    /// </summary>
    public partial class WpfConfirmBox : Window
    {
        public WpfConfirmBox()
        {
            InitializeComponent();

            this.ShowInTaskbar = false;

            this.Topmost = true;
            this.Activate();//激活窗口
            //置顶定时器
            this.TopmostTimer = new System.Windows.Threading.DispatcherTimer();
            this.TopmostTimer.Tick += new System.EventHandler(this.timeCycle);
            this.TopmostTimer.Interval = TimeSpan.FromSeconds(GlobalValues.TopmostRate);
            this.TopmostTimer.Start();

        }

        /// <summary>
        /// Read only in Window_Loaded, so assigning it after the window has loaded does not change
        /// the displayed text.
        /// </summary>
        public string gsMessage;
        System.Windows.Threading.DispatcherTimer TopmostTimer = null;

        //定时器
        private void timeCycle(object sender, EventArgs e)
        {
            // Runs on every timer tick to pull the window back in front if another window covers
            // it.
            System.Diagnostics.Debug.WriteLine("确认窗口置顶");
            this.Topmost = true;
            this.Activate();//激活窗口
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                System.Diagnostics.Debug.WriteLine("确认窗口关闭");
                // Assigning DialogResult ends a ShowDialog session and closes the window; it is
                // valid only when the window was opened with ShowDialog.
                DialogResult = false;
            }

        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)//左键按下拖拽
            {
                DragMove();
            }
        }

        private void tbOk_Click(object sender, RoutedEventArgs e)
        {
            ProcessOk();
        }

        private void tbCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
   
        private void ProcessOk()
        {
            DialogResult = true;
        }

        /// <summary>
        /// Stops the topmost timer so it stops firing once the window is closing.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            //退出计时器
            TopmostTimer.Stop();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.tbMessage.Text = gsMessage;//内容
            TopmostTimer.Start();
            // Default focus on OK lets Enter confirm without moving the mouse.
            tbOk.Focus();
        }

   
    }
}
