/*
 * Modal single-line text prompt that returns its input through global state. A topmost timer
 * started in the constructor re-asserts Topmost and Activate every GlobalValues.TopmostRate
 * seconds until Closing stops it. OK, or Enter in the text box, trims the input, sets DialogResult
 * to true and stores the text in GlobalValues.tempInput. Cancel or Escape sets false and leaves
 * tempInput as it was. Callers read tempInput after ShowDialog returns true.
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
    /// WpfTextInputBox.xaml 的交互逻辑
    /// </summary>
    public partial class WpfTextInputBox : Window
    {
        public WpfTextInputBox()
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

            // Gives the amount box the initial focus so typing can start at once.
            tbAmount.Focus();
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
            // Leading and trailing whitespace is removed, so " 12.50 " becomes "12.50"; blank
            // input yields an empty string and still returns true.
            string sInput = tbAmount.Text.Trim();//去掉输入内容前后的空字符串
            DialogResult = true;

            // Stored after DialogResult is set; this handler finishes before the caller's
            // ShowDialog returns, so the value is ready when the caller reads it.
            GlobalValues.tempInput = sInput;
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
                DialogResult = false;
            }
        }
        /// <summary>
        /// Wired to the text box despite its name; Enter acts the same as the OK button.
        /// </summary>
        private void pbPwd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ProcessOk();
            }
        }

    }
}
