/*
 * Shows every user returned by DBManage.getAllUser in lvMain and lets the operator create,
 * activate, deactivate, reset the password of, or delete a user. queryUser fills userList and adds
 * one row per user in the same order. The row buttons' handlers use the clicked row's position as
 * an index into userList to find the user name. Handlers that change data reload through queryUser
 * on success and report through one shared WpfMessageBox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using FenteVia.Tools;

namespace FenteVia
{
    /// <summary>
    /// 用户管理页面
    /// </summary>
    public partial class UserManagerWin : Window
    {
        /// <summary>
        /// Holds the last result of DBManage.getAllUser; position i here matches row i of lvMain,
        /// which the row handlers depend on.
        /// </summary>
        List<User> userList;

        public UserManagerWin()
        {
            InitializeComponent();
            userList = new List<User>();
        }
        /// <summary>
        /// One message window is reused by every handler, with gsMessage set right before each
        /// ShowDialog call.
        /// </summary>
        private WpfMessageBox wpfMessageBox = new WpfMessageBox();
        #region  入口方法
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// 新建用户
        /// </summary>
        private void tbNewUser_Click(object sender, RoutedEventArgs e)
        {
            // Owner keeps the dialog above this window; the list is reloaded only when the dialog
            // ends with DialogResult true, so a cancelled dialog leaves it as it was.
            CreateUserWin cw = new CreateUserWin();
            cw.Owner = this;
                cw.ShowDialog();
                if (cw.DialogResult == true)
                {
                    queryUser();
                }
        }
        /// <summary>
        /// 激活用户
        /// </summary>
        private void btnActivate_Click(object sender, RoutedEventArgs e)
        {
            // The button sits inside a row, so selecting its DataContext makes SelectedIndex point
            // at the clicked row rather than at whatever row was selected before.
            lvMain.SelectedItem = ((Button)sender).DataContext;
            int index = lvMain.SelectedIndex;
            if (index > userList.Count) {
                Debug.WriteLine("无法修改该用户");
                wpfMessageBox.gsMessage ="无法修改该用户";
                wpfMessageBox.ShowDialog();
                return;
            }
            string userName = userList[index].UserName;
            // "1" is the status value that queryUser shows as active.
            bool result = DBManage.setUserStatus(userName, "1");
            if (result)
            {
                // Reloading before the message means the new status already shows in the list
                // behind the dialog.
                queryUser();
                wpfMessageBox.gsMessage = "修改成功";
                wpfMessageBox.ShowDialog();
            }
            else
            {
                wpfMessageBox.gsMessage = "更新用户状态失败";
                wpfMessageBox.ShowDialog();
            }
        }
        /// <summary>
        /// 停用用户
        /// </summary>
        private void btnDeactivate_Click(object sender, RoutedEventArgs e)
        {
            lvMain.SelectedItem = ((Button)sender).DataContext;
            int index = lvMain.SelectedIndex;
            if (index > userList.Count) {
                Debug.WriteLine("无法修改该用户");
                wpfMessageBox.gsMessage ="无法修改该用户";
                wpfMessageBox.ShowDialog();
                return;
            }
            string userName = userList[index].UserName;
            // "0" is passed here; queryUser shows any status other than "1" as deactivated.
            bool result = DBManage.setUserStatus(userName, "0");
            if (result)
            {
                queryUser();
                wpfMessageBox.gsMessage = "修改成功";
                wpfMessageBox.ShowDialog();
            }
            else
            {
                wpfMessageBox.gsMessage = "更新用户状态失败";
                wpfMessageBox.ShowDialog();
            }
        }
        /// <summary>
        /// 重置密码
        /// </summary>
        private void btnResetPwd_Click(object sender, RoutedEventArgs e)
        {
            lvMain.SelectedItem = ((Button)sender).DataContext;
            int index = lvMain.SelectedIndex;
            if (index > userList.Count) {
                Debug.WriteLine("无法修改该用户");
                wpfMessageBox.gsMessage ="无法修改该用户";
                wpfMessageBox.ShowDialog();
                return;
            }
            // The create dialog is reused with modifyFlag set and the chosen user name; nothing is
            // reloaded afterward because the list has no password column.
            CreateUserWin cw = new CreateUserWin();
            cw.gsUserName = userList[index].UserName;
            cw.modifyFlag = true;
            cw.Owner = this;
            cw.ShowDialog();
        }
        /// <summary>
        /// 删除用户
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            lvMain.SelectedItem = ((Button)sender).DataContext;
            int index = lvMain.SelectedIndex;
            if (index > userList.Count) {
                Debug.WriteLine("无法修改该用户");
                wpfMessageBox.gsMessage ="无法修改该用户";
                wpfMessageBox.ShowDialog();
                return;
            }
            string userName = userList[index].UserName;
            // After a successful delete the reload removes the row, so the remaining row positions
            // still line up with userList.
            bool result = DBManage.DeleteUser(userName);
            if (result)
            {
                queryUser();
                wpfMessageBox.gsMessage = "删除成功";
                wpfMessageBox.ShowDialog();
            }
            else
            {
                wpfMessageBox.gsMessage = "数据库错误，删除失败";
                wpfMessageBox.ShowDialog();
            }
        }
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down, so the check avoids calling it
            // for other buttons.
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }
        private void Window_Activated(object sender, EventArgs e)
        {
            Debug.WriteLine("管理窗口 Activated");
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            queryUser();
        }
        /// <summary>
        /// PreviewKeyDown tunnels from the window first, so Escape closes it even when a focused
        /// child control would otherwise handle the key.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Debug.WriteLine("管理窗口关闭");
                this.Close();
            }
        }
        #endregion

        #region  内部方法
        /// <summary>
        /// 查询列表
        /// </summary>
        private void queryUser()
        {
            // userList is replaced and the rows cleared before rebuilding, so after this method
            // rows and userList have the same count and order.
            userList = DBManage.getAllUser();
            lvMain.Items.Clear();
            string status = "";
            for (int i = 0; i < userList.Count; i++)
            {
                // A status of "1" becomes the active text; anything else, including null, becomes
                // the deactivated text.
                if ("1".Equals(userList[i].Status))
                {
                    status = "活动";
                }
                else
                {
                    status = "停用";
                }
                // Each row is an anonymous object holding display text rather than the User
                // itself, so the handlers map a row back to its User through userList by index.
                lvMain.Items.Add(new {
                    Id = userList[i].Id,
                    UserName = userList[i].UserName,
                    Status = status, 
                    CreateTime = userList[i].CreateTime,
                    LastLoginTime = userList[i].LastLoginTime
                });
            }
        }
        #endregion
    }
}
