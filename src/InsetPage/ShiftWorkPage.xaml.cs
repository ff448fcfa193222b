/*
 * Displays one shift-handover report on a WPF page. A single instance is shared through
 * getInstance, which creates it once under a lock. ShowItem copies a ShiftWorkItem's strings into
 * the page's fields. It shows or hides the 单品 and POS sections by their flags and moves the POS
 * section to match. The reprint button's visibility follows whether a handler is passed to
 * ShowItem, but the handler only takes effect once addClickEvent subscribes it, and
 * removeClickEvent must later undo that.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FenteVia.Tools;

namespace FenteVia.InsetPage
{
    /// <summary>
    /// ShiftWorkPage.xaml 的交互逻辑
    /// </summary>
    public partial class ShiftWorkPage : Page
    {
        /// <summary>
        /// Shared by every caller of getInstance, so report text and button handlers left by one
        /// use stay for the next.
        /// </summary>
        private static ShiftWorkPage _instance = null;
        private static readonly Object SynObject = new Object();

        // 屏幕的高度460象素
        private const int ptGridHeight = 460;
        // 电金额的高度350象素
        private const int dpGridHeight = 350;
        // POS的高度290象素
        private const int posGridHeight = 290;
        // 惠民卡的高度350象素
        private const int yhkGridHeight = 350;
        // 手工POS的高度350象素
        private const int posTGridHeight = 350;
        // 医保卡的高度350象素 （参考惠民卡界面高度添加）
        private const int ybTGridHeight = 350;

        public static ShiftWorkPage getInstance()
        {
            // Once the page exists, callers return here without taking the lock.
            if (_instance == null)
            {
                lock (SynObject)
                {
                    // Checked again inside the lock because another thread may have created the
                    // page while this one waited.
                    if (_instance == null)
                    {
                        _instance = new ShiftWorkPage();
                    }

                }

            }
            return _instance;
        }

        /// <summary>
        /// The constructor is public, so new ShiftWorkPage() bypasses getInstance and gives a
        /// separate page with its own state.
        /// </summary>
        public ShiftWorkPage()
        {
            // Must run before Init, because the grids Init touches are created by the XAML load.
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// Starting layout: the 单品 and POS grids begin visible until ShowItem decides by flag, and
        /// the remaining three stay collapsed because ShowItem never changes them.
        /// </summary>
        private void Init()
        {
            ptGrid.Visibility = Visibility.Visible;
            dpGrid.Visibility = Visibility.Visible;
            posGrid.Visibility = Visibility.Visible;
            yhkGrid.Visibility = Visibility.Collapsed;
            posTGrid.Visibility = Visibility.Collapsed;
            ybGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// jjbEvent is only tested for null to choose the button's visibility; it is not attached
        /// to the button here.
        /// </summary>
        public void ShowItem(ShiftWorkItem shiftWorkItem, RoutedEventHandler jjbEvent)
        {
            this.swMerna.Text = shiftWorkItem.MerNa;
            this.swBeginTime.Text = shiftWorkItem.BeginingTime;
            this.swEndTime.Text = shiftWorkItem.EndTime;
            this.swWpaynum.Text = shiftWorkItem.WPayNum;
            this.swZpaynum.Text = shiftWorkItem.ZPayNum;
            this.swYpaynum.Text = shiftWorkItem.YPayNum;
            this.swWrefundnum.Text = shiftWorkItem.WRefundNum;
            this.swZrefundnum.Text = shiftWorkItem.ZRefundNum;
            this.swYrefundnum.Text = shiftWorkItem.YRefundNum;
            this.swTotalnum.Text = shiftWorkItem.TotalNum;
            this.swWpayamt.Text = shiftWorkItem.WPayAmt;
            this.swZpayamt.Text = shiftWorkItem.ZPayAmt;
            this.swYpayamt.Text = shiftWorkItem.YPayAmt;
            this.swWrefundamt.Text = shiftWorkItem.WRefundAmt;
            this.swZrefundamt.Text = shiftWorkItem.ZRefundAmt;
            this.swYrefundamt.Text = shiftWorkItem.YRefundAmt;
            this.swWvoidamt.Text = shiftWorkItem.WVoidAmt;
            this.swWvoidnum.Text = shiftWorkItem.WVoidNum;
            this.swZvoidamt.Text = shiftWorkItem.ZVoidAmt;
            this.swZvoidnum.Text = shiftWorkItem.ZVoidNum;
            this.swYvoidamt.Text = shiftWorkItem.YVoidAmt;
            this.swYvoidnum.Text = shiftWorkItem.YVoidNum;
            this.swTotalamt.Text = shiftWorkItem.TotalAmt;

            this.swUserid.Text = shiftWorkItem.UserId;
            this.swMerNo.Text = shiftWorkItem.MerNo;
            this.swTerNo.Text = shiftWorkItem.TerNo;
            this.swRemarks.Text = "";

            // Calling Equals on the literal is null-safe, so a null or any value other than "1"
            // hides the 单品 grid.
            if("1".Equals(shiftWorkItem.DPFlag))
            {
                dpGrid.Visibility = Visibility.Visible;

                swDpMerna.Text = shiftWorkItem.DPMerNa;
                this.swDpMerNo.Text = shiftWorkItem.DPMerNo;
                this.swDpTerNo.Text = shiftWorkItem.DPTerNo;
                // The 单品 section reuses the main report's times and user id rather than fields of
                // its own.
                this.swDpBeginTime.Text = shiftWorkItem.BeginingTime;
                this.swDpEndTime.Text = shiftWorkItem.EndTime;
                this.swDpUserid.Text = shiftWorkItem.UserId;
                this.swDpPayAmt.Text = shiftWorkItem.DPPayAmt;
                this.swDpPayNum.Text = shiftWorkItem.DPPayNum;
                this.swDpVoidAmt.Text = shiftWorkItem.DPVoidAmt;
                this.swDpVoidNum.Text = shiftWorkItem.DPVoidNum;
                this.swDpRefundAmt.Text = shiftWorkItem.DPRefundAmt;
                this.swDpRefundNum.Text = shiftWorkItem.DPRefundNum;
                this.swDpSettmentNum.Text = shiftWorkItem.DPTotalNum;
                this.swDpSettmentAmt.Text = shiftWorkItem.DPTotalAmt;
                this.swDpRemarks.Text = "";
            }
            else
            {
                dpGrid.Visibility = Visibility.Collapsed;
            }

            // 兼容扫码POS交易
            if ("1".Equals(shiftWorkItem.POSFlag) || "2".Equals(shiftWorkItem.POSFlag))
            {
                // Both "1" and "2" show the POS grid; any other value, including null, collapses
                // it below.
                posGrid.Visibility = Visibility.Visible;
                // 扫码支付的场合，为扫码POS标签设置高度；银行卡的场合，为银行卡POS标签设置高度
                if ("2".Equals(shiftWorkItem.POSFlag))
                {
                    // Scan-code POS: the grid moves up to top 460 (ptGridHeight), directly under
                    // the main report, when the 单品 section is not shown; else below it.
                    int posGridTop1 = "1".Equals(shiftWorkItem.DPFlag) ? ptGridHeight + dpGridHeight : ptGridHeight;
                    // For example, DPFlag "1" gives top 460 + 350 = 810, and anything else gives
                    // 460; left and bottom stay at 20.
                    posGrid.Margin = new Thickness(20, posGridTop1, 0, 20);
                }
                else
                {
                    // Flag "1" always places the grid at 810, even when the 单品 grid is collapsed,
                    // which leaves a 350-pixel space above it.
                    int posGridTop2 = ptGridHeight + dpGridHeight;
                    posGrid.Margin = new Thickness(20, posGridTop2, 0, 20);
                }
                // The POS section shows the main merchant name, not a POS-specific one.
                swPosMerna.Text = shiftWorkItem.MerNa;
                this.swPosBeginTime.Text = shiftWorkItem.BeginingTime;
                this.swPosEndTime.Text = shiftWorkItem.EndTime;
                this.swPosPayAmt.Text = shiftWorkItem.POSPayAmt;
                this.swPosPayNum.Text = shiftWorkItem.POSPayNum;
                this.swPosVoidAmt.Text = shiftWorkItem.POSVoidAmt;
                this.swPosVoidNum.Text = shiftWorkItem.POSVoidNum;
                this.swPosRefundAmt.Text = shiftWorkItem.POSRefundAmt;
                this.swPosRefundNum.Text = shiftWorkItem.POSRefundNum;
                this.swPosSettmentNum.Text = shiftWorkItem.POSTotalNum;
                this.swPosSettmentAmt.Text = shiftWorkItem.POSTotalAmt;
                this.swPosRemarks.Text = "详细交易内容请通过POS机查看";
            }
            else
            {
                posGrid.Visibility = Visibility.Collapsed;
            }

            if (jjbEvent == null)
            {
                // Hidden, unlike Collapsed, keeps the button's layout space, so the page layout
                // does not shift.
                btnReprint.Visibility = Visibility.Hidden;
            }
            else
            {
                btnReprint.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Because the page is shared, each add should be paired with a removeClickEvent; adding
        /// the same handler twice makes it run twice per click.
        /// </summary>
        public void addClickEvent(RoutedEventHandler jjbEvent)
        {
            btnReprint.Click += jjbEvent;
        }
        public void removeClickEvent(RoutedEventHandler jjbEvent)
        {
            // Removes one subscription of the handler; a handler that was never added leaves the
            // button unchanged.
            btnReprint.Click -= jjbEvent;
        }
        //处理消息框
        delegate void ShowMessage(string sMessage, ShiftWorkItem shiftWorkItem);

    }
}
