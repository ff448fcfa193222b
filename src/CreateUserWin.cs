/*
 * Dialog that creates a user, or resets an existing user's password when the caller sets
 * modifyFlag. The caller may also preload gsUserName, which Window_Loaded copies into the name box
 * once. ProcessOk checks the trimmed name length (2-20) and password length (6-20), looks for
 * duplicates only in create mode, and requires both password entries to match. It then calls
 * DBManage and reports each outcome through one shared WpfMessageBox. An exception from any step
 * inside the try is logged and shown, and the window stays open.
 */
using FenteVia.Tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FenteVia
{
    /// <summary>
    /// CreateUserWin.xaml 的交互逻辑
    /// </summary>
    public partial class CreateUserWin : Window
    {
        /// <summary>
        /// Set by the caller before the window loads, to prefill the account name.
        /// </summary>
        public String gsUserName = "";
        /// <summary>
        /// true selects the password-reset path; it is set back to false after a successful reset.
        /// </summary>
        public bool modifyFlag = false;
        private WpfMessageBox wpfMessageBox = new WpfMessageBox();

        public CreateUserWin()
        {
            InitializeComponent();
        }

        private void UserManager_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("TextBlock_MouseLeftButtonDown");
        }

        private void tbOk_Click(object sender, RoutedEventArgs e)
        {
            ProcessOk();
        }
        private  void ProcessOk()
        {
            String sTbName = tbname.Text.Trim();
            String sTbPwd = tbpwd.Password.Trim();
            String sTbPwd2 = tbpwdsecond.Password.Trim();

            // Lengths are checked after Trim, so "  ab  " counts as 2 characters.
            if (sTbName.Length<2 || sTbName.Length>20)
            {
                wpfMessageBox.gsMessage = "账号长度为2-20";
                wpfMessageBox.ShowDialog();
                return;
            }
            if (sTbPwd.Length < 6 || sTbPwd.Length > 20)
            {
                wpfMessageBox.gsMessage = "密码长度为6-20";
                wpfMessageBox.ShowDialog();
                return;
            }
            ///检查数据库中是否存在
            try
            {
                // In reset mode the existence check is skipped and the code goes straight to
                // ResetUserPwd.
                if (!modifyFlag && DBManage.CheckUserExist(sTbName))
                {
                    wpfMessageBox.gsMessage = "用户已存在";
                    wpfMessageBox.ShowDialog();
                    return;
                }

                // string.Equals is ordinal and case-sensitive; both entries were trimmed first.
                if (sTbPwd.Equals(sTbPwd2))
                {
                    if (modifyFlag == true)
                    {
                        DBManage.ResetUserPwd(sTbName, sTbPwd);
                        wpfMessageBox.gsMessage = "重置密码成功";
                        wpfMessageBox.ShowDialog();
                        modifyFlag = false;
                        // The reset path closes without setting DialogResult, so a ShowDialog
                        // caller gets false; only the create path returns true.
                        Close();
                    }
                    else
                    {
                        String sDt = CommonTools.getDt("yyyyMMddHHmmss");
                        // Rebuilds the 14-digit yyyyMMddHHmmss string as "yyyy-MM-dd HH:mm:ss". A
                        // shorter string makes Substring throw, and the catch below handles that.
                        String newCreateDate = sDt.Substring(0, 4) + "-" + sDt.Substring(4, 2) + "-" + sDt.Substring(6, 2) + " " +
                                               sDt.Substring(8, 2) + ":" + sDt.Substring(10, 2) + ":" + sDt.Substring(12, 2);
                        DBManage.InstertUser(sTbName, sTbPwd, newCreateDate);
                        wpfMessageBox.gsMessage = "用户创建成功";
                        wpfMessageBox.ShowDialog();

                        // WPF allows DialogResult only on a window opened with ShowDialog;
                        // otherwise it throws, and the catch below reports it.
                        DialogResult = true;
                        this.Close();
                    }                    
                }
                else
                {
                    wpfMessageBox.gsMessage = "2次密码输入不匹配";
                    wpfMessageBox.ShowDialog();

                    return;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the stack trace is dropped.
                CommonTools.WriteErrorLog(ex.Message);
                Console.WriteLine("保存出错");
                wpfMessageBox.gsMessage = "保存出错：" + ex.Message;
                wpfMessageBox.ShowDialog();
            }
        }

        private void tbCancel_Click(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("tbCancel_Click");
            Close();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only while the left button is down, since WPF throws if it is called
            // otherwise.
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }

        private void ModifyPwd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("ModifyPwd_MouseLeftButtonDown");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Applies the preset name once, then clears it.
            if(gsUserName!=null && gsUserName.Equals("") == false)
            {
                tbname.Text = this.gsUserName;
                gsUserName = "";
            }
        }
    }
}
