/*
 * Runs a small cashier bar window. The constructor sets up the tray and reads the OrcConfig
 * section; Window_Loaded then calls Init to read the rest of the app config, the merchant rows and
 * the goods list from SQLite, before it starts the keyboard hook, hot keys and a topmost timer.
 * Scanned codes arrive through barCodeEvent, which either opens the pay window with the code and
 * the typed amount or, in single-item mode, adds the item to GoodsCurrent.goodsCurrentList and to
 * a floating list window whose rows are built in code. The main, pay and manage windows each have
 * a TopmostTimer; when one window opens another, the caller stops the running timers and restarts
 * one after the call returns. Settings and window-open flags live in static GlobalValues fields
 * that are shared across windows, and CloseWindow asks for confirmation, saves the window position
 * and stops the hook, socket and spy services before shutting down.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using FenteVia.Tools;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Forms;
using System.Drawing;
using System.Data.SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using FenteVia.cfg;
using TextBox = System.Windows.Controls.TextBox;
using TextBlock = System.Windows.Controls.TextBlock;
using Button = System.Windows.Controls.Button;
using Brushes = System.Windows.Media.Brushes;
using Cursors = System.Windows.Input.Cursors;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace FenteVia
{
    /// <summary>
    /// mainWin.xaml 的交互逻辑
    /// </summary>
    public partial class MainWin : Window
    {
        //消息托盘图标
        private NotifyIcon _notifyIcon;
        //托盘消息提示上下文
        private ContextMenu _contextMenu;
		//置顶的Timer
		public System.Windows.Threading.DispatcherTimer TopmostTimer;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, System.Text.StringBuilder lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// Helper for named parameters: SeclectDB_Param and UpdateDB_Param are called on it for the
        /// window position, the password, the server settings and the serial number.
        /// </summary>
        DBManage dbmanage = new DBManage();

        /// <summary>
        /// True when the OpenDanpin setting is "1". Init sets it, and it decides whether the second
        /// merchant row and the goods catalogue are loaded and whether other scans go to
        /// showDanPin.
        /// </summary>
        bool gbDanpin = false;
        /// <summary>
        /// Set by btnAdd_Click once the code entry box is shown; showDanPin then empties tbQrcode
        /// after each lookup so the next code can be typed.
        /// </summary>
        bool gbIsHandWorkDanPin = false;
        /// <summary>
        /// Starts true and Init overwrites it from IsGlobleHotKey. If Init throws before reaching
        /// that setting it stays true, so Window_Loaded still registers hot keys and CloseWindow
        /// unregisters them.
        /// </summary>
        bool gbStartHotKeyListen = true;

        public MainWin()
        {
            // The constructor only builds the tray, subscribes to scanned codes and reads the
            // OrcConfig section; all other settings wait for Init in Window_Loaded, so the
            // GlobalValues fields Init fills are not yet read at this point.
            InitializeComponent();

            //初始化托盘
            InitialTray();

            //安装钩子
            KeyboardEventHook.barCodeEvent += new KeyboardEventHook.BarCodeDelegate(barCodeEvent);

			//读取配置
            JObject obj = CommonTools.getAppcfg();

            //坐标信息配置时的初始化
            GlobalValues.scStartX = CommonTools.strToInt(((JValue)obj["OrcConfig"]["OrcStartX"]).ToString().Trim());
            GlobalValues.scStartY = CommonTools.strToInt(((JValue)obj["OrcConfig"]["OrcStartY"]).ToString().Trim());
            GlobalValues.scEndX = CommonTools.strToInt(((JValue)obj["OrcConfig"]["OrcEndX"]).ToString().Trim());
            GlobalValues.scEndY = CommonTools.strToInt(((JValue)obj["OrcConfig"]["OrcEndY"]).ToString().Trim());
            GlobalValues.scScale = CommonTools.strToInt(((JValue)obj["OrcConfig"]["OrcScale"]).ToString().Trim());
            // A flag is on only when its value, with any double quotes stripped, is exactly "1";
            // "0", "true", an empty string or anything else turns it off. Init uses the same test
            // for its on/off settings.
            if ("1".Equals(((JValue)obj["OrcConfig"]["OrcGray"]).ToString().Replace("\"", "")))
            {
                GlobalValues.scGrayFlag = true;
            }
            else
            {
                GlobalValues.scGrayFlag = false;
            }
            
            if ("1".Equals(((JValue)obj["OrcConfig"]["OrcBlack"]).ToString().Replace("\"", "")))
            {
                GlobalValues.scBlackFlag = true;
            }
            else
            {
                GlobalValues.scBlackFlag = false;
            }

            if ("1".Equals(((JValue)obj["OrcConfig"]["OrcAutoCut"]).ToString().Replace("\"", "")))
            {
                GlobalValues.scAutoCutFlag = true;
            }
            else
            {
                GlobalValues.scAutoCutFlag = false;
            }

            if ("1".Equals(((JValue)obj["OrcConfig"]["OrcManual"]).ToString().Replace("\"", "")))
            {
                GlobalValues.scManualFlag = true;
            }
            else
            {
                GlobalValues.scManualFlag = false;
            }
            GlobalValues.scManualX = CommonTools.strToInt(((JValue)obj["OrcConfig"]["OrcManualX"]).ToString().Trim());
            GlobalValues.scManualY = CommonTools.strToInt(((JValue)obj["OrcConfig"]["OrcManualY"]).ToString().Trim());
            GlobalValues.scManualEX = CommonTools.strToInt(((JValue)obj["OrcConfig"]["OrcManualEX"]).ToString().Trim());
            GlobalValues.scManualEY = CommonTools.strToInt(((JValue)obj["OrcConfig"]["OrcManualEY"]).ToString().Trim());

            // Keeps the capture rectangle at least one unit wide: a start X of 300 with an end X
            // of 120 gives an end X of 301. Equal start and end are handled the same way.
            if (GlobalValues.scEndX <= GlobalValues.scStartX)
            {
                GlobalValues.scEndX = GlobalValues.scStartX + 1;
            }

            if (GlobalValues.scEndY <= GlobalValues.scStartY)
            {
                GlobalValues.scEndY = GlobalValues.scStartY + 1;
            }

            // A scale outside scScaleMin..scScaleMax falls back to 100; values inside the range,
            // bounds included, are kept.
            if (GlobalValues.scScale < GlobalValues.scScaleMin || GlobalValues.scScale > GlobalValues.scScaleMax)
            {
                GlobalValues.scScale = 100;
            }
        }

        // 初始化托盘
        private void InitialTray()
        {
            // Builds the tray icon, titled with the terminal version and using the executable's
            // own icon, and its right-click menu. With IsShowMain set to "1" the menu holds Pay,
            // Setting and Exit; otherwise Open_Show and Minimize are added between Setting and
            // Exit.
            _notifyIcon = new NotifyIcon();
            _notifyIcon.Text = "汇达云收银 " + GlobalValues.TermVer;
            _notifyIcon.Visible = true;
            _notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath);

            System.Windows.Forms.MenuItem Pay = new System.Windows.Forms.MenuItem("收银");
            Pay.Click += new EventHandler(Pay_Click);
            System.Windows.Forms.MenuItem Setting = new System.Windows.Forms.MenuItem("管理");
            Setting.Click += new EventHandler(Manager_Click);

            System.Windows.Forms.MenuItem Open_Hide = new MenuItem("隐藏");
            Open_Hide.Click += new EventHandler(Open_Hide_Click);
            
            System.Windows.Forms.MenuItem Open_Show = new System.Windows.Forms.MenuItem("显示");
            Open_Show.Click += new EventHandler(Open_Click);

            System.Windows.Forms.MenuItem Minimize = new System.Windows.Forms.MenuItem("隐藏");
            Minimize.Click += new EventHandler(Hide_Click);

            System.Windows.Forms.MenuItem Exit = new System.Windows.Forms.MenuItem("退出");
            Exit.Click += new EventHandler(Close_Click);

            // isShowMain is only set in Init, which runs from Window_Loaded after this
            // constructor, so the menu is chosen from the setting Init reads it from.
            if ("1".Equals(Convert.ToString(CommonTools.getAppcfg()["IsShowMain"])))
            {
                //设置托盘上下文菜单
                _contextMenu = new ContextMenu(new System.Windows.Forms.MenuItem[] 
            {
                Pay,Setting,Exit
            });
            }
            else
            {
                //设置托盘上下文菜单
                _contextMenu = new ContextMenu(new System.Windows.Forms.MenuItem[] 
            {
                Pay,Setting,Open_Show,Minimize,Exit
            });
            }

            _notifyIcon.ContextMenu = _contextMenu;
            _notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(_notifyIcon_MouseDoubleClick);
            // Logs the id of the creating thread; barCodeEvent logs its own thread id the same
            // way.
            Console.WriteLine("Thread+" + Thread.CurrentThread.ManagedThreadId.ToString());
        }

        void _notifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only a left double-click on the tray icon restores the window through Open_Click;
            // other buttons are ignored.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                Open_Click(sender, e);
            }
        }

        void Open_Hide_Click(object sender, EventArgs e)
        {
            // Toggles on Visibility, so a minimized window that is still Visible counts as shown
            // and is minimized again instead of restored.
            if (this.Visibility == Visibility.Visible)
            {
                Hide_Click(sender, e);
            }
            else
            {
                Open_Click(sender, e);
            }
        }

        void Hide_Click(object sender, EventArgs e)
        {
            // Minimizes instead of hiding, so the window stays Visible and keeps its taskbar entry
            // when ShowInTaskbar is true.
            this.WindowState = WindowState.Minimized;
        }

        //显示窗体
        void Open_Click(object sender, EventArgs e)
        {
            // Show brings back a hidden window, resetting WindowState undoes Hide_Click's
            // minimize, and Activate brings the window to the foreground.
            this.Show();
            this.WindowState = WindowState.Normal;
            this.Activate();
        }

        //退出
        void Close_Click(object sender, EventArgs e)
        {
            // Goes through CloseWindow, so the tray Exit item asks for confirmation the same way
            // as the window's own exit menu.
            CloseWindow();
        }

        //收银
        void Pay_Click(object sender, EventArgs e)
        {
            // Pauses the manage window's topmost timer while openPayWin runs and restarts it after
            // the call returns; this window's own timer keeps running. The trimmed amount is
            // passed along with an empty code.
            if (GlobalValues.managewinIsOpen)
            {
                GlobalValues.manageWin.TopmostTimer.Stop();
            }
                HotKeys.openPayWin( "", tbAmount.Text.Trim());
            if (GlobalValues.managewinIsOpen)
            {
                GlobalValues.manageWin.StartTopTimer();
            }
        }

        //管理
        void Manager_Click(object sender, EventArgs e)
        {   
            // Works like Pay_Click with the roles swapped: the pay window's timer is paused while
            // openManageWin runs.
            if (GlobalValues.paywinIsOpen)
            {
                GlobalValues.payWin.TopmostTimer.Stop();
            }
            HotKeys.openManageWin(this);
            if (GlobalValues.paywinIsOpen)
            {
                GlobalValues.payWin.StartTopTimer();
            }
        }

        private void frmMainWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The tray icon is hidden and disposed before exit so it leaves the notification area
            // at once. Environment.Exit then ends the process, so this close can't be cancelled
            // and nothing after it in the handler runs.
            Debug.WriteLine("正在关闭主窗口....");
            if (_notifyIcon != null)
            {
                _notifyIcon.Visible = false;
                _notifyIcon.Dispose();
                _notifyIcon = null;
            }
            Environment.Exit(0);
        }

        private void timeCycle(object sender, EventArgs e)
        {
            // Tick handler of TopmostTimer: sets Topmost again on every tick.
            Topmost = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // TopmostTimer is created in Window_Loaded, so this handler expects the window to have
            // loaded first.
            TopmostTimer.Stop();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is held down, which is why the button
            // is checked first; it lets the user drag the window by this border.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void miManager_Click(object sender, RoutedEventArgs e)
        {
            // Opens the manage window without pausing any timer or the keyboard hook, unlike
            // Image_MouseDown.
            HotKeys.openManageWin(this);
        }

        private void miExit_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void CloseWindow()
        {
            // Every topmost timer is stopped before the confirm box opens so no timer ticks while
            // the dialog is up. Afterwards, whatever the answer, the manage window's timer is
            // restarted if that window is open, otherwise the pay window's, otherwise this
            // window's.
            WpfConfirmBox confirmBox = new WpfConfirmBox();

            TopmostTimer.Stop();
            if (GlobalValues.managewinIsOpen)
            {
                GlobalValues.manageWin.TopmostTimer.Stop();
            }
            if (GlobalValues.paywinIsOpen)
            {
                GlobalValues.payWin.TopmostTimer.Stop();
            }

            confirmBox.gsMessage = "确认退出系统？";
            confirmBox.ShowDialog();
            if (GlobalValues.managewinIsOpen)
            {
                GlobalValues.manageWin.StartTopTimer();
            }
            else if (GlobalValues.paywinIsOpen)
            {
                GlobalValues.payWin.StartTopTimer();
            }
            else
            {
                StartTopTimer();
            }
            // Only an explicit true result goes on; false, or null when the dialog is just closed,
            // returns with nothing changed.
            if (confirmBox.DialogResult == true)
            {
                Debug.WriteLine("确认");
            }
            else
            {
                Debug.WriteLine("取消");
                return;
            }

            WpfMessageBox messageBox = new WpfMessageBox();
            try
            {
                //保存退出时主窗口的坐标 2016.01.21
                { 
                    string resultStr = null;
                    // The position is saved as "Left,Top", for example "120,35", which Init splits
                    // on the comma at the next start.
                    string leftPoint = this.Left.ToString() + "," + this.Top.ToString();
                    resultStr = dbmanage.UpdateDB_Param("mainwin_leftpoint", leftPoint);
                    // "0" from UpdateDB_Param is treated as success; any other string is shown to
                    // the user as the error text.
                    if (!("0".Equals(resultStr)))
                    {
                        messageBox.gsMessage = "记录窗口坐标失败！[ " + resultStr + " ]";
                        messageBox.ShowDialog();
                    }
            
                }
            }
            catch (Exception ex)
            {
                messageBox.gsMessage = "记录窗口坐标失败！[ " + ex.Message + " ]";
                messageBox.ShowDialog();
            }
            finally
            {
                // Runs whether or not the position was saved. The hook is removed only if it was
                // started (barCodeMode 1 or more), the socket and spy helpers are both stopped no
                // matter which one Init started, and hot keys are unregistered only if they were
                // registered.
                if (GlobalValues.barCodeMode >= 1)
                {
                    KeyboardEventHook.HookEnd();
                }
                //停取单服务器
                SocketHelper.GetInstance().StopSocketHelper();
                SpyUtil.GetInstance().StopSpy();

                if (gbStartHotKeyListen)
                {
                    HotKeys.UnRegisterHotKey();
                }

                System.Windows.Application.Current.Shutdown();
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts in the item-count view, with the add button shown and the code entry box
            // hidden.
            btnAdd.Visibility = Visibility.Visible;
            bdQrcode.Visibility = Visibility.Hidden;
            // Init must run before the checks below, because it sets isShowMain, barCodeMode,
            // gbStartHotKeyListen and TopmostRate.
            Init();

            // With isShowMain the bar stays on top and out of the taskbar and is reached through
            // the tray; otherwise it is an ordinary taskbar window and StartTopTimer does nothing.
            if (GlobalValues.isShowMain)
            {
                this.ShowInTaskbar = false;
                this.Topmost = true;
            }
            else
            {
                this.ShowInTaskbar = true;
            }

            // Clears the window-open flags that other handlers check before they pause or restart
            // another window's timer.
            GlobalValues.paywinIsOpen = false;
            GlobalValues.managewinIsOpen = false;
            GlobalValues.isOpenDanPinWin = false;
            
            //启动用户按键钩子
            if (GlobalValues.barCodeMode >= 1)
            {
                KeyboardEventHook.HookStart();
            }

            //注册全局热键
            if (gbStartHotKeyListen)
            {
                HotKeys.RegisterHotKeys(this);
            }

            tbAmount.Focus();
			//创建置顶Timer
			TopmostTimer = new System.Windows.Threading.DispatcherTimer();
            TopmostTimer.Tick += new EventHandler(timeCycle);
            // The interval comes from TopmostRate, which Init reads as seconds; a rate of 0.5
            // gives a tick every half second.
            TopmostTimer.Interval = TimeSpan.FromSeconds(GlobalValues.TopmostRate);
            StartTopTimer();
        }

		public void StartTopTimer()
        {
			// When isShowMain is off the timer is never started.
			if (!GlobalValues.isShowMain)
            {
                return;
            }
            try
            {
                // Stopping before starting restarts the interval, so the first tick comes a full
                // TopmostRate after this call.
                if (TopmostTimer.IsEnabled)
                {
                    TopmostTimer.Stop();
                }
                TopmostTimer.Start();
            }
            catch (Exception ex)
            {
                // Errors are written to the error log instead of being thrown, including the
                // NullReferenceException from a call made before Window_Loaded has created the
                // timer.
                CommonTools.WriteErrorLog("MainWin启动置顶任务报错啦！" + ex.ToString());
            }
        }

        public void SetAmount(string amount)
        {
            // BeginInvoke queues the update on the UI thread and returns at once, so other threads
            // can call this; the text changes some time after the call returns.
            this.Dispatcher.BeginInvoke(new Action(() => tbAmount.Text = amount));
        }

        private void Init()
        {
            string[] winLeftPoint;
            string sql;
            SQLiteConnection DBConn = null;
            SQLiteDataReader sqlReader = null;
            SQLiteCommand sqlCommand = null;
            WpfMessageBox messageBox = new WpfMessageBox();
            // The current sale list is emptied first, so a fresh start has no counted items.
            GoodsCurrent.goodsCurrentList.Clear();


            //配置窗口坐标点
            try
            {
                // A saved "x,y" moves the window, while "0,0" keeps the position from the XAML. An
                // empty value only shows a message, and a malformed value is caught and reported
                // without stopping the rest of Init.
                string winLeftPointStr = dbmanage.SeclectDB_Param("mainwin_leftpoint");
                if (!"".Equals(winLeftPointStr))
                {
                    winLeftPoint = winLeftPointStr.Split(',');
                    if (Double.Parse(winLeftPoint[0]) == 0 && Double.Parse(winLeftPoint[1]) == 0)
                    {
                    }
                    else
                    {
                        Left = Double.Parse(winLeftPoint[0]);
                        Top = Double.Parse(winLeftPoint[1]);
                    }
                }
                else
                {
                    messageBox.gsMessage = "数据库中没有登记窗口位置坐标！";
                    messageBox.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                messageBox.gsMessage = "获取窗口定位信息失败！[ " + ex.Message + " ]";
                messageBox.ShowDialog();
            }

            //获取数据库信息
            try
            {
                // Every remaining setting is read in one try block. The first missing key or bad
                // number jumps to the catch, so all settings after it keep their previous values
                // and the merchant and goods queries are skipped.
                DBConn = DBManage.GetMyConn();
                JObject obj = CommonTools.getAppcfg();
                // A barCodeMode of 1 or more makes Window_Loaded start the keyboard hook and
                // CloseWindow remove it; 0 leaves the hook off.
                GlobalValues.barCodeMode = Int32.Parse(((JValue)obj["BarCodeMonitor"]["Flag"]).ToString().Replace("\"", ""));
                //获取文件是否接收扫码
                if ("1".Equals(((JValue)obj["BarCodeMonitor"]["Wx"]).ToString().Replace("\"", "")))
                {
                    GlobalValues.isStartWxListen = true;
                }
                else
                {
                    GlobalValues.isStartWxListen = false;
                }

                if ("1".Equals(((JValue)obj["BarCodeMonitor"]["Zfb"]).ToString().Replace("\"", "")))
                {
                    GlobalValues.isStartZfbListen = true;
                }
                else
                {
                    GlobalValues.isStartZfbListen = false;
                }

                if ("1".Equals(((JValue)obj["BarCodeMonitor"]["Ysf"]).ToString().Replace("\"", "")))
                {
                    GlobalValues.isStartYsfListen = true;
                }
                else
                {
                    GlobalValues.isStartYsfListen = false;
                }

                if ("1".Equals(((JValue)obj["OpenDanpin"]).ToString().Replace("\"", "")))
                {
                    gbDanpin = true;
                }
                else
                {
                    gbDanpin = false;
                }
                GlobalValues.isOpenDanPin = gbDanpin;

                if ("1".Equals(((JValue)obj["ScreenCapture"]).ToString().Replace("\"", "")))
                {
                    GlobalValues.isScreenCapture = true;
                }
                else
                {
                    GlobalValues.isScreenCapture = false;
                }

                if ("1".Equals(((JValue)obj["IsLoginTran"]).ToString().Replace("\"", "")))
                {
                    GlobalValues.isLoginTran = true;
                }
                else
                {
                    GlobalValues.isLoginTran = false;
                }

                // One setting drives both the global flag and the local switch that Window_Loaded
                // and CloseWindow use.
                if ("1".Equals(((JValue)obj["IsGlobleHotKey"]).ToString().Replace("\"", "")))
                {
                    GlobalValues.isGlobleHotKey = true;
                    gbStartHotKeyListen = true;
                }
                else
                {
                    GlobalValues.isGlobleHotKey = false;
                    gbStartHotKeyListen = false;
                }

                // Int32.Parse and double.Parse throw on empty or non-numeric text, which ends the
                // block as described above.
                GlobalValues.TopmostRate = double.Parse(((JValue)obj["TopmostRate"]).ToString().Trim());
                GlobalValues.WaitingTime = Int32.Parse(((JValue)obj["WaitingTime"]).ToString().Trim());

                GlobalValues.defaultPage = Int32.Parse(((JValue)obj["DefaultPage"]).ToString().Trim());

                if ("1".Equals(((JValue)obj["PrintTicket"]["Flag"]).ToString().Replace("\"", "")))
                {
                    GlobalValues.isPrintTicket = true;
                }
                else
                {
                    GlobalValues.isPrintTicket = false;
                }

                GlobalValues.printerName = ((JValue)obj["PrintTicket"]["PrinterName"]).ToString().Replace("\"", "");

                // Convert.ToInt16 accepts -32768 to 32767; a larger value throws OverflowException
                // and ends the block.
                GlobalValues.iPrintSum = System.Convert.ToInt16((((JValue)obj["PrintTicket"]["PrintSum"]).ToString().Replace("\"", "")));
                GlobalValues.iNormalFontSize = System.Convert.ToInt16((((JValue)obj["PrintTicket"]["NormalFontSize"]).ToString().Replace("\"", "")));
                GlobalValues.iAmountFontSize = System.Convert.ToInt16((((JValue)obj["PrintTicket"]["AmountFontSize"]).ToString().Replace("\"", "")));
                GlobalValues.iLineHeight = System.Convert.ToInt16((((JValue)obj["PrintTicket"]["LineHeight"]).ToString().Replace("\"", "")));
                GlobalValues.iLeftIndent = System.Convert.ToInt16((((JValue)obj["PrintTicket"]["LeftIndent"]).ToString().Replace("\"", "")));
                GlobalValues.ticketTitle = ((JValue)obj["PrintTicket"]["Title"]).ToString().Replace("\"", "");
                
                GlobalValues.MaxAmount = System.Convert.ToDecimal(((JValue)obj["MaxAmount"]).ToString().Replace("\"", ""));

                //读取POS类型设置 2016.02.16
                if ("1".Equals(((JValue)obj["Pos"]["Yhk"]).ToString().Replace("\"", "")))
                {
                    GlobalValues.isOpenPosYhk = true;
                }
                else
                {
                    GlobalValues.isOpenPosYhk = false;
                }

                //读取POS类型设置 2016.02.16
                if ("1".Equals(((JValue)obj["Pos"]["Sbk"]).ToString().Replace("\"", "")))
                {
                    GlobalValues.isOpenPosSbk = true;
                }
                else
                {
                    GlobalValues.isOpenPosSbk = false;
                }

                //读取POS类型设置 2016.02.16
                if ("1".Equals(((JValue)obj["Pos"]["Post"]).ToString().Replace("\"", "")))
                {
                    GlobalValues.isOpenPosSm = true;
                }
                else
                {
                    GlobalValues.isOpenPosSm = false;
                }

                //读取POS类型设置 2016.02.16
                if ("1".Equals(((JValue)obj["Pos"]["Ybsm"]).ToString().Replace("\"", "")))
                {
                    GlobalValues.isOpenPosYbsm = true;
                }
                else
                {
                    GlobalValues.isOpenPosYbsm = false;
                }

                //读取POS类型设置 2016.03.18
                if ("1".Equals(((JValue)obj["Pos"]["Ptsk"]).ToString().Replace("\"", "")))
                {
                    GlobalValues.isOpenPtsk = true;
                }
                else
                {
                    GlobalValues.isOpenPtsk = false;
                }

                //读取POS类型设置 2016.06.07
                if ("1".Equals(((JValue)obj["Pos"]["Ysy"]).ToString().Replace("\"", "")))
                {
                    GlobalValues.isOpenPosYsy = true;
                }
                else
                {
                    GlobalValues.isOpenPosYsy = false;
                }

                //监听支付工具窗体
                if ("1".Equals(((JValue)obj["Spy"]["AutoNumMode"]).ToString().Replace("\"", "")))
                {
                    GlobalValues.isAutoNumMode = true;
                }
                else
                {
                    GlobalValues.isAutoNumMode = false;
                }
                GlobalValues.spyMode = ((JValue)obj["Spy"]["SpyMode"]).ToString().Replace("\"", "").Trim();
                GlobalValues.spyManualX = ((JValue)obj["Spy"]["ManualX"]).ToString().Replace("\"", "").Trim();
                GlobalValues.spyManualY = ((JValue)obj["Spy"]["ManualY"]).ToString().Replace("\"", "").Trim();
                // SleepTime has its own try block: a bad value is only logged, spySleepTime keeps
                // its previous value, and reading goes on.
                string sleepTime = ((JValue)obj["Spy"]["SleepTime"]).ToString().Replace("\"", "").Trim();
                try
                {
                    GlobalValues.spySleepTime = Int32.Parse(sleepTime);
                }
                catch(Exception exp)
                {
                    CommonTools.WriteErrorLog(exp.Message);
                }

                //读取经销商号和客户号
                GlobalValues.agentComNo = ((JValue)obj["dlcom"]).ToString().Trim();
                GlobalValues.customerComNo = ((JValue)obj["kxcom"]).ToString().Trim();
                //取款方式
                GlobalValues.defaultGetAmtWay = Int32.Parse(((JValue)obj["DefaultGetAmtWay"]).ToString().Trim());
                // IsShowMain and IsShowMerNa are optional: a missing key counts as off instead of
                // throwing.
                if (obj["IsShowMain"] != null &&  "1".Equals(((JValue)obj["IsShowMain"]).ToString().Replace("\"", "")))
                {
                    GlobalValues.isShowMain = true;
                }
                else
                {
                    GlobalValues.isShowMain = false;
                }

                if (obj["IsShowMerNa"] != null && "1".Equals(((JValue)obj["IsShowMerNa"]).ToString().Replace("\"", "")))
                {
                    GlobalValues.isShowMerna = true;
                }
                else
                {
                    GlobalValues.isShowMerna = false;
                }


                // Chooses the amount source: 2 starts the socket helper, 3 starts the spy, and any
                // other value starts neither.
                if (GlobalValues.defaultGetAmtWay == 2)
                {
                    SocketHelper.GetInstance().StartSocketHelper();
                }
                else if (GlobalValues.defaultGetAmtWay == 3)
                {
                    SpyUtil.GetInstance().StartSpy();
                }

                //读取商户配置信息
                GlobalValues.syglPwd = dbmanage.SeclectDB_Param("syglpwd");

                string sQdbs = "0";
                // Reads the merchant rows whose qdbs is '0'. If several rows match, each one
                // overwrites the fields, so the last row read wins; if none match, the fields keep
                // their earlier values.
                sql = string.Format("SELECT * FROM tb_merchant WHERE qdbs LIKE '{0}' ", sQdbs);
                sqlCommand = new SQLiteCommand(sql, DBConn);
                sqlReader = sqlCommand.ExecuteReader();
                while (sqlReader.Read())
                {
                    GlobalValues.BankFlag = sqlReader["bankflag"].ToString().Trim();
                    GlobalValues.MerNo = sqlReader["merno"].ToString().Trim();
                    GlobalValues.MerNa = sqlReader["merna"].ToString().Trim();
                    GlobalValues.TermNo = sqlReader["termno"].ToString().Trim();
                    GlobalValues.TermKey = sqlReader["termkey"].ToString().Trim();
                }
                sqlReader.Close();

                // In single-item mode, the rows whose qdbs is '1' fill the separate Dp merchant
                // fields the same way.
                if (gbDanpin)
                {
                    sQdbs = "1";
                    sql = string.Format("SELECT * FROM tb_merchant WHERE qdbs LIKE '{0}' ", sQdbs);
                    sqlCommand = new SQLiteCommand(sql, DBConn);
                    sqlReader = sqlCommand.ExecuteReader();
                    while (sqlReader.Read())
                    {
                        GlobalValues.BankFlagDp = sqlReader["bankflag"].ToString().Trim();
                        GlobalValues.MerNoDp = sqlReader["merno"].ToString().Trim();
                        GlobalValues.MerNaDp = sqlReader["merna"].ToString().Trim();
                        GlobalValues.TermNoDp = sqlReader["termno"].ToString().Trim();
                        GlobalValues.TermKeyDp = sqlReader["termkey"].ToString().Trim();
                    }
                    sqlReader.Close();
                }
				
				if (gbDanpin)
                {
                    // Loads the active goods (status '1') in goods_id order with every sum at 0;
                    // checkDanPin matches scans against their barCode.
                    sql = string.Format("SELECT * FROM tb_goods WHERE status='1' ORDER BY goods_id ");
                    sqlCommand = new SQLiteCommand(sql, DBConn);
                    sqlReader = sqlCommand.ExecuteReader();
                    Goods.goodsList.Clear();
                    while (sqlReader.Read())
                    {
                        GoodsDetail detial = new GoodsDetail();
                        detial.goodsId = sqlReader["goods_id"].ToString().Trim();
                        detial.goodsCategory = sqlReader["goods_category"].ToString().Trim();
                        detial.goodsName = sqlReader["goods_name"].ToString().Trim();
                        detial.price = sqlReader["price"].ToString().Trim();
                        detial.barCode = sqlReader["barcode"].ToString().Trim();
                        detial.body = sqlReader["body"].ToString().Trim();
                        detial.status = sqlReader["status"].ToString().Trim();
                        detial.sum = 0;

                        Goods.goodsList.Add(detial);
                    }
                }
                else
                {
                    //隐藏界面
                    this.tbDp.Visibility = Visibility.Hidden;
                    // Without single-item mode the label, count and add controls are hidden and
                    // the window shrinks to 55 high with a smaller logo.
                    this.bdCount.Visibility = Visibility.Hidden;
                    this.btnAdd.Visibility = Visibility.Hidden;

                    this.Height = 55;
                    this.imgLogo.Width = 80;
                    this.imgLogo.Height = 44;
                }
                sqlReader.Close();

                //服务器信息初始化
                JObject fwqcfg = (JObject)JsonConvert.DeserializeObject((dbmanage.SeclectDB_Param("servercfg")));
                // servercfg is a JSON string stored as a parameter; svrip, svrport and svrkeyport
                // are kept as strings with quotes removed.
                GlobalValues.SvrIp = ((JValue)fwqcfg["svrip"]).ToString().Replace("\"", "");
                GlobalValues.SvrPort = ((JValue)fwqcfg["svrport"]).ToString().Replace("\"", "");
                GlobalValues.SvrKeyPort = ((JValue)fwqcfg["svrkeyport"]).ToString().Replace("\"", ""); //密钥交换端口

                //终端识别号初始化
                GlobalValues.SerialNo = dbmanage.SeclectDB_Param("systemsn");
                // The serial number is cut to its first 20 characters; shorter values and null are
                // left as they are.
                if (GlobalValues.SerialNo != null && GlobalValues.SerialNo.Length > 20)
                {
                    GlobalValues.SerialNo = GlobalValues.SerialNo.Substring(0, 20);
                }

                //读取终端期初化配置 2016.09.27
                JObject htcfg = JObject.Parse(obj.GetValue("htcfg").ToString());
                // htcfg is read twice: here as a JObject for isHtFlag, and below by deserializing
                // the whole config into Appcfg for the event list and the key sleep time.
                if ("1".Equals(((JValue)htcfg["isHtFlag"]).ToString().Replace("\"", "")))
                {
                    GlobalValues.isHtFlag = true;
                }
                else
                {
                    GlobalValues.isHtFlag = false;
                }

                //2016.09.28
                Appcfg appCfgObj = JsonConvert.DeserializeObject<Appcfg>(obj.ToString());
                GlobalValues.htEventList = appCfgObj.htcfg.EventList;
                GlobalValues.KeySleepTime = appCfgObj.htcfg.KeySleep;
            }
            catch (Exception ex)
            {
                messageBox.gsMessage = "系统初始化失败！[ " + ex.Message + " ]";
                messageBox.ShowDialog();
                
            }
            finally
            {
                // Runs after success and after failure, closing the last reader and the connection
                // opened by GetMyConn.
                if (sqlReader != null) sqlReader.Close();
                if (DBConn != null)
                {
                    DBConn.Close();
                }
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The topmost timer and keyboard hook are paused only while openManageWin runs,
                // then started again.
                TopmostTimer.Stop();
                KeyboardEventHook.HookEnd();
                HotKeys.openManageWin(this);
                KeyboardEventHook.HookStart();
                StartTopTimer();
            }
        }

        private void tbAmount_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Clicking the amount box opens the pay window with the trimmed amount and no
                // code, pausing the hook and timer around the call as Image_MouseDown does.
                TopmostTimer.Stop();
                KeyboardEventHook.HookEnd();
                HotKeys.openPayWin("",  tbAmount.Text.Trim());
                KeyboardEventHook.HookStart();
                StartTopTimer();
            }
        }

        private void tbAmount_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void tbAmount_PreviewKeyUp(object sender, KeyEventArgs e)
        {

        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Switches to manual code entry: the label text changes, the count and add controls
            // hide, and the entry box is moved to (93,55) and focused. tbDp_MouseDown switches
            // back.
            tbDp.Text = "单品编码";
            btnAdd.Visibility = Visibility.Hidden;
            bdCount.Visibility = Visibility.Hidden;


            bdQrcode.Margin = new Thickness(93, 55, 0, 0);

            bdQrcode.Visibility = Visibility.Visible;
            this.tbQrcode.Focus();

            gbIsHandWorkDanPin = true;
        }

        //barcode事件处理
        void barCodeEvent(KeyboardEventHook.BarCodes barCode)
        {
            // The hook's callback goes through Invoke, which runs the body on the UI thread and
            // makes the calling thread wait until it finishes, because the body reads and changes
            // controls.
            this.Dispatcher.Invoke(new Action(() =>
            {
                Console.WriteLine("捕捉到条码：" + barCode.Type.ToString() + " " + barCode.BarCode);
                Console.WriteLine("Thread+" + Thread.CurrentThread.ManagedThreadId.ToString());
                string amount = tbAmount.Text.Trim();
                // A code is sorted by its first two characters and its length. An 18-character
                // code starting "13" takes the first branch, an 18-character code starting "28"
                // the second and a 19-character code starting "62" the third; anything else, such
                // as a 13-digit code, goes to showDanPin in single-item mode.
                String code = barCode.BarCode.Substring(0, 2);
                if ("10|11|12|13|14|15".IndexOf(code) >= 0 && barCode.BarCode.Length == 18)
                {
                    // Nothing happens if a pay window is already open or this kind of code is
                    // switched off in BarCodeMonitor, and the code is not passed to showDanPin
                    // either.
                    if (!GlobalValues.paywinIsOpen && GlobalValues.isStartWxListen)
                    {
                        // All three branches pause the same way: this window's and the manage
                        // window's timers stop and the hook is removed while openPayWin runs.
                        // Afterwards the manage window's timer restarts if that window is open,
                        // otherwise this one's, and the hook is put back.
                        TopmostTimer.Stop();
                        if (GlobalValues.managewinIsOpen)
                        {
                            GlobalValues.manageWin.TopmostTimer.Stop();
                        }
                        if (GlobalValues.barCodeMode >= 1)
                        {
                            KeyboardEventHook.HookEnd();
                        }
                        HotKeys.openPayWin(barCode.BarCode, amount);
                        if (GlobalValues.managewinIsOpen)
                        {
                            GlobalValues.manageWin.StartTopTimer();
                        }
                        else
                        {
                            StartTopTimer();
                        }
                        if (GlobalValues.barCodeMode >= 1)
                        {
                            KeyboardEventHook.HookStart();
                        }
                    }
                }
                else if ("25|26|27|28|29|30".IndexOf(code) >= 0 && barCode.BarCode.Length == 18)
                {
                    if (!GlobalValues.paywinIsOpen && GlobalValues.isStartZfbListen)
                    {
                        TopmostTimer.Stop();
                        if (GlobalValues.managewinIsOpen)
                        {
                            GlobalValues.manageWin.TopmostTimer.Stop();
                        }
                        if (GlobalValues.barCodeMode >= 1)
                        {
                            KeyboardEventHook.HookEnd();
                        }
                        HotKeys.openPayWin(barCode.BarCode, amount);
                        if (GlobalValues.managewinIsOpen)
                        {
                            GlobalValues.manageWin.StartTopTimer();
                        }
                        else
                        {
                            StartTopTimer();
                        }
                        if (GlobalValues.barCodeMode >= 1)
                        {
                            KeyboardEventHook.HookStart();
                        }
                    }
                }
                else if ("62".IndexOf(code) >= 0 && barCode.BarCode.Length == 19)
                {
                    if (!GlobalValues.paywinIsOpen && GlobalValues.isStartYsfListen)
                    {
                        TopmostTimer.Stop();
                        if (GlobalValues.managewinIsOpen)
                        {
                            GlobalValues.manageWin.TopmostTimer.Stop();
                        }
                        if (GlobalValues.barCodeMode >= 1)
                        {
                            KeyboardEventHook.HookEnd();
                        }
                        HotKeys.openPayWin(barCode.BarCode, amount);
                        if (GlobalValues.managewinIsOpen)
                        {
                            GlobalValues.manageWin.StartTopTimer();
                        }
                        else
                        {
                            StartTopTimer();
                        }
                        if (GlobalValues.barCodeMode >= 1)
                        {
                            KeyboardEventHook.HookStart();
                        }
                    }
                }
                else
                {
                    if (gbDanpin)
                    {
                        showDanPin(barCode.BarCode);
                    }
                }


            }));
        }

        private void tbDp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Clicking the label switches back to the count view and hides the code entry box.
                tbDp.Text = "单品数量";
                bdCount.Visibility = Visibility.Visible;
                bdQrcode.Visibility = Visibility.Hidden;
                btnAdd.Visibility = Visibility.Visible;
            }
        }

        void showDanPin(string sBarCode)
        {

            Debug.WriteLine(sBarCode);
            // The list window is created once, on first use, 101 below this window's top and 50
            // high, and stays hidden until a code matches. isOpenDanPinWin marks that it exists,
            // and btnDelSum_Click clears the flag when it closes the window.
            if (!GlobalValues.isOpenDanPinWin)
            {
                GlobalValues.isOpenDanPinWin = true;
                GlobalValues.danPinWin = new DanPinWin(frmMainWin.Left, frmMainWin.Top + 101, this);
                GlobalValues.danPinWin.Height = 50;
                GlobalValues.danPinWin.Hide();
            }

            // The window is only made visible when checkDanPin found the code; unknown codes leave
            // it as it is.
            if (checkDanPin(sBarCode) && !(GlobalValues.danPinWin.IsVisible))
            {
                GlobalValues.danPinWin.Visibility = Visibility.Visible;
            }

            //清空条码框
            if (gbIsHandWorkDanPin)
            {
                tbQrcode.Text = "";
            }
        }

        bool checkDanPin(string sBarCode)
        {
            int i;
            int iCount;
            int j;
            int jCount;
            bool bInCurrent;
            bool bFound;
            bInCurrent = false;
            bFound = false;
            GoodsDetail detial;

            //2016.06.21
            jCount = Goods.goodsList.Count;
            // Linear search of the catalogue; only the first goods entry with this barcode counts.
            for (j = 0; j < jCount; j++)
            {
                detial = Goods.goodsList[j];
                if (sBarCode.Equals(detial.barCode))
                {
                    bFound = true;
                    iCount = GoodsCurrent.goodsCurrentList.Count;
                    for (i = 0; i < iCount; i++)
                    {
                        GoodsDetail curdetial = GoodsCurrent.goodsCurrentList[i];
                        // An item already in the sale only has its count raised and its row's
                        // number updated; a new item gets sum 1 and a new row.
                        if (sBarCode.Equals(curdetial.barCode))
                        {
                            GoodsCurrent.goodsCurrentList[i].sum += 1;
                            bInCurrent = true;
                            break;
                        }
                    }
                    if (!bInCurrent)
                    {
                        detial.sum = 1;
                        GoodsCurrent.goodsCurrentList.Add(detial);

                        //创建单品ui 
                        AddDanPinCtl(detial);
                    }
                    else
                    {
                        //refresh sum txt
                        RefreshDanPinCtl(detial);
                    }
                    // The total on the main window rises by one for each matched scan.
                    tbCount.Text = "" + (int.Parse(tbCount.Text) + 1);
                    break;
                }
            }
            return bFound;
        }


        private void RefreshDanPinCtl(GoodsDetail goodsDetail)
        {
            // Finds the row's count box by its registered name, "Sum_" plus the barcode, and adds
            // one to the number shown; checkDanPin has already raised the item's sum.
            string ElemetName = "Sum_" + goodsDetail.barCode;
            TextBox textsum = GlobalValues.danPinWin.gridDanPin.FindName(ElemetName) as TextBox;
            textsum.Text = (int.Parse(textsum.Text.Trim()) + 1).ToString();
        }

        /// <summary>
        /// Call this only when the item is in GoodsCurrent.goodsCurrentList: the row's position
        /// comes from its index in the list. Example: the third item gives iCurPos 2, a window
        /// height of 100 and a row top margin of 65.
        /// </summary>
        private void AddDanPinCtl(GoodsDetail goodsDetail)
        {
            int iCount = GoodsCurrent.goodsCurrentList.Count;
            System.Diagnostics.Debug.WriteLine("iCount=" + iCount.ToString());
            int iCurPos = GoodsCurrent.goodsCurrentList.IndexOf(goodsDetail);
            // Each row is 25 high with its top at 15 + 25 × index. The columns start at 10 for the
            // name (130 wide), 150 for the count, 190 for + and 215 for -.
            GlobalValues.danPinWin.Height = 50 + iCurPos * 25; ;  //2016.06.21

            TextBlock textname = new TextBlock();
            textname.Name = "Name_" + goodsDetail.barCode;
            textname.Foreground = Brushes.White;
            textname.Text = goodsDetail.goodsName;
            textname.Width = 130;
            textname.FontSize = 15;
            textname.TextAlignment = TextAlignment.Center;
            textname.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            textname.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            textname.Margin = new Thickness(10, 15 + 25 * iCurPos, 0, 0); //2016.06.21
            GlobalValues.danPinWin.gridDanPin.Children.Add(textname);
            // Each control is registered under its prefix plus the barcode so handlers can find it
            // with FindName. RegisterName throws if a name is already taken, which is why
            // RefreshDanPinWin unregisters names before calling this again.
            GlobalValues.danPinWin.gridDanPin.RegisterName(textname.Name, textname);

            TextBox textsum = new TextBox();
            textsum.Name = "Sum_" + goodsDetail.barCode;
            // The count box starts from the item's sum and is read-only; only the + and - buttons
            // change it.
            textsum.Text = goodsDetail.sum.ToString();
            textsum.IsReadOnly = true;

            Debug.WriteLine(textsum.Text);
            textsum.Width = 30;
            textsum.Height = 20;
            textsum.TextAlignment = TextAlignment.Center;
            textsum.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            textsum.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            textsum.Margin = new Thickness(150, 15 + 25 * iCurPos, 0, 0); //2016.06.21

            GlobalValues.danPinWin.gridDanPin.Children.Add(textsum);
            GlobalValues.danPinWin.gridDanPin.RegisterName(textsum.Name, textsum);
            Debug.WriteLine(textsum.Name);

            Button btnAddSum = new Button();
            btnAddSum.Name = "AddSum_" + goodsDetail.barCode;
            btnAddSum.Content = "+";
            btnAddSum.Cursor = Cursors.Hand;
            btnAddSum.Width = 20;
            btnAddSum.Height = 20;

            btnAddSum.HorizontalAlignment = HorizontalAlignment.Center;
            btnAddSum.VerticalContentAlignment = VerticalAlignment.Center;
            btnAddSum.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            btnAddSum.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            btnAddSum.Margin = new Thickness(190, 15 + 25 * iCurPos, 0, 0); //2016.06.21


            btnAddSum.Click += new RoutedEventHandler(btnAddSum_Click);
            GlobalValues.danPinWin.gridDanPin.Children.Add(btnAddSum);
            GlobalValues.danPinWin.gridDanPin.RegisterName(btnAddSum.Name, btnAddSum);

            Button btnDelSum = new Button();
            btnDelSum.Name = "DelSum_" + goodsDetail.barCode;
            btnDelSum.Content = "-";
            btnDelSum.Cursor = Cursors.Hand;
            btnDelSum.Width = 20;
            btnDelSum.Height = 20;

            btnDelSum.HorizontalAlignment = HorizontalAlignment.Center;
            btnDelSum.VerticalContentAlignment = VerticalAlignment.Center;
            btnDelSum.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            btnDelSum.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            btnDelSum.Margin = new Thickness(215, 15 + 25 * iCurPos, 0, 0); //2016.06.21


            btnDelSum.Click += new RoutedEventHandler(btnDelSum_Click);
            GlobalValues.danPinWin.gridDanPin.Children.Add(btnDelSum);
            GlobalValues.danPinWin.gridDanPin.RegisterName(btnDelSum.Name, btnDelSum);
        }

        //+1
        //底层数据加1，同时主界面总数加1，金额+价格
        void btnAddSum_Click(object sender, EventArgs e)
        {
            string elementName;
            int i;
            int iCount;
            Button btnAddSum;
            btnAddSum = sender as Button;
            // The + button's name maps to its count box by swapping the prefix, for example
            // "AddSum_123" to "Sum_123". The shown count, the main total and the item's sum each
            // go up by one.
            elementName = btnAddSum.Name.Replace("AddSum_", "Sum_");
            TextBox textsum = GlobalValues.danPinWin.gridDanPin.FindName(elementName) as TextBox;
            textsum.Text = (int.Parse(textsum.Text.Trim()) + 1).ToString();
            tbCount.Text = (int.Parse(tbCount.Text.Trim()) + 1).ToString();
            Debug.WriteLine(elementName);
            Debug.WriteLine(textsum.Text);

            iCount = GoodsCurrent.goodsCurrentList.Count;
            for (i = 0; i < iCount; i++)
            {
                GoodsDetail detial = GoodsCurrent.goodsCurrentList[i];
                // Only the first list entry with the button's barcode is updated; the method then
                // returns.
                if (detial.barCode.Equals(btnAddSum.Name.Replace("AddSum_", "")))
                {
                    detial.sum = detial.sum + 1;
                    return;
                }

            }
        }
        //-1
        //底层数据减1，同时主界面总数减1，金额-价格
        void btnDelSum_Click(object sender, EventArgs e)
        {
            string sBarCode;
            int i;
            int iCount;
            int sum;
            int iTotSum;
            // delgoodsDetail starts as a fresh GoodsDetail, and if the loop replaces it with a
            // list entry that entry is removed after the loop, so the list is not changed while it
            // is being walked.
            GoodsDetail delgoodsDetail = new GoodsDetail();
            Button btnDelSum = sender as Button;
            sBarCode = btnDelSum.Name.Replace("DelSum_", "");
            TextBox textsum = GlobalValues.danPinWin.gridDanPin.FindName("Sum_" + sBarCode) as TextBox;

            sum = int.Parse(textsum.Text.Trim());
            // If the shown count is already 0 or below, the button does nothing.
            if (sum > 0)
            {
                textsum.Text = (sum - 1).ToString();
                tbCount.Text = (int.Parse(tbCount.Text.Trim()) - 1).ToString();
                Debug.WriteLine("Sum_" + sBarCode);
                Debug.WriteLine(textsum.Text);

                iTotSum = 0;
                iCount = GoodsCurrent.goodsCurrentList.Count;
                for (i = 0; i < iCount; i++)
                {
                    GoodsDetail detial = GoodsCurrent.goodsCurrentList[i];
                    if (detial.barCode.Equals(btnDelSum.Name.Replace("DelSum_", "")))
                    {
                        detial.sum = detial.sum - 1;

                        // When an item's sum reaches 0 its four names are unregistered here; its
                        // controls vanish when RefreshDanPinWin clears the grid.
                        if (detial.sum <= 0)
                        {
                            GlobalValues.danPinWin.gridDanPin.UnregisterName("Name_" + sBarCode);
                            GlobalValues.danPinWin.gridDanPin.UnregisterName("Sum_" + sBarCode);
                            GlobalValues.danPinWin.gridDanPin.UnregisterName("AddSum_" + sBarCode);
                            GlobalValues.danPinWin.gridDanPin.UnregisterName("DelSum_" + sBarCode);
                            delgoodsDetail = detial;
                        }
                    }
                    // iTotSum adds up every item's sum after the decrement. Example: with A at 1
                    // and B at 2, pressing - on A leaves A at 0 and removed, a total of 2, and the
                    // window rebuilt with B in the first row.
                    iTotSum = iTotSum + detial.sum;
                }

                if (delgoodsDetail.barCode != null)
                {
                    GoodsCurrent.goodsCurrentList.Remove(delgoodsDetail);

                    RefreshDanPinWin();
                }

                //检查数量为0关闭窗口
                if (iTotSum <= 0)
                {
                    // When nothing is left, the list window is closed and the flag is cleared, so
                    // the next matched scan makes showDanPin create a new window.
                    GlobalValues.isOpenDanPinWin = false;
                    GlobalValues.danPinWin.Close();
                    GoodsCurrent.goodsCurrentList.Clear();
                }
            }
        }

        private void RefreshDanPinWin()
        {
            // Children.Clear removes the controls but not their registered names, so each
            // remaining item's names are unregistered before AddDanPinCtl rebuilds its row at the
            // item's new index.
            GlobalValues.danPinWin.gridDanPin.Children.Clear();
            int i;
            int iCount;
            iCount = GoodsCurrent.goodsCurrentList.Count;
            for (i = 0; i < iCount; i++)
            {
                string barCode;
                GoodsDetail detial = GoodsCurrent.goodsCurrentList[i];
                barCode = detial.barCode;

                GlobalValues.danPinWin.gridDanPin.UnregisterName("Name_" + barCode);
                GlobalValues.danPinWin.gridDanPin.UnregisterName("Sum_" + barCode);
                GlobalValues.danPinWin.gridDanPin.UnregisterName("AddSum_" + barCode);
                GlobalValues.danPinWin.gridDanPin.UnregisterName("DelSum_" + barCode);
                AddDanPinCtl(detial);

            }
        }

        private void frmMainWin_LocationChanged(object sender, EventArgs e)
        {
            if (GlobalValues.isOpenDanPinWin)
            {
                // Keeps the list window at this window's left edge and 101 below its top whenever
                // this window moves.
                GlobalValues.danPinWin.Left = frmMainWin.Left;
                GlobalValues.danPinWin.Top = frmMainWin.Top + 101;

            }
        }

        private void tbQrcode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter submits the typed code; blank input is ignored, and focus stays in the box
                // for the next code.
                string qrcode = tbQrcode.Text.Trim();
                //数据带入到showDanPin方法中
                if (!"".Equals(qrcode))
                {
                    showDanPin(qrcode);
                }
                tbQrcode.Focus();
            }
        }

        private void frmMainWin_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }
    }
}
