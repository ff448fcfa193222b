using System;
using System.Data.SQLite;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FenteVia.cfg;
using FenteVia.InsetPage;
using FenteVia.Tools;
using Newtonsoft.Json.Linq;

namespace FenteVia
{
    /// <summary>
    /// ManageWin.xaml 的交互逻辑：管理窗口，左侧功能按钮，右侧显示页面。
    /// 由 HotKeys.openManageWin 打开（托盘“管理”、主窗口右键“管理”、点 logo、热键）
    /// </summary>
    public partial class ManageWin : Window
    {
        private WpfMessageBox wpfMessageBox = new WpfMessageBox();

        public DispatcherTimer TopmostTimer;

        //交接班页面“重新打印”的交接班记录
        private ShiftWorkItem shiftWorkItem;

        public ManageWin()
        {
            InitializeComponent();
            this.ShowInTaskbar = false;

            // 与收银窗口相同：每 TopmostRate 秒置顶并激活一次，弹出其他窗口前须先停下；
            // 本窗口所属的窗口（用户管理）开着时不激活
            this.TopmostTimer = new DispatcherTimer();
            this.TopmostTimer.Tick += new EventHandler(this.timeCycle);
            this.TopmostTimer.Interval = TimeSpan.FromSeconds(GlobalValues.TopmostRate);
            this.StartTopTimer();
        }

        public void StartTopTimer()
        {
            try
            {
                if (this.TopmostTimer.IsEnabled)
                {
                    // Stopping first makes every call restart a full interval from now instead of
                    // keeping the old schedule.
                    this.TopmostTimer.Stop();
                }
                this.TopmostTimer.Start();
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("ManageWin启动置顶任务报错啦！" + ex.ToString());
            }
        }

        private void timeCycle(object sender, EventArgs e)
        {
            if (this.OwnedWindows.Count > 0)
            {
                return;
            }
            this.Topmost = true;
            this.Activate();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Set at once so the window is on top before the first timer tick.
            this.Topmost = true;
            //首页：今天的交接班记录
            RunAction("jjbcx");
        }

        /// <summary>
        /// 关闭时触发红头事件“03 管理页面关闭”；页面是单例，从框架中取下以便下次再放入，
        /// 交接班页面的重新打印也不再指向本窗口
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            this.TopmostTimer.Stop();
            frameMain.Content = null;
            ShiftWorkPage.getInstance().removeClickEvent(btnJjbReprint_Click);
            if (GlobalValues.isHtFlag && GlobalValues.htEventList != null)
            {
                try
                {
                    foreach (HtOneEvent htEvent in GlobalValues.htEventList)
                    {
                        if ("03".Equals(htEvent.htEvent))
                        {
                            HtResponse.Response(htEvent.actionList);
                        }
                    }
                }
                catch (Exception ex)
                {
                    CommonTools.WriteErrorLog("ManageWin closed error " + ex.Message);
                }
            }
        }

        /// <summary>
        /// 提示信息（HtPage 保存时调用）
        /// </summary>
        public void ShowHtMessage(string sMessage)
        {
            // The timer would re-activate this window over the modal box, so it stays stopped
            // while the box is open.
            this.TopmostTimer.Stop();
            wpfMessageBox.gsMessage = sMessage;
            wpfMessageBox.ShowDialog();
            this.StartTopTimer();
        }

        /// <summary>
        /// 取坐标（HtPage 点击动作），返回 "[x,y]"；取消时为 "[0,0]"
        /// </summary>
        public string Getzb_Click()
        {
            this.TopmostTimer.Stop();
            // Reset so a cancelled pick returns "[0,0]" rather than the previous point.
            GlobalValues.zbTempX = 0;
            GlobalValues.zbTempY = 0;
            //取坐标的截屏里不要有管理窗口：先移到屏幕外
            double dLeft = this.Left;
            // Puts the right edge of the window at the left edge of the whole virtual screen, so
            // no monitor shows it.
            this.Left = SystemParameters.VirtualScreenLeft - this.Width;
            GetPointWin getPointWin = new GetPointWin();
            getPointWin.ShowDialog();
            this.Left = dLeft;
            this.StartTopTimer();
            return "[" + GlobalValues.zbTempX.ToString() + "," + GlobalValues.zbTempY.ToString() + "]";
        }

