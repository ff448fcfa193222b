/*
 * Runs the single-instance check and global exception logging for the WPF app. The constructor
 * wires Startup and two unhandled-exception hooks, one for the UI dispatcher and one for the whole
 * AppDomain. At Startup, a named mutex detects a second copy, shows a message box and exits the
 * process before anything else runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

using FenteVia.Tools;
using System.Windows.Threading;

namespace FenteVia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held in a field for the life of the App, so the named mutex is not collected and
        /// released while this instance runs.
        /// </summary>
        private Mutex mutex;

        public App()
        {
            this.Startup += new StartupEventHandler(this.App_Startup);
            //全局异常捕获
            //1、UI线程
            Application.Current.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_OnDispatcherUnhandledException);
            //2、非UI线程
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }


        private void App_Startup(object sender, StartupEventArgs e)
        {
            bool createNew = false;
            // Requests initial ownership; createNew comes back false when a mutex with this name
            // already exists, meaning another instance is running.
            mutex = new Mutex(true, "好易联云收银", out createNew);
            if (!createNew)
            {
                WpfMessageBox mb = new WpfMessageBox();
                mb.gsMessage = "系统已启动";
                mb.ShowDialog();
                // Ends the process at once, so a second instance never reaches its main window.
                System.Environment.Exit(0);
            } 
        }

        #region 捕获全局异常
        //1、UI线程
        private void App_OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Only logs: e.Handled is left false, so WPF still applies its default handling
                // after this returns.
                CommonTools.WriteErrorLog("UI线程全局异常:" + e.Exception?.ToString());
            }
            catch (Exception e1)
            {
                CommonTools.WriteErrorLog("不可恢复的UI线程全局异常:" + e1?.ToString());
                MessageBox.Show("应用程序发生不可恢复的异常，将要退出！");
            }
        }
        //2、非UI线程
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // ExceptionObject can be any object; anything that is not an Exception is not
                // logged.
                Exception ex = e.ExceptionObject as Exception;
                if (ex != null)
                    CommonTools.WriteErrorLog("非UI线程全局异常:" + ex?.ToString());
            }
            catch (Exception e2)
            {
                CommonTools.WriteErrorLog("不可恢复的非UI线程全局异常:" + e2?.ToString());
                MessageBox.Show("应用程序发生不可恢复的异常，将要退出！");
            }
        }
        #endregion
    }
}
