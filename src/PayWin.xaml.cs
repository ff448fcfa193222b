/*
 * Runs a cashier window that takes an amount and, for code payments, a payment code, then starts
 * one of several payment routes: a code payment through TransAction.Pay, or a POS payment through
 * TransAction.PayPos after a record is stored with DBManage.InsertPayPos. Both text boxes cancel
 * their own key input in PreviewKeyDown and apply digits, caret moves and deletions themselves in
 * PreviewKeyUp, where letter keys act as shortcuts to the payment routes; the on-screen keypad
 * edits the same boxes. Each route validates on the UI thread, hides the window behind a waiting
 * box, runs the transaction on a background thread and hands the outcome back through
 * Dispatcher.Invoke. That outcome sets gsPaySuccessFlag, which pay_Closed reads when the window
 * closes to pick which configured event actions to run. A DispatcherTimer keeps pulling the window
 * to the front and is stopped around modal message boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
using FenteVia.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FenteVia
{
    /// <summary>
    /// PayWin.xaml 的交互逻辑
    /// </summary>
    public partial class PayWin : Window
    {
        /// <summary>
        /// Amount and payment code given to the constructor, where an empty string means the value
        /// was not supplied. Window_Loaded picks its start-up case from which of the two are empty.
        /// </summary>
        private String gsBarCode = "";
        private String gsAmount = "";
        /// <summary>
        /// Name of the text box that last got focus, "amount" or "qrcode", set by the GotFocus
        /// handlers. The keypad and delete buttons edit whichever box it names, and do nothing
        /// while it is still empty.
        /// </summary>
        private String gsFocusControlName = ""; 
        /// <summary>
        /// One message box instance shared by every validation and result message in the window;
        /// each use sets gsMessage first and then shows it.
        /// </summary>
        private WpfMessageBox wpfMessageBox = new WpfMessageBox();
        /// <summary>
        /// Set by the result callbacks just before the window closes. It stays false when the
        /// window is closed any other way, such as Escape or the close button, so pay_Closed then
        /// reports the failure code "02".
        /// </summary>
        private bool gsPaySuccessFlag = false;
        /// <summary>
        /// Time of the last amount key press that reached the default branch of
        /// tbAmount_PreviewKeyDown; processAmountKey measures how long the key was held against it.
        /// </summary>
        private DateTime dtKeyDown;
        /// <summary>
        /// Set in each box's PreviewKeyDown only for keys that fall through to the default branch,
        /// and read in the matching PreviewKeyUp. Enter, Escape and the navigation keys handled on
        /// key down are therefore not processed again on key up.
        /// </summary>
        private bool gbProcessAmountKey;
        private bool gbProcessQrcodeKey;

        /// <summary>
        /// Fires every GlobalValues.TopmostRate seconds to bring the window to the front again. It
        /// is stopped before modal dialogs so that a tick does not activate this window over the
        /// dialog while the dialog is open.
        /// </summary>
        public DispatcherTimer TopmostTimer;

        /// <summary>
        /// Stores the given amount and code for Window_Loaded, fills the title and merchant name,
        /// and starts the topmost timer at once, so the timer is already running before the window
        /// is shown. Hooking Closed here makes pay_Closed run however the window closes.
        /// </summary>
        public PayWin(String sBarCode, String sAmount)
        {
            InitializeComponent();
            this.ShowInTaskbar = false;
            this.gsBarCode = sBarCode;
            this.gsAmount = sAmount;
            CommonTools.WriteLog("PayWin show sAmount: " + sAmount);
            this.lbTitle.Content = "好易联云收银 " + GlobalValues.TermVer;

            string sMerNa = GlobalValues.MerNa;
            // The merchant name is shown only when it is non-empty and isShowMerna is on;
            // otherwise the name text is blanked.
            if (sMerNa != null && !"".Equals(sMerNa) && sMerNa.Length >= 1 && GlobalValues.isShowMerna)
            {
                this.tbNaTitle.Text = sMerNa;

                // Longer names get a smaller font and a different top margin. A 20-character name,
                // for example, fails the first test and passes the "< 25" test, giving size 12
                // with a top margin of 15; names of 31 characters or more drop to size 9.
                if (sMerNa.Length < 15)
                {
                    this.lbNaTitle.FontSize = 15;
                    lbNaTitle.Margin = new Thickness(195, 10, 0, 0);
                }
                else if (sMerNa.Length < 25)
                {
                    this.lbNaTitle.FontSize = 12;
                    lbNaTitle.Margin = new Thickness(195, 15, 0, 0);
                }
                else if (sMerNa.Length < 31)
                {
                    this.lbNaTitle.FontSize = 10;
                    lbNaTitle.Margin = new Thickness(195, 18, 0, 0);
                }
                else
                {
                    this.lbNaTitle.FontSize = 9;
                    lbNaTitle.Margin = new Thickness(195, 10, 0, 0);
                }
            }
            else
            {
                this.tbNaTitle.Text = "";
            }
            this.tbMsg.Text = "";

            this.TopmostTimer = new DispatcherTimer();
            this.TopmostTimer.Tick += new EventHandler(this.timeCycle);
            // The tick handler timeCycle re-applies Topmost and Activate on each interval.
            this.TopmostTimer.Interval = TimeSpan.FromSeconds(GlobalValues.TopmostRate);
            this.StartTopTimer();

            this.Closed += new EventHandler(pay_Closed);
        }

        /// <summary>
        /// Stopping an enabled timer before starting it again restarts the interval count, so the
        /// next tick comes a full interval after this call. Errors are logged and swallowed, so a
        /// timer problem does not stop the caller.
        /// </summary>
        public void StartTopTimer()
        {
            try
            {
                if (this.TopmostTimer.IsEnabled)
                {
                    this.TopmostTimer.Stop();
                }
                this.TopmostTimer.Start();
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("PayWin启动置顶任务报错啦！" + ex.ToString());
            }
        }

        /// <summary>
        /// Goes through CloseWindow so the timer is stopped before the window closes.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.CloseWindow();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Left offset of the next visible action button. Each shown button takes the current
            // offset and then advances it, so hidden buttons leave no gap in the row.
            short iNextBtnLeft = 10;

            this.Topmost = true;
            this.Activate();

            // Nothing passed in: the cashier types both values, starting in the amount box.
            if ("".Equals(this.gsAmount) && "".Equals(this.gsBarCode))//金额 条码都没传 直接打开的
            {
                this.tbAmount.Focus();
            }
            else if (!"".Equals(this.gsAmount) && !"".Equals(this.gsBarCode))//金额 条码都传过来了
            {
                // Both values passed in: a positive amount is shown with two decimals, so "5"
                // becomes "5.00", while zero or less leaves the amount box empty. The caret is
                // placed at the end of the amount before focus moves there.
                double amt = double.Parse(this.gsAmount);
                if (amt > 0)
                {
                    this.tbAmount.Text = amt.ToString("#0.00");
                }
                this.tbQrCode.Text = this.gsBarCode;
                this.tbAmount.Select(this.tbAmount.Text.Length, 0);
                this.tbAmount.Focus();

                // With barCodeMode 2 the payment starts at once from the supplied values, with no
                // Enter needed; any exception is logged and shown as a generic error, the same
                // guard btnPay_Click uses.
                if (GlobalValues.barCodeMode == 2)
                {
                    try
                    {
                        processPay();
                    }
                    catch (Exception ex)
                    {
                        CommonTools.WriteErrorLog("交易processPay错误：" + ex.ToString());
                        wpfMessageBox.gsMessage = "未知错误";
                        wpfMessageBox.ShowDialog();
                    }
                }
            }
            else//金额 条码只传了一个
            {
                // Only one value passed in: focus goes to the box still to be filled. A supplied
                // payment code also disables the code box, so the cashier can change only the
                // amount.
                if (!"".Equals(this.gsAmount))
                {
                    double amt = double.Parse(this.gsAmount);
                    if (amt > 0)
                    {
                        this.tbAmount.Text = amt.ToString("#0.00");
                    }
                    this.tbQrCode.Focus();
                }
                if (!"".Equals(this.gsBarCode))
                {
                    this.tbQrCode.IsEnabled = false;
                    this.tbQrCode.Text = this.gsBarCode;
                    this.tbAmount.Focus();
                }
            }

            // The code-payment button advances the offset by 90 and every POS button by this 110.
            // With code payment, bank card and social security card enabled, for example, the
            // three buttons sit at 10, 100 and 210.
            short iBtnMargin = 110;

            if (GlobalValues.isOpenPtsk)
            {
                btnPay.Margin = new Thickness(iNextBtnLeft, 235, 0, 0);
                btnPay.Visibility = Visibility.Visible;
                iNextBtnLeft = (short)(iNextBtnLeft + 90);
            }
            else
            {
                btnPay.Visibility = Visibility.Hidden;
            }

            if (GlobalValues.isOpenPosYhk)
            {
                btnPosYhk.Margin = new Thickness(iNextBtnLeft, 235, 0, 0);
                btnPosYhk.Visibility = Visibility.Visible;
                iNextBtnLeft = (short)(iNextBtnLeft + iBtnMargin);
            }
            else
            {
                btnPosYhk.Visibility = Visibility.Hidden;
            }
                
            if(GlobalValues.isOpenPosSbk)
            {
                btnPosSbk.Margin = new Thickness (iNextBtnLeft, 235, 0, 0);
                btnPosSbk.Visibility = Visibility.Visible;
                iNextBtnLeft = (short)(iNextBtnLeft + iBtnMargin);
            }
            else 
            {
                btnPosSbk.Visibility = Visibility.Hidden;
            }

            if(GlobalValues.isOpenPosSm)
            {
                btnPosSm.Margin = new Thickness (iNextBtnLeft, 235, 0, 0);
                btnPosSm.Visibility = Visibility.Visible;
                iNextBtnLeft = (short)(iNextBtnLeft + iBtnMargin);
            }
            else 
            {
                btnPosSm.Visibility = Visibility.Hidden;
            }

            // The cloud-pay button is shown only when its flag is on and the scan-POS button is
            // not enabled, so at most one of those two buttons appears.
            if(GlobalValues.isOpenPosYsy && !GlobalValues.isOpenPosSm)
            {
                btnPosYsy.Margin = new Thickness (iNextBtnLeft, 235, 0, 0);
                btnPosYsy.Visibility = Visibility.Visible;
                iNextBtnLeft = (short)(iNextBtnLeft + iBtnMargin);
            }
            else 
            {
                btnPosYsy.Visibility = Visibility.Hidden;
            }

            if (GlobalValues.isOpenPosYbsm)
            {
                btnPosYbsm.Margin = new Thickness(iNextBtnLeft, 235, 0, 0);
                btnPosYbsm.Visibility = Visibility.Visible;
                iNextBtnLeft = (short)(iNextBtnLeft + iBtnMargin);
            }
            else
            {
                btnPosYbsm.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Runs on the UI thread for each timer tick and pulls the window back to the front.
        /// </summary>
        private void timeCycle(object sender, EventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("支付窗口置顶");
            this.Topmost = true;
            this.Activate();
        }

        /// <summary>
        /// The prompt text is stored as the box's real Text, which is why every code check in this
        /// window also compares against it. Gaining focus clears the prompt; otherwise the caret is
        /// moved to the end of the code.
        /// </summary>
        private void tbQrCode_GotFocus(object sender, RoutedEventArgs e)
        {
            String sQrcode = tbQrCode.Text.Trim();
            this.gsFocusControlName = "qrcode";
            if ("请输入付款码".Equals(sQrcode))
            {
                tbQrCode.Text = "";
            }
            else
            {
                tbQrCode.Select(tbQrCode.Text.Length, 0);
            }
        }

        /// <summary>
        /// Puts the prompt back when the box is left empty, so an empty code box shows the prompt
        /// rather than nothing.
        /// </summary>
        private void tbQrCode_LostFocus(object sender, RoutedEventArgs e)
        {
            CommonTools.WriteLog("tbQrCode_LostFocus +");
            String sQrcode = tbQrCode.Text.Trim();
            if ("".Equals(sQrcode))
            {
                tbQrCode.Text = "请输入付款码";
            }
        }

        /// <summary>
        /// Lets the window be dragged by the border area with the left mouse button.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        /// <summary>
        /// Setting e.Handled in the default branch cancels the TextBox's own input, so WPF types no
        /// character; tbAmount_PreviewKeyUp then applies the key itself. Enter checks in order: an
        /// empty amount shows a message, a missing code moves focus to the code box, otherwise
        /// payment starts.
        /// </summary>
        private void tbAmount_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            gbProcessAmountKey = false;

            switch (e.Key)
            {
                case Key.Enter:
                    if (tbAmount.Text.Trim().Length <= 0)
                    {
                        tbMsg.Text = "请输入金额";
                    }
                    else if (tbQrCode.Text.Trim().Length <= 0 || "请输入付款码".Equals(tbQrCode.Text.Trim()))
                    {
                        tbQrCode.Text = "请输入付款码";
                        tbQrCode.Focus();
                    }
                    else
                        processPay();
                    break;
                case Key.Escape:
                    CloseWindow();
                    break;
                case Key.Down:
                case Key.Tab:
                    tbQrCode.Focus();
                    break;
                default:
                    // Keys reaching this branch are marked for the key-up handler, and the press
                    // time is kept for the hold-time test in processAmountKey.
                    gbProcessAmountKey = true;
                    dtKeyDown = DateTime.Now;
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Runs only for keys marked on key down. Letters A to Z never edit the amount: E starts
        /// code payment, Y bank card, S social security card, T scan POS, U cloud pay and B
        /// medical-insurance scan, each only when its flag is on; a letter whose route is off does
        /// nothing. All other keys go to processAmountKey.
        /// </summary>
        private void tbAmount_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (gbProcessAmountKey)
            {
                tbMsg.Text = "";

                // The prompt is set but the key is still handled, so a shortcut letter with an
                // empty amount still reaches its route, which then rejects the empty amount
                // itself.
                if (tbAmount.Text.Trim().Length <= 0)
                {
                    tbMsg.Text = "请输入金额";
                }

                if (e.Key >= Key.A && e.Key <= Key.Z)
                {
                    if (e.Key == Key.E && GlobalValues.isOpenPtsk)//付款码
                    {
                        // With the code box empty or showing the prompt, the prompt moves to the
                        // message line and focus goes to the code box, but processPay is still
                        // called; its own checks then stop it before any transaction, because the
                        // code is empty.
                        if (tbQrCode.Text.Trim().Length <= 0 || "请输入付款码".Equals(tbQrCode.Text.Trim()))
                        {
                            tbMsg.Text = "请输入付款码";
                            tbQrCode.Text = "";
                            tbQrCode.Focus();
                        }
                        processPay();
                    }
                    else if (e.Key == Key.Y && GlobalValues.isOpenPosYhk)//银行卡POS
                    {
                        processPosYhk();
                    }
                    else if (e.Key == Key.S && GlobalValues.isOpenPosSbk)//社保卡POS
                    {
                        processPosSbk();
                    }
                    else if (e.Key == Key.T && GlobalValues.isOpenPosSm)//金葵花扫码POS
                    {
                        processPosSm();
                    }
                    else if (e.Key == Key.U && GlobalValues.isOpenPosYsy)//云闪付POS
                    {
                        processPosYsy();
                    }
                    else if (e.Key == Key.B && GlobalValues.isOpenPosYbsm)//医保扫码POS
                    {
                        processPosYbsm();
                    }
                }
                else
                {
                    processAmountKey(sender, e);
                }
            }
        }

        /// <summary>
        /// Applies one key to the amount text at the caret, since the box's own input was cancelled
        /// on key down. Only digits, one decimal point, Left, Right, Back and Delete have an
        /// effect; every other key is ignored.
        /// </summary>
        private void processAmountKey(object sender, KeyEventArgs e)
        {
            String sDigit = "";
            DateTime dtKeyUp = DateTime.Now;
            TimeSpan ts = dtKeyUp.Subtract(dtKeyDown);
            int iCursor = 0;

            // The whole gap between key down and key up is tested. A keystroke released within
            // 20 ms of its press is dropped, so that a scanner's burst of characters does not go
            // into the amount box one key at a time.
            if (ts.TotalMilliseconds < 20)//用于扫码枪输入，完毕后自动回车（主要用于直连，因为部分扫码枪先出值后在触发回车事件）
            {
                return;
            }

            iCursor = tbAmount.SelectionStart;
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                // The digit comes from the key name: Key.NumPad7 gives "NumPad7" and Key.D7 gives
                // "D7", and in both the last character, "7", is inserted at the caret, which then
                // moves one place right.
                sDigit = e.Key.ToString().Substring(e.Key.ToString().Length - 1);
                tbAmount.Text = tbAmount.Text.Insert(iCursor, sDigit);
                tbAmount.Select(iCursor + 1, 0);
            }
            else if (e.Key == Key.OemPeriod || e.Key == Key.Decimal)
            {
                // A second decimal point is ignored, so the text holds at most one.
                if (!tbAmount.Text.Contains("."))
                {
                    tbAmount.Text = tbAmount.Text.Insert(iCursor, ".");
                    tbAmount.Select(iCursor + 1, 0);
                }
            }
            else if (e.Key == Key.Right)
            {
                // Right and Left are handled here because the cancelled key down no longer moves
                // the caret; both stop at the ends of the text.
                if (iCursor < tbAmount.Text.Length)
                {
                    iCursor++;
                }
                tbAmount.Select(iCursor, 0);
            }
            else if (e.Key == Key.Left)
            {
                if (iCursor > 0)
                {
                    iCursor--;
                }
                tbAmount.Select(iCursor, 0);
            }
            else if (e.Key == Key.Back)
            {
                // Back ignores any selection and removes only the character before the caret; with
                // the caret at position 0 nothing changes.
                if (iCursor >= 1)
                {
                    tbAmount.Text = tbAmount.Text.Remove(iCursor - 1, 1);
                    tbAmount.Select(iCursor - 1, 0);
                }
            }
            else if (e.Key == Key.Delete)
            {
                // Delete removes the selected range when there is one, otherwise the single
                // character after the caret; with the caret at the end nothing changes.
                if (iCursor < tbAmount.Text.Length)
                {
                    int iSel = tbAmount.SelectionLength;
                    if (iSel <= 0)
                    {
                        iSel = 1;
                    }
                    tbAmount.Text = tbAmount.Text.Remove(iCursor, iSel);
                    tbAmount.Select(iCursor, 0);
                }
            }
        }
        
        /// <summary>
        /// Exceptions thrown by the UI-thread part of processPay are logged and shown as a generic
        /// error; errors on its background thread are caught inside processPay.
        /// </summary>
        private void btnPay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                processPay();
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("交易processPay错误：" + ex.ToString());
                wpfMessageBox.gsMessage = "未知错误";
                wpfMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// Signature of the result callbacks that the background threads run on the UI thread
        /// through Dispatcher.Invoke: sMessage is the text for the cashier and sRetVal the
        /// comma-separated return value from TransAction.
        /// </summary>
        private delegate void ShowMessage(string sMessage, string sRetVal);

        /// <summary>
        /// Checks in this order: code payment enabled, amount present and numeric, operator logged
        /// in when required, amount within the limit, payment code present and at least 18
        /// characters. Each failure returns before any transaction; after that the code kind is
        /// chosen, the window hides behind a waiting box and TransAction.Pay runs on a background
        /// thread.
        /// </summary>
        private void processPay()
        {
            bool bResult = false;
            String sQdbs = "";//区分是否是单品码 "0" 收款码 "1" 单品码
            WpfWaitingBox waitingBox;

            if (!GlobalValues.isOpenPtsk)
            {
                return;
            }

            TransAction transAction = new TransAction();
            String sTotalAmount = tbAmount.Text.Trim();
            // A lone "." or empty text counts as no amount: the box is cleared and refocused
            // without a message.
            if (".".Equals(sTotalAmount) || "".Equals(sTotalAmount))
            {
                tbAmount.Text = "";
                tbAmount.Focus();
                return;
            }
            decimal amountCheck;
            bool bcheck = decimal.TryParse(sTotalAmount, out amountCheck);
            if (!bcheck)
            {
                WpfMessageBox mse = new WpfMessageBox();
                mse.gsMessage = "交易金额错误";
                mse.Show();
                return;
            }

            // From here on the formatted amount is used for the limit check and the transaction,
            // not the typed text.
            sTotalAmount = CommonTools.AmountFormat(sTotalAmount);

            if (GlobalValues.isLoginTran)
            {
                if (GlobalValues.UserId == null || GlobalValues.UserId.Equals(""))
                {
                    TopmostTimer.Stop();

                    this.wpfMessageBox.gsMessage = "请先登录";
                    this.wpfMessageBox.ShowDialog();

                    this.StartTopTimer();

                    return;
                }
            }

            // The limit check strips the decimal point from the formatted amount, so a two-decimal
            // amount such as "12.50" is compared as 1250 and MaxAmount counts hundredths; the
            // message divides it by 100 for display in currency format.
            if (Convert.ToDecimal(sTotalAmount.Replace(".", "")) > GlobalValues.MaxAmount)
            {
                TopmostTimer.Stop();

                this.wpfMessageBox.gsMessage = "超出允许受理金额范围 " + String.Format("{0:C2}", GlobalValues.MaxAmount / 100);
                this.wpfMessageBox.ShowDialog();

                this.StartTopTimer();

                this.tbAmount.Focus();

                return;
            }

            String sQrcode = tbQrCode.Text.Trim();
            // An empty code asks for one; a code shorter than 18 characters is rejected with a
            // modal message and focus returns to the code box.
            if (sQrcode.Length <= 0)
            {
                tbMsg.Text = "请输入付款码";
                this.tbQrCode.Focus();
                return;
            }
            else if (sQrcode.Length < 18)
            {
                TopmostTimer.Stop();

                this.wpfMessageBox.gsMessage = "付款码无效";
                this.wpfMessageBox.ShowDialog();

                this.StartTopTimer();
                this.tbQrCode.Focus();
                return;
            }
            else if ("请输入付款码".Equals(sQrcode))
            {
                tbQrCode.Focus();
                return;
            }

            // With DanPin on, a code whose first two characters are "62" is sent with sQdbs "1"
            // and anything else with "0". Substring is in range because the length test above
            // guarantees at least 18 characters; sQdbs also goes to printTicket with the result.
            if (GlobalValues.isOpenDanPin && "62".Equals(sQrcode.Substring(0, 2)))
            {
                sQdbs = "1";
            }
            else
            {
                sQdbs = "0";
            }

            // While a transaction is running the call returns silently, after validation but
            // before the waiting box appears or the window hides.
            if (GlobalValues.IsTranRunning)
            {
                return;
            }

            // The waiting box takes the place of this window while the transaction runs. It is
            // created on the UI thread, so its Dispatcher is the one the background thread uses to
            // hand back the result.
            waitingBox = new WpfWaitingBox();
            waitingBox.Show();
            this.Hide();
            Console.WriteLine("dev PayWin hide");
            Thread backgroundThread = new Thread(()=>
            {
                // Runs on the UI thread through Dispatcher.Invoke. Because Invoke waits for it to
                // finish, the background thread has already written bResult when this reads it.
                ShowMessage ShowMessage = (sMessage, sRetVal) =>
                {
                    CommonTools.WriteLog("待打印内容：[" + sRetVal + "] [" + sQdbs + "]");
                    waitingBox.Close();
                    // On success the ticket is printed when enabled, an open DanPin window is
                    // closed and the current goods list cleared, then the message is shown, the
                    // success flag set and the window closed.
                    if (bResult)
                    {
                        if (GlobalValues.isPrintTicket)
                        {
                            CommonTools.printTicket(sRetVal, sQdbs);
                        }

                        if (GlobalValues.isOpenDanPin && GlobalValues.isOpenDanPinWin)
                        {
                            GlobalValues.danPinWin.Close();
                            GlobalValues.isOpenDanPinWin = false;
                            
                            GoodsCurrent.goodsCurrentList.Clear();
                        }

                        TopmostTimer.Stop();

                        this.wpfMessageBox.gsMessage = sMessage;
                        this.wpfMessageBox.ShowDialog();
                        gsPaySuccessFlag = true;
                        this.Close();
                    }
                    else
                    {
                        // On failure the first comma-separated field decides: "55" hands the
                        // second field to process55 as the record key for polling, and any other
                        // value shows the message and closes. After an exception sRetVal is "",
                        // which splits into one empty field and so takes the message path.
                        String[] sReturn = sRetVal.Split(',');
                        if ("55".Equals(sReturn[0]))
                        {
                            process55(sMessage, sReturn[1], sQdbs);
                        }
                        else
                        {
                            TopmostTimer.Stop();

                            this.wpfMessageBox.gsMessage = sMessage;
                            this.wpfMessageBox.ShowDialog();
                            gsPaySuccessFlag = false;
                            this.Close();
                        }
                    }
                };

                try
                {
                    // TransAction.Pay blocks this background thread rather than the UI. Any
                    // exception is logged and turned into the generic error with an empty return
                    // value.
                    bResult = transAction.Pay(sTotalAmount, sQrcode, sQdbs);
                    waitingBox.Dispatcher.Invoke(ShowMessage, transAction.getMessage(), transAction.getReturnValue());
                }
                catch (Exception ex)
                {
                    CommonTools.WriteErrorLog("交易backgroundThread异常：" + ex.ToString());
                    bResult = false;
                    waitingBox.Dispatcher.Invoke(ShowMessage, "未知错误", "");
                }
            });

            // As a background thread it does not keep the process alive if the application exits
            // while it waits.
            backgroundThread.IsBackground = true;
            backgroundThread.Start();
        }

        /// <summary>
        /// Polls for the outcome of a code payment whose first result was "55", then reports it the
        /// same way processPay reports a final result. The window is already hidden by processPay
        /// and is closed at the end whatever the outcome.
        /// </summary>
        private void process55(String sMessage, String sSysNo, String sQdbs)
        {
            int iCircleTimes = GlobalValues.QueryCircleTimes;
            bool bResult = false;
            TransAction transAction = new TransAction();
            MainTrans mainTrans = new MainTrans();

            // Shows the message from the first attempt while polling goes on.
            WpfWaitingTextBox waitingTextBox = new WpfWaitingTextBox(sMessage);
            waitingTextBox.Show();

            // The record lookup and every query run on this background thread. The stored
            // transaction is loaded once by sSysNo and the same object is passed to each query.
            Thread backgroundThread = new Thread(() =>
            {
                //查询一次上笔信息，可能手机已经有了
                mainTrans = DBManage.GetOrigMainTransInfo("0", sSysNo, "", "1");
                // The first pass waits 3 seconds before querying; a "55" answer sleeps
                // QueryInterval milliseconds and tries again, while success or any other code ends
                // the loop. With QueryCircleTimes 3 and every answer "55", the thread waits 3
                // seconds, runs three queries and sleeps three intervals before reporting.
                for(int i=0; i<iCircleTimes; i++)
                {
                    if (i == 0)
                    {
                        Thread.Sleep(3 * 1000);//第一次进来的时候先等待3秒，保证手机端已经有交易数据
                    }
                    System.Diagnostics.Debug.WriteLine("循环查询：" + i.ToString());
                    bResult = transAction.Query(mainTrans);
                    string[] sReturn = transAction.getReturnValue().Split(',');
                    if (bResult)
                    {
                        break;
                    }
                    else
                    {
                        // Only "55" keeps polling; any other failure ends the loop with that
                        // failure's message.
                        if("55".Equals(sReturn[0]))
                        {
                            Thread.Sleep(GlobalValues.QueryInterval);
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                ShowMessage ShowMessage = (sMsg, sRetVal) =>
                {
                    waitingTextBox.Close();

                    // The final return value is split on commas: field 0 gives the status
                    // description, field 2 the payment type, and field 4 the amount, divided by
                    // 100 for display, so "1250" appears as 12.50 in currency format. An empty
                    // field 4 is shown as zero.
                    String[] sReturn = sRetVal.Split(',');
                    if ("".Equals(sReturn[4]))
                    {
                        sReturn[4] = "0";
                    }
                    String sAmount = String.Format("{0:C2}", Convert.ToDecimal(sReturn[4]) / 100);
                    // Success mirrors processPay: ticket printing, DanPin cleanup, a message built
                    // from the fields and the success flag. Failure shows the query's own message.
                    if (bResult)
                    {
                        if (GlobalValues.isPrintTicket)
                        {
                            CommonTools.WriteLog("待打印内容2：[" + sRetVal + "] [" + sQdbs + "]");
                            CommonTools.printTicket(sRetVal, sQdbs);
                        }

                        if (GlobalValues.isOpenDanPin && GlobalValues.isOpenDanPinWin)
                        {
                            GlobalValues.danPinWin.Close();
                            GlobalValues.isOpenDanPinWin = false;

                            GoodsCurrent.goodsCurrentList.Clear();
                        }

                        TopmostTimer.Stop();

                        this.wpfMessageBox.gsMessage = "[ " + DBManage.GetPaymentType(sReturn[2]) + " ] 收款" + DBManage.GetStatusDes(sReturn[0]) + " " + sAmount + " 元";
                        this.wpfMessageBox.ShowDialog();
                        gsPaySuccessFlag = true;
                    }
                    else
                    {
                        TopmostTimer.Stop();

                        this.wpfMessageBox.gsMessage = sMsg;
                        this.wpfMessageBox.ShowDialog();
                        gsPaySuccessFlag = false;
                    }
                    this.Close();
                };
                // Invoke waits until the callback has run on the UI thread, so this thread ends
                // only after the result has been shown.
                waitingTextBox.Dispatcher.Invoke(ShowMessage, transAction.getMessage(), transAction.getReturnValue());
            });

            backgroundThread.IsBackground = true;
            backgroundThread.Start();
        }
        #region 虚拟键盘事件
        /// <summary>
        /// Inserts a keypad character at the caret of the box named by gsFocusControlName, then
        /// gives focus back to that box, since a clicked keypad button can take it. The amount box
        /// accepts one decimal point; the code box ignores "." and first clears the prompt text.
        /// Keypad input skips the hold-time test that typed amount keys go through.
        /// </summary>
        private void processVrKeyboard(String sKey)
        {
            int iCursor = 0;

            if (this.gsFocusControlName.Equals("amount"))
            {
                tbMsg.Text = "";
                
                iCursor = tbAmount.SelectionStart;
                if (".".Equals(sKey))
                {
                    if (!tbAmount.Text.Contains("."))
                    {
                        tbAmount.Text = tbAmount.Text.Insert(iCursor, ".");
                        tbAmount.Select(iCursor + 1, 0);
                    }
                }
                else
                {
                    tbAmount.Text = tbAmount.Text.Insert(iCursor, sKey);
                    tbAmount.Select(iCursor + 1, 0);
                }

                tbAmount.Focus();
            }
            else if (this.gsFocusControlName.Equals("qrcode"))
            {
                if (tbQrCode.Text.Equals("请输入付款码"))
                {
                    tbQrCode.Text = "";
                }

                iCursor = tbQrCode.SelectionStart;
                if (!".".Equals(sKey))
                {
                    tbQrCode.Text = tbQrCode.Text.Insert(iCursor, sKey);
                    tbQrCode.Select(iCursor + 1, 0);
                }

                tbQrCode.Focus();
            }
        }

        /// <summary>
        /// Each digit button passes its own digit to processVrKeyboard.
        /// </summary>
        private void btn_1_Click(object sender, RoutedEventArgs e)
        {
            this.processVrKeyboard("1");
        }

        private void btn_2_Click(object sender, RoutedEventArgs e)
        {
            this.processVrKeyboard("2");
        }

        private void btn_3_Click(object sender, RoutedEventArgs e)
        {
            this.processVrKeyboard("3");
        }

        private void btn_4_Click(object sender, RoutedEventArgs e)
        {
            this.processVrKeyboard("4");
        }

        private void btn_5_Click(object sender, RoutedEventArgs e)
        {
            this.processVrKeyboard("5");
        }

        private void btn_6_Click(object sender, RoutedEventArgs e)
        {
            this.processVrKeyboard("6");
        }

        private void btn_7_Click(object sender, RoutedEventArgs e)
        {
            this.processVrKeyboard("7");
        }

        private void btn_8_Click(object sender, RoutedEventArgs e)
        {
            this.processVrKeyboard("8");
        }

        private void btn_9_Click(object sender, RoutedEventArgs e)
        {
            this.processVrKeyboard("9");
        }

        private void btn_0_Click(object sender, RoutedEventArgs e)
        {
            this.processVrKeyboard("0");
        }

        /// <summary>
        /// Acts as backspace on whichever box gsFocusControlName names. With no selection it
        /// removes the character before the caret, or only refocuses when the caret is at the
        /// start; with a selection it removes the selected range. The caret is left where the
        /// removal happened.
        /// </summary>
        private void btn_del_Click(object sender, RoutedEventArgs e)
        {
            int iCursor;
            int iSel;

            if (this.gsFocusControlName.Equals("amount"))
            {
                iCursor = tbAmount.SelectionStart;
                iSel = tbAmount.SelectionLength;

                if (iSel <= 0)
                {
                    iSel = 1;
                    if (iCursor >= 1)
                    {
                        tbAmount.Text = tbAmount.Text.Remove(iCursor - 1, iSel);
                        tbAmount.Focus();

                        tbAmount.Select(iCursor - 1, 0);
                    }
                    else
                    {
                        tbAmount.Focus();
                    }
                }
                else
                {
                    if (iCursor >= 0)
                    {
                        tbAmount.Text = tbAmount.Text.Remove(iCursor, iSel);
                        tbAmount.Focus();

                        tbAmount.Select(iCursor, 0);
                    }
                    else
                    {
                        tbAmount.Focus();
                    }
                }
            }
            else if (this.gsFocusControlName.Equals("qrcode"))
            {
                iCursor = tbQrCode.SelectionStart;
                iSel = tbQrCode.SelectionLength;

                if (iSel <= 0)
                {
                    iSel = 1;
                    if (iCursor >= 1)
                    {
                        tbQrCode.Text = tbQrCode.Text.Remove(iCursor - 1, iSel);
                        tbQrCode.Focus();

                        tbQrCode.Select(iCursor - 1, 0);
                    }
                    else
                    {
                        tbQrCode.Focus();
                    }
                }
                else
                {
                    if (iCursor >= 0)
                    {
                        tbQrCode.Text = tbQrCode.Text.Remove(iCursor, iSel);
                        tbQrCode.Focus();

                        tbQrCode.Select(iCursor, 0);
                    }
                    else
                    {
                        tbQrCode.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Passes "." on; processVrKeyboard drops it for the code box and allows only one in the
        /// amount box.
        /// </summary>
        private void btn_dot_Click(object sender, RoutedEventArgs e)
        {
            this.processVrKeyboard(".");
        }
        #endregion

        /// <summary>
        /// Escape closes the window from anywhere in it; the preview event travels from the window
        /// down, so this runs before the text boxes' own key handlers.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CloseWindow();
            }
        }

        /// <summary>
        /// Makes the amount box the keypad target.
        /// </summary>
        private void tbAmount_GotFocus(object sender, RoutedEventArgs e)
        {
            this.gsFocusControlName = "amount";
        }

        /// <summary>
        /// As with the amount box, ordinary keys are cancelled here and applied in
        /// tbQrCode_PreviewKeyUp. Enter is not handled on key down, so code payment starts on its
        /// key up; Up returns focus to the amount box.
        /// </summary>
        private void tbQrCode_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            gbProcessQrcodeKey = false;

            switch (e.Key)
            {
                case Key.Escape:
                    CloseWindow();
                    break;
                case Key.Up:
                    tbAmount.Focus();
                    break;
                default:
                    gbProcessQrcodeKey = true;
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Enter starts code payment. Letters act as route shortcuts only when the amount is
        /// non-empty; otherwise the prompt is shown and nothing else happens. All other keys go to
        /// processQrcodeKey.
        /// </summary>
        private void tbQrCode_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (gbProcessQrcodeKey)
            {
                tbMsg.Text = "";
                if (e.Key == Key.Enter)
                {
                    // The empty-amount message does not stop this path: processPay still runs and
                    // itself clears and refocuses an empty amount.
                    if (tbAmount.Text.Trim().Length <= 0)
                    {
                        tbMsg.Text = "请输入金额";
                    }
                    if (tbQrCode.Text.Trim().Length <= 0 || "请输入付款码".Equals(tbQrCode.Text.Trim()))
                    {
                        tbMsg.Text = "请输入付款码";
                        tbQrCode.Text = "";
                        tbQrCode.Focus();
                    }
                    processPay();
                }
                else if (e.Key >= Key.A && e.Key <= Key.Z)
                {
                    if (tbAmount.Text.Trim().Length <= 0)
                    {
                        tbMsg.Text = "请输入金额";
                        return;
                    }

                    if (e.Key == Key.E && GlobalValues.isOpenPtsk)
                    {
                        if (tbQrCode.Text.Trim().Length <= 0 || "请输入付款码".Equals(tbQrCode.Text.Trim()))
                        {
                            tbQrCode.Text = "";
                            tbMsg.Text = "请输入付款码";
                            tbQrCode.Focus();
                            return;
                        }
                        processPay();
                    }
                    else if (e.Key == Key.Y && GlobalValues.isOpenPosYhk)
                    {
                        processPosYhk();
                    }
                    else if (e.Key == Key.S && GlobalValues.isOpenPosSbk)
                    {
                        processPosSbk();
                    }
                    else if (e.Key == Key.T && GlobalValues.isOpenPosSm)
                    {
                        processPosSm();
                    }
                    else if (e.Key == Key.B && GlobalValues.isOpenPosYbsm)
                    {
                        processPosYbsm();
                    }
                    else if (e.Key == Key.U && GlobalValues.isOpenPosYsy)
                    {
                        processPosYsy();
                    }
                }
                else
                {
                    processQrcodeKey(sender, e);
                }
            }
        }

        /// <summary>
        /// Only digits, Left, Right, Back and Delete change the code; the decimal point and every
        /// other key are ignored, so typed codes contain digits only. There is no hold-time test
        /// here, so fast scanner input is taken key by key.
        /// </summary>
        private void processQrcodeKey(object sender, KeyEventArgs e)
        {
            String sDigit = "";
            int iCursor = 0;

            iCursor = tbQrCode.SelectionStart;
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                // Same key-name digit extraction as processAmountKey: Key.D3 or Key.NumPad3 both
                // insert "3".
                sDigit = e.Key.ToString().Substring(e.Key.ToString().Length - 1);
                tbQrCode.Text = tbQrCode.Text.Insert(iCursor, sDigit);
                tbQrCode.Select(iCursor + 1, 0);
            }
            else if (e.Key == Key.Right)
            {
                if (iCursor < tbQrCode.Text.Length)
                {
                    iCursor++;
                }
                tbQrCode.Select(iCursor, 0);
            }
            else if (e.Key == Key.Left)
            {
                if (iCursor > 0)
                {
                    iCursor--;
                }
                tbQrCode.Select(iCursor, 0);
            }
            else if (e.Key == Key.Back)
            {
                // Back removes only the character before the caret; at position 0 nothing changes.
                if (iCursor >= 1)
                {
                    tbQrCode.Text = tbQrCode.Text.Remove(iCursor - 1, 1);
                    tbQrCode.Select(iCursor - 1, 0);
                }
            }
            else if (e.Key == Key.Delete)
            {
                // Delete removes the selection or one character after the caret, and nothing at
                // the end of the text.
                if (iCursor < tbQrCode.Text.Length)
                {
                    int iSel = tbQrCode.SelectionLength;
                    if (iSel <= 0)
                    {
                        iSel = 1;
                    }
                    tbQrCode.Text = tbQrCode.Text.Remove(iCursor, iSel);
                    tbQrCode.Select(iCursor, 0);
                }
            }
        }

        /// <summary>
        /// Stops the timer first so no tick brings the window back while it closes; Close then
        /// raises Closed, which runs pay_Closed.
        /// </summary>
        private void CloseWindow()
        {
            this.TopmostTimer.Stop();
            this.Close();
        }

        /// <summary>
        /// With isHtFlag on, the outcome becomes "01" for success or "02" for any other close, and
        /// the action list of every htEventList entry whose htEvent equals that code is run, so
        /// several matching entries each run. Errors are logged with the exception message only.
        /// </summary>
        private void pay_Closed(object sender, EventArgs e)
        {
            Console.WriteLine("PayWin pay closed ");
            if (GlobalValues.isHtFlag)
            {
                String sResult = "02";//输入页面关闭 收款失败
                if (gsPaySuccessFlag)
                {
                    sResult = "01";//收款成功
                }

                
                try
                {
                    if (GlobalValues.htEventList != null && GlobalValues.htEventList.Count > 0)
                    {
                        for (int i = 0; i < GlobalValues.htEventList.Count; i++)
                        {
                            if (sResult.Equals(GlobalValues.htEventList[i].htEvent))
                            {
                                HtResponse.Response(GlobalValues.htEventList[i].actionList);//根据触发事件中的动作列表具体执行
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CommonTools.WriteErrorLog("pay_Closed error " + ex.Message);
                }
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void Window_Activated(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Each POS button wraps its route in the same guard as btnPay_Click: exceptions on the UI
        /// thread are logged and shown as a generic error.
        /// </summary>
        private void btnPosYhk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                processPosYhk();
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("银行卡交易processPosYhk错误：" + ex.ToString());
                wpfMessageBox.gsMessage = "未知错误";
                wpfMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// Starts a bank-card POS payment. The amount and login checks run on the UI thread, a POS
        /// record is stored, and TransAction.PayPos then runs on a background thread with the
        /// window hidden. The result is shown and the window closes either way, with no polling
        /// path.
        /// </summary>
        private void processPosYhk()
        {
            WpfWaitingBox waitingBox;
            bool bResult = false;

            // The application id is "03" unless yhkflag is "1", when it becomes "01"; the chosen
            // id is sent and also stored with the record.
            string sAppId = "03";//二维码支付+银行卡支付=03 
            
            //银联支付方式
            if ("1".Equals(GlobalValues.yhkflag))
            {
                sAppId = "01";
            }

            String sTransId = "31";//fix
            // sTime has 14 digits to the second and sSysNo 17 digits to the millisecond. sSysNo is
            // both the order number in the request and the key of the stored record.
            String sTime = CommonTools.getDt("yyyyMMddHHmmss");
            String sSysNo = CommonTools.getDt("yyyyMMddHHmmssfff");//转换格式为纯数字格式的商户订单号(0~9),长度在32个字符之内
            String sAmount = tbAmount.Text.Trim();

            //检查金额
            if ("".Equals(sAmount) || ".".Equals(sAmount))
            {
                // Only an empty or lone "." amount is rejected here; there is no numeric parse or
                // MaxAmount test before the amount is formatted and sent.
                TopmostTimer.Stop();
                this.wpfMessageBox.gsMessage = "请输入收款金额";
                this.wpfMessageBox.ShowDialog();
                tbAmount.Text = "";
                tbAmount.Focus();
                return;
            }

            //检查操作员
            if (GlobalValues.isLoginTran)
            {
                // The operator check applies only when isLoginTran is on. The timer is restarted
                // afterwards because the window stays open for another try.
                if (GlobalValues.UserId == null || GlobalValues.UserId.Equals(""))
                {
                    TopmostTimer.Stop();

                    this.wpfMessageBox.gsMessage = "请先登录";
                    this.wpfMessageBox.ShowDialog();

                    this.StartTopTimer();

                    return;
                }
            }

            sAmount = CommonTools.AmountFormat(sAmount);
            // The request body is compact JSON holding the formatted amount under "sAmt" and the
            // order number under "sMerOrderNo".
            JObject reqPos = new JObject();
            reqPos["sAmt"] = sAmount;//交易金额
            reqPos["sMerOrderNo"] = sSysNo;//商户订单号
            //报文体
            String sJsonData = reqPos.ToString(Formatting.None);

            // The four text values are wrapped in StringBuilder objects, the form PayPos takes
            // them in.
            StringBuilder sbAppName = new StringBuilder(sAppId);
            StringBuilder sbTransId = new StringBuilder(sTransId);
            StringBuilder sbTime = new StringBuilder(sTime);
            StringBuilder sbJsonData = new StringBuilder(sJsonData);

            // The running check comes before the database insert, so a skipped attempt leaves
            // no stored record.
            if (GlobalValues.IsTranRunning)
            {
                return;
            }

            //保存POS交易记录
            bResult = DBManage.InsertPayPos(sSysNo, sAmount, sTime, sAppId, "04", sTransId);
            if (!bResult)
            {
                TopmostTimer.Stop();
                this.wpfMessageBox.gsMessage = "登记POS收款记录失败";
                this.wpfMessageBox.ShowDialog();
                this.StartTopTimer();
                return;
            }


            TransAction transAction = new TransAction();

            waitingBox = new WpfWaitingBox();
            waitingBox.Show();
            this.Hide();
            CommonTools.WriteLog("启动线程");
            // The callback shows the message, sets gsPaySuccessFlag from bResult and closes the
            // window. As in processPay, bResult is read only after Invoke, so it holds the value
            // PayPos returned.
            Thread backgroundThread = new Thread(() =>
            {
                
                ShowMessage ShowMessage = (sMessage, sRetVal) =>
                {
                    waitingBox.Close();
                    if (bResult)
                    {
                        TopmostTimer.Stop();

                        this.wpfMessageBox.gsMessage = sMessage;
                        this.wpfMessageBox.ShowDialog();
                        gsPaySuccessFlag = true;
                    }
                    else
                    {
                        TopmostTimer.Stop();

                        this.wpfMessageBox.gsMessage = sMessage;
                        this.wpfMessageBox.ShowDialog();
                        gsPaySuccessFlag = false;
                    }
                    this.Close();
                };

                try
                {
                    CommonTools.WriteLog("执行任务");
                    // PayPos receives the same order number as the stored record; any exception
                    // becomes the generic error with an empty return value.
                    bResult = transAction.PayPos(sbAppName, sbTransId, sbTime, sbJsonData, sSysNo);
                    waitingBox.Dispatcher.Invoke(ShowMessage, transAction.getMessage(), transAction.getReturnValue());
                }
                catch (Exception ex)
                {
                    CommonTools.WriteErrorLog("银行卡交易backgroundThread错误：" + ex.ToString());
                    bResult = false;
                    waitingBox.Dispatcher.Invoke(ShowMessage, "未知错误", "");
                }
                
            });

            backgroundThread.IsBackground = true;
            backgroundThread.Start();
        }

        private void btnPosSbk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                processPosSbk();
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("社保卡交易processPosSbk错误：" + ex.ToString());
                wpfMessageBox.gsMessage = "未知错误";
                wpfMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// Follows processPosYhk step for step with application id "02", transaction id "11" and
        /// record code "05"; its request puts the amount under "sAmt4" instead of "sAmt".
        /// </summary>
        private void processPosSbk()
        {
            WpfWaitingBox waitingBox;
            bool bResult = false;
            String sAppName = "02";
            String sTransId = "11";//FIX
            String sTime = CommonTools.getDt("yyyyMMddHHmmss");
            String sSysNo = CommonTools.getDt("yyyyMMddHHmmssfff");
            String sAmount = tbAmount.Text.Trim();

            if ("".Equals(sAmount) || ".".Equals(sAmount))
            {
                TopmostTimer.Stop();
                this.wpfMessageBox.gsMessage = "请输入收款金额";
                this.wpfMessageBox.ShowDialog();
                tbAmount.Text = "";
                tbAmount.Focus();
                return;
            }
            if (GlobalValues.isLoginTran)
            {
                if (GlobalValues.UserId == null || GlobalValues.UserId.Equals(""))
                {
                    TopmostTimer.Stop();

                    this.wpfMessageBox.gsMessage = "请先登录";
                    this.wpfMessageBox.ShowDialog();

                    this.StartTopTimer();

                    return;
                }
            }

            sAmount = CommonTools.AmountFormat(sAmount);
            JObject reqPos = new JObject();
            reqPos["sAmt4"] = sAmount;//交易金额
            reqPos["sMerOrderNo"] = sSysNo;//商户订单号

            String sJsonData = reqPos.ToString(Formatting.None);

            StringBuilder sbAppName = new StringBuilder(sAppName);
            StringBuilder sbTransId = new StringBuilder(sTransId);
            StringBuilder sbTime = new StringBuilder(sTime);
            StringBuilder sbJsonData = new StringBuilder(sJsonData);

            if (GlobalValues.IsTranRunning)
            {
                return;
            }

            //保存POS交易记录
            bResult = DBManage.InsertPayPos(sSysNo, sAmount, sTime, sAppName, "05", sTransId);
            // A failed insert stops the route before any waiting box or thread is created.
            if (!bResult)
            {
                TopmostTimer.Stop();
                this.wpfMessageBox.gsMessage = "登记POS收款记录失败";
                this.wpfMessageBox.ShowDialog();
                this.StartTopTimer();
                return;
            }

            TransAction transAction = new TransAction();

            waitingBox = new WpfWaitingBox();
            waitingBox.Show();
            this.Hide();
            // Waiting box, background thread and result callback work as in processPosYhk: success
            // or failure, the message is shown and the window closes.
            Thread backgroundThread = new Thread(() =>
            {
                ShowMessage ShowMessage = (sMessage, sRetVal) =>
                {
                    waitingBox.Close();
                    if (bResult)
                    {
                        TopmostTimer.Stop();

                        this.wpfMessageBox.gsMessage = sMessage;
                        this.wpfMessageBox.ShowDialog();
                        gsPaySuccessFlag = true;
                    }
                    else
                    {
                        TopmostTimer.Stop();

                        this.wpfMessageBox.gsMessage = sMessage;
                        this.wpfMessageBox.ShowDialog();
                        gsPaySuccessFlag = false;
                    }
                    this.Close();
                };

                try
                {
                    bResult = transAction.PayPos(sbAppName, sbTransId, sbTime, sbJsonData, sSysNo);
                    waitingBox.Dispatcher.Invoke(ShowMessage, transAction.getMessage(), transAction.getReturnValue());
                }
                catch (Exception ex)
                {
                    CommonTools.WriteErrorLog("社保卡交易backgroundThread错误：" + ex.ToString());
                    bResult = false;
                    waitingBox.Dispatcher.Invoke(ShowMessage, "未知错误", "");
                }
            });

            backgroundThread.IsBackground = true;
            backgroundThread.Start();
        }

        private void btnPosSm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                processPosSm();
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("社保卡交易processPosSm错误：" + ex.ToString());
                wpfMessageBox.gsMessage = "未知错误";
                wpfMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// Same sequence as processPosYhk with application id "05", transaction id "51" and record
        /// code "06"; the request also carries sType "00", the first code in the list below.
        /// </summary>
        private void processPosSm()
        {
            WpfWaitingBox waitingBox;
            bool bResult = false;
            String sAppName = "05";
            String sTransId = "51";//FIX
            String sTime = CommonTools.getDt("yyyyMMddHHmmss");
            String sSysNo = CommonTools.getDt("yyyyMMddHHmmssfff");
            String sAmount = tbAmount.Text.Trim();

            if ("".Equals(sAmount) || ".".Equals(sAmount))
            {
                TopmostTimer.Stop();
                this.wpfMessageBox.gsMessage = "请输入收款金额";
                this.wpfMessageBox.ShowDialog();
                tbAmount.Text = "";
                tbAmount.Focus();
                return;
            }

            if (GlobalValues.isLoginTran)
            {
                if (GlobalValues.UserId == null || GlobalValues.UserId.Equals(""))
                {
                    TopmostTimer.Stop();

                    this.wpfMessageBox.gsMessage = "请先登录";
                    this.wpfMessageBox.ShowDialog();

                    this.StartTopTimer();

                    return;
                }
            }

            sAmount = CommonTools.AmountFormat(sAmount);
            JObject reqPos = new JObject();
            reqPos["sAmt"] = sAmount;//交易金额
            reqPos["sType"] = "00";//交易代码 00 扫码被扫 01 扫码主扫 02 订单申请 03 支付 04 退款 05 出码 06 冲正 07 查询 08 提现
            reqPos["sMerOrderNo"] = sSysNo;//商户订单号

            String sJsonData = reqPos.ToString(Formatting.None);

            StringBuilder sbAppName = new StringBuilder(sAppName);
            StringBuilder sbTransId = new StringBuilder(sTransId);
            StringBuilder sbTime = new StringBuilder(sTime);
            StringBuilder sbJsonData = new StringBuilder(sJsonData);

            if (GlobalValues.IsTranRunning)
            {
                return;
            }

            //保存POS交易记录
            bResult = DBManage.InsertPayPos(sSysNo, sAmount, sTime, sAppName, "06", sTransId);
            if (!bResult)
            {
                TopmostTimer.Stop();
                this.wpfMessageBox.gsMessage = "登记POS收款记录失败";
                this.wpfMessageBox.ShowDialog();
                this.StartTopTimer();
                return;
            }

            TransAction transAction = new TransAction();

            waitingBox = new WpfWaitingBox();
            waitingBox.Show();
            this.Hide();
            // Background thread and callback as in processPosYhk; the window closes once the
            // message has been dismissed.
            Thread backgroundThread = new Thread(() =>
            {
                ShowMessage ShowMessage = (sMessage, sRetVal) =>
                {
                    waitingBox.Close();
                    if (bResult)
                    {
                        TopmostTimer.Stop();

                        this.wpfMessageBox.gsMessage = sMessage;
                        this.wpfMessageBox.ShowDialog();
                        gsPaySuccessFlag = true;
                    }
                    else
                    {
                        TopmostTimer.Stop();

                        this.wpfMessageBox.gsMessage = sMessage;
                        this.wpfMessageBox.ShowDialog();
                        gsPaySuccessFlag = false;
                    }
                    this.Close();
                };

                try
                {
                    bResult = transAction.PayPos(sbAppName, sbTransId, sbTime, sbJsonData, sSysNo);
                    waitingBox.Dispatcher.Invoke(ShowMessage, transAction.getMessage(), transAction.getReturnValue());
                }
                catch (Exception ex)
                {
                    CommonTools.WriteErrorLog("社保卡交易backgroundThread错误：" + ex.ToString());
                    bResult = false;
                    waitingBox.Dispatcher.Invoke(ShowMessage, "未知错误", "");
                }
            });

            backgroundThread.IsBackground = true;
            backgroundThread.Start();
        }

        //2019-01-27(医保移动支付)
        private void btnPosYbsm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                processPosYbsm();
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("医保扫码交易processPosYbsm错误：" + ex.ToString());
                wpfMessageBox.gsMessage = "未知错误";
                wpfMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// Same sequence as processPosYhk with application id "02", transaction id "51" and record
        /// code "08". The request carries only sAmt and sMerOrderNo.
        /// </summary>
        private void processPosYbsm()
        {
            WpfWaitingBox waitingBox;
            bool bResult = false;
            String sAppName = "02";
            String sTransId = "51";//FIX
            String sTime = CommonTools.getDt("yyyyMMddHHmmss");
            String sSysNo = CommonTools.getDt("yyyyMMddHHmmssfff");
            String sAmount = tbAmount.Text.Trim();

            if ("".Equals(sAmount) || ".".Equals(sAmount))
            {
                TopmostTimer.Stop();
                this.wpfMessageBox.gsMessage = "请输入收款金额";
                this.wpfMessageBox.ShowDialog();
                tbAmount.Text = "";
                tbAmount.Focus();
                return;
            }

            if (GlobalValues.isLoginTran)
            {
                if (GlobalValues.UserId == null || GlobalValues.UserId.Equals(""))
                {
                    TopmostTimer.Stop();

                    this.wpfMessageBox.gsMessage = "请先登录";
                    this.wpfMessageBox.ShowDialog();

                    this.StartTopTimer();

                    return;
                }
            }

            sAmount = CommonTools.AmountFormat(sAmount);
            JObject reqPos = new JObject();
            reqPos["sAmt"] = sAmount;//交易金额
            reqPos["sMerOrderNo"] = sSysNo;//商户订单号

            String sJsonData = reqPos.ToString(Formatting.None);

            StringBuilder sbAppName = new StringBuilder(sAppName);
            StringBuilder sbTransId = new StringBuilder(sTransId);
            StringBuilder sbTime = new StringBuilder(sTime);
            StringBuilder sbJsonData = new StringBuilder(sJsonData);

            if (GlobalValues.IsTranRunning)
            {
                return;
            }

            //保存POS交易记录
            bResult = DBManage.InsertPayPos(sSysNo, sAmount, sTime, sAppName, "08", sTransId);
            if (!bResult)
            {
                TopmostTimer.Stop();
                this.wpfMessageBox.gsMessage = "登记POS收款记录失败";
                this.wpfMessageBox.ShowDialog();
                this.StartTopTimer();
                return;
            }

            TransAction transAction = new TransAction();

            waitingBox = new WpfWaitingBox();
            waitingBox.Show();
            this.Hide();
            // Background thread and callback as in processPosYhk; gsPaySuccessFlag follows
            // bResult, which pay_Closed reads as the window closes.
            Thread backgroundThread = new Thread(() =>
            {
                ShowMessage ShowMessage = (sMessage, sRetVal) =>
                {
                    waitingBox.Close();
                    if (bResult)
                    {
                        TopmostTimer.Stop();

                        this.wpfMessageBox.gsMessage = sMessage;
                        this.wpfMessageBox.ShowDialog();
                        gsPaySuccessFlag = true;
                    }
                    else
                    {
                        TopmostTimer.Stop();

                        this.wpfMessageBox.gsMessage = sMessage;
                        this.wpfMessageBox.ShowDialog();
                        gsPaySuccessFlag = false;
                    }
                    this.Close();
                };

                try
                {
                    bResult = transAction.PayPos(sbAppName, sbTransId, sbTime, sbJsonData, sSysNo);
                    waitingBox.Dispatcher.Invoke(ShowMessage, transAction.getMessage(), transAction.getReturnValue());
                }
                catch (Exception ex)
                {
                    CommonTools.WriteErrorLog("社保卡交易backgroundThread错误：" + ex.ToString());
                    bResult = false;
                    waitingBox.Dispatcher.Invoke(ShowMessage, "未知错误", "");
                }
            });

            backgroundThread.IsBackground = true;
            backgroundThread.Start();
        }

        private void Border_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void btnPosYsy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                processPosYsy();
            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog("云收银交易processPosSm错误：" + ex.ToString());
                wpfMessageBox.gsMessage = "未知错误";
                wpfMessageBox.ShowDialog();
            }
        }

        /// <summary>
        /// Same checks, record storing and background call as processPosYhk, with application id
        /// "04", transaction id "51" and record code "09".
        /// </summary>
        private void processPosYsy()
        {
            WpfWaitingBox waitingBox;
            bool bResult = false;
           

            String sAppName = "04";
            String sTransId = "51";//fix
            String sTime = CommonTools.getDt("yyyyMMddHHmmss");
            String sSysNo = CommonTools.getDt("yyyyMMddHHmmssfff");
            String sAmount = tbAmount.Text.Trim();
            
            //检查金额
            if ("".Equals(sAmount) || ".".Equals(sAmount))
            {
                TopmostTimer.Stop();
                this.wpfMessageBox.gsMessage = "请输入收款金额";
                this.wpfMessageBox.ShowDialog();
                tbAmount.Text = "";
                tbAmount.Focus();
                return;
            }
            //需要登录的情况，检查操作员
            if (GlobalValues.isLoginTran)
            {
                if (GlobalValues.UserId == null || GlobalValues.UserId.Equals(""))
                {
                    TopmostTimer.Stop();

                    this.wpfMessageBox.gsMessage = "请先登录";
                    this.wpfMessageBox.ShowDialog();

                    this.StartTopTimer();

                    return;
                }
            }

            sAmount = CommonTools.AmountFormat(sAmount);
            JObject reqPos = new JObject();
            reqPos["sAmt"] = sAmount;//交易金额
            reqPos["sMerOrderNo"] = sSysNo;//商户订单号

            String sJsonData = reqPos.ToString(Formatting.None);

            StringBuilder sbAppName = new StringBuilder(sAppName);
            StringBuilder sbTransId = new StringBuilder(sTransId);
            StringBuilder sbTime = new StringBuilder(sTime);
            StringBuilder sbJsonData = new StringBuilder(sJsonData);

            if (GlobalValues.IsTranRunning)
            {
                return;
            }

            //保存POS交易记录
            bResult = DBManage.InsertPayPos(sSysNo, sAmount, sTime, sAppName, "09", sTransId);
            if (!bResult)
            {
                TopmostTimer.Stop();
                this.wpfMessageBox.gsMessage = "登记POS收款记录失败";
                this.wpfMessageBox.ShowDialog();
                this.StartTopTimer();
                return;
            }

            TransAction transAction = new TransAction();

            waitingBox = new WpfWaitingBox();
            waitingBox.Show();
            this.Hide();
            // PayPos runs on this background thread; the callback is handed to the UI thread
            // through the waiting box's Dispatcher and closes the window.
            Thread backgroundThread = new Thread(() =>
            {
                ShowMessage ShowMessage = (sMessage, sRetVal) =>
                {
                    waitingBox.Close();
                    if (bResult)
                    {
                        TopmostTimer.Stop();

                        this.wpfMessageBox.gsMessage = sMessage;
                        gsPaySuccessFlag = true;
                    }
                    else
                    {
                        TopmostTimer.Stop();

                        this.wpfMessageBox.gsMessage = sMessage;
                        gsPaySuccessFlag = false;
                    }
                    this.Close();
                };

                try
                {
                    bResult = transAction.PayPos(sbAppName, sbTransId, sbTime, sbJsonData, sSysNo);
                    waitingBox.Dispatcher.Invoke(ShowMessage, transAction.getMessage(), transAction.getReturnValue());
                }
                catch (Exception ex)
                {
                    CommonTools.WriteErrorLog("云收银交易backgroundThread错误：" + ex.ToString());
                    bResult = false;
                    waitingBox.Dispatcher.Invoke(ShowMessage, "未知错误", "");
                }
            });

            backgroundThread.IsBackground = true;
            backgroundThread.Start();
        }
    }
}