        /// <summary>
        /// 执行功能，名称同热键配置：jjb 交接班，jjbcx 交接班查询，ddcx/mbcx 订单查询，cxdd 撤销，sqtk 退款
        /// </summary>
        public void RunAction(string sAction)
        {
            // Unknown names do nothing.
            switch (sAction)
            {
                case "jjb":
                    shiftWork();
                    break;
                case "jjbcx":
                    showPage(ShiftWorkQuery.getInstance());
                    ShiftWorkQuery.getInstance().showQueryGrid();
                    break;
                case "ddcx":
                case "mbcx":
                case "cxdd":
                case "sqtk":
                    processOrder(sAction);
                    break;
            }
        }

        private void btnAction_Click(object sender, RoutedEventArgs e)
        {
            // Each action button's Tag must hold, as a string, one of the names RunAction accepts.
            RunAction((string)((Button)sender).Tag);
        }

        private void showPage(object page)
        {
            gridMerchant.Visibility = Visibility.Collapsed;
            frameMain.Visibility = Visibility.Visible;
            frameMain.Content = page;
        }

        /// <summary>
        /// 交接班：统计写入 tb_settlement 后在交接班页面显示新的一条（可重新打印），开启打印小票时打印
        /// </summary>
        private void shiftWork()
        {
            runTrans(t => t.ShiftWork(), (bResult, sMessage, sRetVal) =>
            {
                ShowHtMessage(sMessage);
                if (bResult)
                {
                    //新的一条是最后插入的一行
                    using (SQLiteConnection conn = DBManage.GetMyConn())
                    using (SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM tb_settlement ORDER BY rowid DESC LIMIT 1", conn))
                    using (SQLiteDataReader sdReader = cmd.ExecuteReader())
                    {
                        // When bResult is true, this read is expected to find the row ShiftWork
                        // just inserted.
                        sdReader.Read();
                        shiftWorkItem = ShiftWorkQuery.readItem(sdReader);
                    }
                    ShiftWorkPage shiftWorkPage = ShiftWorkPage.getInstance();
                    shiftWorkPage.ShowItem(shiftWorkItem, btnJjbReprint_Click);
                    //页面是单例：先去掉再加，一次点击只打一张
                    shiftWorkPage.removeClickEvent(btnJjbReprint_Click);
                    shiftWorkPage.addClickEvent(btnJjbReprint_Click);
                    showPage(shiftWorkPage);
                    if (GlobalValues.isPrintTicket)
                    {
                        // Passes false here and true in btnJjbReprint_Click; both prints use the
                        // same record.
                        CommonTools.printJjbTicketV2(shiftWorkItem, false);
                    }
                }
            });
        }

        private void btnJjbReprint_Click(object sender, RoutedEventArgs e)
        {
            CommonTools.printJjbTicketV2(shiftWorkItem, true);
        }

        /// <summary>
        /// 订单查询、撤销、退款：输入订单号（小票上的系统流水，或本机流水号）找到原收款订单，
        /// POS 订单走 POS 交易；退款再输入金额（元），默认未退的余额，改小即部分退款
        /// </summary>
        private void processOrder(string sAction)
        {
            string sSysNo = inputText("请输入订单号", "");
            if (sSysNo == null || "".Equals(sSysNo))
            {
                return;
            }
            //先按本机流水号找，再按小票上的系统流水（平台订单号）找
            MainTrans mainTrans = DBManage.GetOrigMainTransInfo("0", sSysNo, "", "1");
            // GetOrigMainTransInfo never returns null; a miss shows as sysNo being null.
            if (mainTrans.sysNo == null)
            {
                mainTrans = DBManage.GetOrigMainTransInfo("1", "", sSysNo, "1");
            }
            if (mainTrans.sysNo == null)
            {
                ShowHtMessage("没有找到订单 " + sSysNo);
                return;
            }
            // Only POS records get an appnameid (InsertPayPos sets it), so an empty one routes the
            // order to the scan transactions.
            bool bPos = mainTrans.appNameId != null && !"".Equals(mainTrans.appNameId);
            //扫码订单按银行标识判断是否支持撤销
            if ("cxdd".Equals(sAction) && !bPos && !CommonTools.isHadVoid())
            {
                ShowHtMessage("该商户不支持撤销");
                return;
            }

            //退款金额（分），null 为全额
            string sRefundAmt = null;
            if ("sqtk".Equals(sAction))
            {
                // Proposes what is still refundable. For example, an order of 10000 fen with 2500
                // already refunded proposes 7500 fen, shown in yuan.
                string sLeft = (CommonTools.strToInt(mainTrans.orderAmount) - CommonTools.strToInt(mainTrans.refundAmount)).ToString();
                string sInput = inputText("请输入退款金额", CommonTools.CentToYuan(sLeft));
                decimal dAmt;
                if (sInput == null)
                {
                    return;
                }
                // Parsing follows the current culture; zero, negative and non-numeric input are
                // all rejected.
                if (!decimal.TryParse(sInput, out dAmt) || dAmt <= 0)
                {
                    ShowHtMessage("退款金额不正确");
                    return;
                }
                // Converts yuan to fen with rounding of halves to even. "12.5" gives "1250",
                // "0.125" gives "12" and "0.135" gives "14".
                sRefundAmt = decimal.Round(dAmt * 100).ToString("0");
                // An amount equal to the order total, not to the remaining balance, is sent as a
                // full refund.
                if (sRefundAmt.Equals(mainTrans.orderAmount))
                {
                    sRefundAmt = null;
                }
            }

            // An empty MerNoDp never matches, so every order uses qdbs "0" when no single-item
            // merchant is set.
            string sQdbs = (!"".Equals(GlobalValues.MerNoDp) && GlobalValues.MerNoDp.Equals(mainTrans.merNo)) ? "1" : "0";
            // The lambda runs on a worker thread and only reads the values captured above.
            runTrans(t =>
            {
                if ("cxdd".Equals(sAction))
                {
                    return bPos ? t.VoidPos(mainTrans) : t.Void(mainTrans);
                }
                if ("sqtk".Equals(sAction))
                {
                    if (sRefundAmt == null)
                    {
                        return bPos ? t.RefundPos(mainTrans) : t.Refund(mainTrans);
                    }
                    return bPos ? t.RefundPos(mainTrans, sRefundAmt) : t.Refund(mainTrans, sRefundAmt);
                }
                return bPos ? t.QueryPos(mainTrans) : t.Query(mainTrans);
            }, (bResult, sMessage, sRetVal) =>
            {
                //POS 订单由 POS 终端打单
                if (bResult && !bPos && GlobalValues.isPrintTicket)
                {
                    CommonTools.printTicket(sRetVal, sQdbs);
                }
                ShowHtMessage(sMessage);
            });
        }

        /// <summary>
        /// POS 结算，应用与收银窗口的银行卡收款相同
        /// </summary>
        private void btnSettlementPos_Click(object sender, RoutedEventArgs e)
        {
            string sAppId = "1".Equals(GlobalValues.yhkflag) ? "01" : "03";
            runTrans(t => t.SettlementPos(sAppId), (bResult, sMessage, sRetVal) =>
            {
                ShowHtMessage(bResult ? "POS结算完成" : sMessage);
            });
        }

        private void btnMerchant_Click(object sender, RoutedEventArgs e)
        {
            frameMain.Visibility = Visibility.Collapsed;
            gridMerchant.Visibility = Visibility.Visible;
            // Assigning a different index raises SelectionChanged, which fills the fields. When
            // the index is already 0 no event fires, so the handler is called directly; it ignores
            // its event args, so null is passed.
            if (cbQdbs.SelectedIndex != 0)
            {
                cbQdbs.SelectedIndex = 0;
            }
            else
            {
                cbQdbs_SelectionChanged(cbQdbs, null);
            }
        }

        private void cbQdbs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbQdbs.SelectedIndex == 1)
            {
                tbMerNo.Text = GlobalValues.MerNoDp;
                tbTermNo.Text = GlobalValues.TermNoDp;
            }
            else
            {
                tbMerNo.Text = GlobalValues.MerNo;
                tbTermNo.Text = GlobalValues.TermNo;
            }
            // The random code is not kept per merchant type and must be typed again after each
            // switch.
            tbRandomCode.Text = "";
        }

        /// <summary>
        /// 商户号、终端号写入 tb_merchant 和 GlobalValues，再下载密钥（qdbs 0 通用商户，1 单品商户）
        /// </summary>
        private void btnDownloadKey_Click(object sender, RoutedEventArgs e)
        {
            string sQdbs = cbQdbs.SelectedIndex == 1 ? "1" : "0";
            string sMerNo = tbMerNo.Text.Trim();
            string sTermNo = tbTermNo.Text.Trim();
            string sRandomCode = tbRandomCode.Text.Trim();
            if ("".Equals(sMerNo) || "".Equals(sTermNo))
            {
                ShowHtMessage("请输入商户号和终端号");
                return;
            }
            SQLiteConnection conn = null;
            try
            {
                conn = DBManage.GetMyConn();
                SQLiteCommand cmd = new SQLiteCommand("UPDATE tb_merchant SET merno=@merno, termno=@termno WHERE qdbs=@qdbs", conn);
                cmd.Parameters.AddWithValue("@qdbs", sQdbs);
                cmd.Parameters.AddWithValue("@merno", sMerNo);
                cmd.Parameters.AddWithValue("@termno", sTermNo);
                // No row for this qdbs yet. The command is reused with its parameters for the
                // insert, leaving name, bank flag and key empty until the download fills them.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    cmd.CommandText = "INSERT INTO tb_merchant (qdbs, bankflag, merno, merna, termno, termkey) VALUES (@qdbs, '', @merno, '', @termno, '')";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                ShowHtMessage("保存商户信息失败[ " + ex.Message + " ]");
                return;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }

            // GlobalValues change only after the save succeeded, so the download below uses the
            // numbers just stored. The random code is not written to tb_merchant.
            if ("0".Equals(sQdbs))
            {
                GlobalValues.MerNo = sMerNo;
                GlobalValues.TermNo = sTermNo;
                GlobalValues.RandomCode = sRandomCode;
            }
            else
            {
                GlobalValues.MerNoDp = sMerNo;
                GlobalValues.TermNoDp = sTermNo;
                GlobalValues.RandomCodeDp = sRandomCode;
            }
            runTrans(t => t.downloadMerchantKey(CommonTools.getDt("yyyyMMddHHmmss"), sQdbs), (bResult, sMessage, sRetVal) =>
            {
                ShowHtMessage(sMessage);
            });
        }

        private void btnHt_Click(object sender, RoutedEventArgs e)
        {
            HtPage htPage = HtPage.GetInstance();
            // Set every time, because the page is a singleton and reports back to whichever window
            // showed it last.
            htPage.ParentWindow = this;
            showPage(htPage);
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            this.TopmostTimer.Stop();
            LoginWin loginWin = new LoginWin();
            // As an owned window it makes timeCycle skip activation while it is open.
            loginWin.Owner = this;
            loginWin.ShowDialog();
            this.StartTopTimer();
        }

        /// <summary>
        /// 框选截屏识别区域（存入配置 OrcConfig），再按主窗口构造时的做法刷新 GlobalValues.sc*
        /// </summary>
        private void btnOcrArea_Click(object sender, RoutedEventArgs e)
        {
            this.TopmostTimer.Stop();
            //截屏里不要有管理窗口：先移到屏幕外
            double dLeft = this.Left;
            this.Left = SystemParameters.VirtualScreenLeft - this.Width;
            CopyScreenWinForm copyScreenWinForm = new CopyScreenWinForm();
            copyScreenWinForm.TopMost = true;
            copyScreenWinForm.ShowDialog();
            this.Left = dLeft;
            this.StartTopTimer();

            // Reads back the area CopyScreenWinForm saved; each OrcConfig key must exist.
            JObject obj = CommonTools.getAppcfg();
            GlobalValues.scStartX = CommonTools.strToInt(((JValue)obj["OrcConfig"]["OrcStartX"]).ToString().Trim());
            GlobalValues.scStartY = CommonTools.strToInt(((JValue)obj["OrcConfig"]["OrcStartY"]).ToString().Trim());
            GlobalValues.scEndX = CommonTools.strToInt(((JValue)obj["OrcConfig"]["OrcEndX"]).ToString().Trim());
            GlobalValues.scEndY = CommonTools.strToInt(((JValue)obj["OrcConfig"]["OrcEndY"]).ToString().Trim());
            // Keeps the area at least 1 pixel wide and high. For example, start 100 with end 80
            // becomes end 101.
            if (GlobalValues.scEndX <= GlobalValues.scStartX)
            {
                GlobalValues.scEndX = GlobalValues.scStartX + 1;
            }
            if (GlobalValues.scEndY <= GlobalValues.scStartY)
            {
                GlobalValues.scEndY = GlobalValues.scStartY + 1;
            }
        }

        /// <summary>
        /// 输入框，取消时返回 null
        /// </summary>
        private string inputText(string sTitle, string sDefault)
        {
            this.TopmostTimer.Stop();
            WpfTextInputBox inputBox = new WpfTextInputBox();
            inputBox.tbTitle.Text = sTitle;
            inputBox.tbAmount.Text = sDefault;
            bool? bOk = inputBox.ShowDialog();
            this.StartTopTimer();
            // A cancelled or closed box yields null; OK returns the text the box left in
            // GlobalValues.tempInput.
            return bOk == true ? GlobalValues.tempInput : null;
        }

        /// <summary>
        /// 交易在后台线程执行，期间显示等待框；完成后在界面线程上用结果、提示信息、返回值调用 done。
        /// 已有交易在执行时不再发起
        /// </summary>
        private void runTrans(Func<TransAction, bool> job, Action<bool, string, string> done)
        {
            // A request made while the flag is set is dropped without a message.
            if (GlobalValues.IsTranRunning)
            {
                return;
            }
            this.TopmostTimer.Stop();
            WpfWaitingBox waitingBox = new WpfWaitingBox();
            waitingBox.Show();
            Thread backgroundThread = new Thread(() =>
            {
                // These defaults stand when job throws, so done still runs with false and "未知错误"
                // and the waiting box closes.
                bool bResult = false;
                string sMessage = "未知错误";
                string sRetVal = "";
                try
                {
                    TransAction transAction = new TransAction();
                    bResult = job(transAction);
                    sMessage = transAction.getMessage();
                    sRetVal = transAction.getReturnValue();
                }
                catch (Exception ex)
                {
                    CommonTools.WriteErrorLog("ManageWin交易异常：" + ex.ToString());
                }
                try
                {
                    // Invoke blocks this thread until done has finished on the UI thread, where
                    // WPF windows must be touched.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        // Closed before done so its message boxes are not hidden behind the
                        // waiting box.
                        waitingBox.Close();
                        done(bResult, sMessage, sRetVal);
                        this.StartTopTimer();
                    }));
                }
                catch (Exception ex)
                {
                    CommonTools.WriteErrorLog("ManageWin交易结果处理异常：" + ex.ToString());
                }
            });
            // A background thread, so a pending transaction does not keep the process alive at
            // exit.
            backgroundThread.IsBackground = true;
            backgroundThread.Start();
        }
    }
}
