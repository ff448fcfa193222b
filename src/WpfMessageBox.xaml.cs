/*
 * Reusable auto-closing notice window that counts down GlobalValues.WaitingTime seconds and then
 * hides itself. Two DispatcherTimers cooperate: one re-asserts Topmost, and a one-second timer
 * decrements giWaitingTime on the UI thread. Each tick starts a short background thread that
 * marshals the new count back to the UI thread to display it and, at zero, stop both timers, reset
 * the count and call Close. OnClosing cancels every close and hides instead, so the same instance
 * can be shown again; Activated reloads gsMessage and restarts the timers. The OK button, the
 * close button and Escape all go through CloseWindow, which performs the same reset.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using FenteVia.Tools;

using System.Threading;
using System.Windows.Threading;

namespace FenteVia
{
    /// <summary>
    /// WpfMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class WpfMessageBox : Window
    {
        public WpfMessageBox()
        {
            InitializeComponent();

            this.ShowInTaskbar = false;

            this.Topmost = true;
            this.Activate();//激活窗口
            //置顶定时器
            this.TopmostTimer = new System.Windows.Threading.DispatcherTimer();
            this.TopmostTimer.Tick += new System.EventHandler(this.timeCycle);
            // The topmost timer is not started here; Window_Loaded and Window_Activated start it
            // together with the countdown.
            this.TopmostTimer.Interval = TimeSpan.FromSeconds(GlobalValues.TopmostRate);
            //窗口显示定时器
            this.CloseWinTimer = new System.Windows.Threading.DispatcherTimer();
            this.CloseWinTimer.Tick += new System.EventHandler(this.processWaitingToCloseWindow);
            this.CloseWinTimer.Interval = TimeSpan.FromSeconds(1);//每秒一次
            // A zero or negative configured wait is rewritten globally to 5 seconds, so the
            // countdown always has at least one tick.
            if (GlobalValues.WaitingTime <= 0) GlobalValues.WaitingTime = 5;
            // Per-showing counter; it is reset to the full wait each time the window hides so the
            // next showing starts fresh.
            this.giWaitingTime = GlobalValues.WaitingTime;//窗口关闭等待时间
        }

        public string gsMessage;
        System.Windows.Threading.DispatcherTimer TopmostTimer = null;
        System.Windows.Threading.DispatcherTimer CloseWinTimer = null;
        private int giWaitingTime;
        Thread backgroundThread = null;

        //按钮点击
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }
        private void tbOk_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.tbMessage.Text = gsMessage;//内容
            TopmostTimer.Start();
            CloseWinTimer.Start();
            // Shows the full wait first; the first tick then displays one less, e.g. 5 shows 4, 3,
            // 2, 1, 0 and hides at about five seconds.
            this.tbWaitingTime.Text = GlobalValues.WaitingTime.ToString();//等待时间
            tbOk.Focus();
        }

        //定时器
        private void timeCycle(object sender, EventArgs e)
        {
           System.Diagnostics.Debug.WriteLine("提示窗口置顶");
            this.Topmost = true;
            this.Activate();//激活窗口
        }
        //定时器
        private void processWaitingToCloseWindow(object sender, EventArgs e)
        {
            //计数只在界面线程上改，关闭时的复位不会被后台线程覆盖
            giWaitingTime--;
            // Captures this tick's value so the thread displays the count for this tick even if
            // later ticks change the field.
            int iWaitingTime = giWaitingTime;
            backgroundThread = new Thread(() =>
            {
                ShowTime st = new ShowTime
                (
                    iTime =>
                    {
                        tbWaitingTime.Text = iTime.ToString();
                        if (iTime <= 0)
                        {
                            TopmostTimer.Stop();
                            CloseWinTimer.Stop();

                            // Reset before Close, which only hides this window, so a later showing
                            // counts down from the full wait again.
                            giWaitingTime = GlobalValues.WaitingTime;//等待时间
                            this.tbWaitingTime.Text = GlobalValues.WaitingTime.ToString();
                            Close();
                        }
                    }
                );
                // Invoke runs the delegate on the UI thread, because the text block and the timers
                // may only be touched there.
                tbWaitingTime.Dispatcher.Invoke(st, iWaitingTime);
            });
            backgroundThread.IsBackground = true;
            backgroundThread.Start();
        }

        /// <summary>
        /// Delegate type used to pass the remaining seconds into Dispatcher.Invoke.
        /// </summary>
        private delegate void ShowTime(int iTime);

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)//左键按下拖拽
            {
                DragMove();
            }
        }


        protected override void OnClosing(CancelEventArgs e)
        {
            // 不关闭窗体，只隐藏
            e.Cancel = true;
            // The window is hidden rather than destroyed, so its fields and timers stay usable for
            // the next showing.
            Hide();
        }
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                System.Diagnostics.Debug.WriteLine("提示窗口关闭");
                CloseWindow();
            }
        }

        //关闭窗口
        private void CloseWindow()
        {
            TopmostTimer.Stop();
            CloseWinTimer.Stop();
            // Ends the most recent per-tick thread if one was started, so a pending update cannot
            // run after the reset below.
            if (backgroundThread != null)
                backgroundThread.Abort();

            giWaitingTime = GlobalValues.WaitingTime;//等待时间
            this.tbWaitingTime.Text = giWaitingTime.ToString();

            Close();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("提示窗口 Activated");
            this.tbMessage.Text = gsMessage;//内容
            TopmostTimer.Start();
            // Restarting here lets a hidden and then reshown instance resume both topmost
            // behaviour and the countdown.
            CloseWinTimer.Start();
        }
    }
}
