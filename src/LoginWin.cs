/*
 * Login dialog that also opens user management behind an admin password. ProcessOk requires a
 * trimmed name of 2-20 ASCII letters or digits and a 6-20 character password. It then passes both
 * with a formatted timestamp to DBManage.LoginUser and maps the returned status code to a message.
 * Only status 4 records the user in GlobalValues and closes the window. The user-manager label
 * shows WpfPwdInputBox and compares GlobalValues.syglPwdInput with the adminpwd parameter from the
 * database.
 */
using FenteVia.Tools;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace FenteVia
{
    /// <summary>
    /// LoginWin.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWin : Window
    {
        private WpfMessageBox wpfMessageBox = new WpfMessageBox();
        public LoginWin()
        {
            InitializeComponent();
        }

        private void UserManager_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("TextBlock_MouseLeftButtonDown");
            WpfPwdInputBox wpfPwdBox = new WpfPwdInputBox();
            DBManage dbmanage = new DBManage();
            // The admin password is read before the input box is shown. The entered value is then
            // taken from GlobalValues.syglPwdInput, which this method reads but does not set.
            String pwd = dbmanage.SeclectDB_Param("adminpwd");
            wpfPwdBox.ShowDialog();

            // DialogResult is a bool?, so a null result, as when the box closes without one, is
            // treated the same as cancel.
            if (wpfPwdBox.DialogResult == true)
            { 
                System.Diagnostics.Debug.WriteLine("确认");
                if (GlobalValues.syglPwdInput.Equals(pwd))
                {
                    // Cleared only on a match; after a failed check the entered value stays in the
                    // global.
                    GlobalValues.syglPwdInput = "";
                    ///用户管理
                    ShowUserMangagerWin();
                }
                else
                {
                    System.Diagnostics.Debug.WriteLine("密码校验失败");
                    wpfMessageBox.gsMessage = "密码校验失败";
                    wpfMessageBox.ShowDialog();
                }                
            }
            else
                System.Diagnostics.Debug.WriteLine("取消");
        }

        private void ShowUserMangagerWin()
        {         
            UserManagerWin userWin = new UserManagerWin();           
            //属于管理窗口：在它上面，登录窗口关闭后仍在
            userWin.Owner = this.Owner;
            // Show rather than ShowDialog, so this method returns at once and the login window
            // stays usable.
            userWin.Show();
        }
        private void tbOk_Click(object sender, RoutedEventArgs e)
        {
            ProcessOk();
        }
        private void ProcessOk()
        {
            String sTbName = tbname.Text.Trim();
            String sTbPwd = tbpwd.Password.Trim();

            if (sTbName.Length < 2 || sTbName.Length > 20)
            {
                wpfMessageBox.gsMessage = "账号长度为2-20";
                wpfMessageBox.ShowDialog();
                return;
            }
            // Runs after the length check; the pattern allows only ASCII letters and digits, so
            // names with CJK characters, spaces or underscores are rejected.
            if(!IsNumAndEnCh(sTbName))
            {
                wpfMessageBox.gsMessage = "账号只能是字母或者数字";
                wpfMessageBox.ShowDialog();
                return;
            }
            if (sTbPwd.Length < 6 || sTbPwd.Length > 20)
            {
                wpfMessageBox.gsMessage = "密码长度为6-20";
                wpfMessageBox.ShowDialog();
                return;
            }

            String sDt = CommonTools.getDt("yyyyMMddHHmmss");
            // Same conversion of yyyyMMddHHmmss into "yyyy-MM-dd HH:mm:ss" as in CreateUserWin.
            String newLoginDate = sDt.Substring(0, 4) + "-" + sDt.Substring(4, 2) + "-" + sDt.Substring(6, 2) + " " +
                                               sDt.Substring(8, 2) + ":" + sDt.Substring(10, 2) + ":" + sDt.Substring(12, 2);
            // Status codes: 0 no such account, 1 locked, 2 wrong password, 3 database read
            // failure, 4 success. Any other value falls through every branch and leaves the window
            // open with no message.
            int flag = DBManage.LoginUser(sTbName, sTbPwd, newLoginDate);
            if (flag == 0)
            {
                wpfMessageBox.gsMessage = "找不到该账号";
                wpfMessageBox.ShowDialog();
                return;
            }
            else if (flag == 1)
            {
                wpfMessageBox.gsMessage = "该账号已被锁定";
                wpfMessageBox.ShowDialog();
                return;
            }
            else if (flag == 2)
            {
                wpfMessageBox.gsMessage = "密码错"; 
                wpfMessageBox.ShowDialog();
                return;
            }
            else if(flag == 3)
            {
                wpfMessageBox.gsMessage = "数据库读取失败";
                wpfMessageBox.ShowDialog();
                return;
            }
            else if(flag == 4)
            {
                GlobalValues.UserId = sTbName;
                // Local time taken separately from the timestamp string already sent to LoginUser,
                // so the two can differ slightly.
                GlobalValues.loginDateTime = DateTime.Now ;
                wpfMessageBox.gsMessage = "登录成功";
                wpfMessageBox.ShowDialog();
                Close();
            }
        }

        private void tbCancel_Click(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("tbCancel_Click");
            Close();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }

        private void ModifyPwd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("ModifyPwd_MouseLeftButtonDown");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private bool IsNumAndEnCh(string input)
        {
            // + requires at least one character. $ also matches before a final newline, but Trim
            // has already removed it.
            string pattern = "^[A-Za-z0-9]+$"; //正则表达式
            // A new Regex is built on each call; the input is the already trimmed name.
            Regex rg = new Regex(pattern);
            return rg.IsMatch(input);
        }
    }
}
