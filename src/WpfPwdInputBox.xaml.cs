/*
 * Modal password prompt whose answer comes back through global state. A topmost timer started in
 * the constructor re-asserts Topmost and Activate every GlobalValues.TopmostRate seconds until
 * Closing stops it. OK or Enter in the password box stores the trimmed password in
 * GlobalValues.syglPwdInput and sets DialogResult to true. Cancel or Escape sets false and leaves
 * the global untouched. The caller should read the global only after a true result.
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
    /// WpfPwdInputBox.xaml 的交互逻辑
    /// </summary>
    public partial class WpfPwdInputBox : Window
    {
        public WpfPwdInputBox()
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

            // Puts the caret in the password box so the user can type without clicking.
            pbPwd.Focus();
        }

        System.Windows.Threading.DispatcherTimer TopmostTimer = null;

        //定时器
        private void timeCycle(object sender, EventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("密码输入窗口置顶");
            this.Topmost = true;
            this.Activate();//激活窗口
        }

        private void tbOk_Click(object sender, RoutedEventArgs e)
        {
            ProcessOk();
        }
        private void ProcessOk()
        {

            // Setting DialogResult starts the close, but this handler still runs to the end, so
            // the password is stored before the caller's ShowDialog returns.
            DialogResult = true;

            // Trim drops surrounding whitespace, e.g. "  1234 " is stored as "1234"; an empty
            // entry is stored as an empty string.
            GlobalValues.syglPwdInput = pbPwd.Password.Trim();
            this.Close();

        }

        private void tbCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)//左键按下拖拽
            {
                DragMove();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            //退出计时器
            TopmostTimer.Stop();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape cancels without writing syglPwdInput, so any earlier value stays in the
                // global.
                DialogResult = false;
            }
        }
        private void pbPwd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ProcessOk();
            }
        }

    }
}
