/*
 * Lists shift-settlement records from the SQLite table tb_settlement whose end time falls within a
 * chosen date range, and shows one record in detail. The page is one shared instance, and its
 * constructor places a reused ShiftWorkPage inside a Frame in the result area. queryJjbcx fills
 * listShiftWork and the list view row by row in the same order, so a row's index in lvMain is its
 * item's index in listShiftWork, which btnDetial_Click relies on. The detail view keeps the chosen
 * item for reprinting, and going back to the list reruns the query for today.
 */
using FenteVia.Tools;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace FenteVia.InsetPage
{
    /// <summary>
    /// ShiftWorkQuery.xaml 的交互逻辑
    /// </summary>
    public partial class ShiftWorkQuery : Page
    {
        private WpfMessageBox wpfMessageBox = new WpfMessageBox();
        List<ShiftWorkItem> listShiftWork = new List<ShiftWorkItem>();//查询订单集合
        Frame frame;
        ShiftWorkPage shiftWorkPage;
        ShiftWorkItem swItem;

        /// <summary>
        /// Created on the first call to getInstance. The second null check inside the lock stops
        /// two threads that both passed the first check from each building a page.
        /// </summary>
        private static ShiftWorkQuery _instance = null;
        private static readonly object SynObject = new object();

        public static ShiftWorkQuery getInstance()
        {
            if (_instance == null)
            {
                lock (SynObject)
                {
                    if (_instance == null)
                    {
                        _instance = new ShiftWorkQuery();
                    }
                }
            }
            return _instance;
        }
        private ShiftWorkQuery()
        {
            InitializeComponent();
            frame = new Frame();//交班查询明细显示              
            frame.Margin = new Thickness(0, 0, 0, 10);
            shiftWorkPage = new ShiftWorkPage();//为了样式统一重复使用交班页面
            resultdetail.Children.Add(frame);
            frame.Content = shiftWorkPage;
            swItem = new ShiftWorkItem();
            // Adjusts the shared column layout for this page: the time column gets 100 more units
            // of width and the amount column is removed from gvGroups.
            this.colOrderTime.Width += 100;
            this.gvGroups.Columns.Remove(this.colOrderAmount);
            // Both pickers start at now, so a query run without changes lists today's records.
            swqStart.SelectedDate = DateTime.Now;
            swqEnd.SelectedDate = DateTime.Now;
        }

        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            //日期不为空
            if (swqStart.SelectedDate == null) { swqStart.SelectedDate = DateTime.Now; }
            if (swqEnd.SelectedDate == null) { swqEnd.SelectedDate = DateTime.Now; }

            String s = swqStart.SelectedDate.Value.ToString("yyyyMMdd");
            String e1 = swqEnd.SelectedDate.Value.ToString("yyyyMMdd");
            queryJjbcx(s, e1);
        }

        private void queryJjbcx(String rDpStart, String rDpEnd)
        {
            String sql = "";
            SQLiteConnection conn = null;
            SQLiteDataReader sdReader = null;
            SQLiteCommand sCommand = null;
            
            try
            {
                // Both bounds are inclusive and compared as text. With fixed-width yyyyMMdd
                // strings, text order is date order, and only the day part of endtime counts, so a
                // row ending late on the end day still matches. A start later than the end matches
                // nothing.
                String searchTime = "STRFTIME('%Y%m%d', endtime) >= @start " +
                    "AND STRFTIME('%Y%m%d', endtime) <= @end";
                // This method owns the connection: the finally block closes it and the reader
                // whether the query succeeds or fails.
                conn = DBManage.GetMyConn();
                sql = String.Format("SELECT * FROM tb_settlement WHERE {0}", searchTime);
                sCommand = new SQLiteCommand(sql, conn);
                sCommand.Parameters.AddWithValue("@start", rDpStart);
                sCommand.Parameters.AddWithValue("@end", rDpEnd);
                sdReader = sCommand.ExecuteReader();
                int i = 0;
                //清除缓存
                listShiftWork.Clear();
                // Both collections are cleared together so their indexes stay aligned. i is the
                // 1-based number shown in each row.
                lvMain.Items.Clear();
                //获取统计数据
                while (sdReader.Read())
                {
                    i++;
                    ShiftWorkItem swItem = readItem(sdReader);
                    listShiftWork.Add(swItem);
                    //IbIndex, tbDate, tbState, btnDetial
                    String tmpAmout = "0";
                    // Both branches yield settlementamount / 100 with two decimals, because for an
                    // empty WPayNum readItem already stored that value in TotalAmt; "5000" shows
                    // as "50.00".
                    if (swItem.WPayNum.Equals(""))
                    {
                        tmpAmout = swItem.TotalAmt;
                    }
                    else
                    {
                        tmpAmout = (float.Parse(swItem.SettlementAmout) / 100).ToString("#0.00");
                    }
                    // Rows are anonymous objects, so btnDetial_Click cannot read the record from
                    // them and goes through listShiftWork by index instead.
                    lvMain.Items.Add(new { IbIndex = i.ToString(), tbDate = swItem.EndTime, tbState = tmpAmout });
                }
                //关闭连接
                sdReader.Close();
            }
            catch (Exception ex)
            {
                // The message shows the full exception text. Rows read before the error stay in
                // both collections.
                CommonTools.WriteErrorLog("ShiftWorkQuery.btnQuery_Click：" + ex.ToString());
                wpfMessageBox.gsMessage = "查询失败: " + ex.ToString();
                wpfMessageBox.ShowDialog();
            }
            finally
            {
                try
                {
                    // Closing has its own try, so an error here is logged and shown instead of
                    // escaping the finally block.
                    if (sdReader != null) sdReader.Close();
                    if (conn != null)
                    {
                        conn.Close();
                    }
                }
                catch (Exception ex)
                {
                    CommonTools.WriteErrorLog("ShiftWorkQuery.btnQuery_Click：" + ex.ToString());
                    //写数据文件错误日志
                    wpfMessageBox.gsMessage = "关闭数据库异常：" + ex.ToString();
                    wpfMessageBox.ShowDialog();
                }
            }
        }

        /// <summary>
        /// 读取 tb_settlement 的一行（ManageWin 交接班后也用它读出新的一条）
        /// </summary>
        public static ShiftWorkItem readItem(SQLiteDataReader sdReader)
        {
            // Each column is read by name, turned into text with ToString and trimmed, so a
            // database NULL (DBNull) becomes an empty string. A column name missing from the
            // result throws. Numeric fields stay as text and are parsed only where a total is
            // worked out.
            ShiftWorkItem swItem = new ShiftWorkItem();
            swItem.UserId = sdReader["userid"].ToString().Trim();
            swItem.MerNa = sdReader["merna"].ToString().Trim();
            swItem.BeginingTime = sdReader["begintime"].ToString().Trim();
            swItem.EndTime = sdReader["endtime"].ToString().Trim();
            swItem.PayNum = sdReader["paynum"].ToString().Trim();
            swItem.PayAmount = sdReader["payamount"].ToString().Trim();
            swItem.RefundNum = sdReader["refundnum"].ToString().Trim();
            swItem.RefundAmount = sdReader["refundamount"].ToString().Trim();
            swItem.SettlementAmout = sdReader["settlementamount"].ToString().Trim();
            swItem.MerNo = sdReader["merno"].ToString().Trim();
            swItem.TerNo = sdReader["terno"].ToString().Trim();
            swItem.POSFlag = sdReader["posflag"].ToString().Trim();
            swItem.WVoidNum = sdReader["wvoidnum"].ToString().Trim();
            swItem.WVoidAmt = sdReader["wvoidamt"].ToString().Trim();
            swItem.ZVoidNum = sdReader["zvoidnum"].ToString().Trim();
            swItem.ZVoidAmt = sdReader["zvoidamt"].ToString().Trim();
            swItem.YVoidNum = sdReader["yvoidnum"].ToString().Trim();
            swItem.YVoidAmt = sdReader["yvoidamt"].ToString().Trim();
            swItem.POSVoidNum = sdReader["posvoidnum"].ToString().Trim();
            swItem.POSVoidAmt = sdReader["posvoidamt"].ToString().Trim();
            swItem.POSTotalNum = sdReader["postotalnum"].ToString().Trim();
            swItem.POSTotalAmt = sdReader["postotalamt"].ToString().Trim();
            swItem.DPMerNa = sdReader["dpmerna"].ToString().Trim();
            swItem.DPMerNo = sdReader["dpmerno"].ToString().Trim();
            swItem.DPTerNo = sdReader["dpterno"].ToString().Trim();
            swItem.DPFlag = sdReader["dpflag"].ToString().Trim();
            swItem.DPPayNum = sdReader["dppaynum"].ToString().Trim();
            swItem.DPPayAmt = sdReader["dppayamt"].ToString().Trim();
            swItem.DPVoidNum = sdReader["dpvoidnum"].ToString().Trim();
            swItem.DPVoidAmt = sdReader["dpvoidamt"].ToString().Trim();
            swItem.DPRefundNum = sdReader["dprefundnum"].ToString().Trim();
            swItem.DPRefundAmt = sdReader["dprefundamt"].ToString().Trim();
            swItem.DPTotalNum = sdReader["dptotalnum"].ToString().Trim();
            swItem.DPTotalAmt = sdReader["dptotalamt"].ToString().Trim();
            swItem.WPayNum = sdReader["wpaynum"].ToString().Trim();
            swItem.WPayAmt = sdReader["wpayamt"].ToString().Trim();
            swItem.ZPayNum = sdReader["zpaynum"].ToString().Trim();
            swItem.ZPayAmt = sdReader["zpayamt"].ToString().Trim();
            swItem.YPayNum = sdReader["ypaynum"].ToString().Trim();
            swItem.YPayAmt = sdReader["ypayamt"].ToString().Trim();
            swItem.POSPayNum = sdReader["pospaynum"].ToString().Trim();
            swItem.POSPayAmt = sdReader["pospayamt"].ToString().Trim();
            swItem.WRefundNum = sdReader["wrefundnum"].ToString().Trim();
            swItem.WRefundAmt = sdReader["wrefundamt"].ToString().Trim();
            swItem.ZRefundNum = sdReader["zrefundnum"].ToString().Trim();
            swItem.ZRefundAmt = sdReader["zrefundamt"].ToString().Trim();
            swItem.YRefundNum = sdReader["yrefundnum"].ToString().Trim();
            swItem.YRefundAmt = sdReader["yrefundamt"].ToString().Trim();
            swItem.POSRefundNum = sdReader["posrefundnum"].ToString().Trim();
            swItem.POSRefundAmt = sdReader["posrefundamt"].ToString().Trim();
            swItem.TotalNum = sdReader["totalnum"].ToString().Trim();
            swItem.TotalAmt = sdReader["totalamt"].ToString().Trim();
            // An empty WPayNum marks a row without the per-channel breakdown. Its totals
            // are worked out here: count = PayNum + RefundNum, and amount =
            // settlementamount / 100, so "12345" becomes "123.45". Text that is not a
            // number throws, and the catch in queryJjbcx ends the query with only the rows read
            // so far.
            if (swItem.WPayNum.Equals(""))
            {
                swItem.TotalNum = (Int32.Parse(swItem.PayNum) + Int32.Parse(swItem.RefundNum)).ToString();
                swItem.TotalAmt = (float.Parse(swItem.SettlementAmout) / 100).ToString("#0.00");
            }
            return swItem;
        }

        //交班订单查询/商户收银员查询明细      
        private void btnDetial_Click(object sender, RoutedEventArgs e)
        {
            // Selecting the clicked button's row first makes SelectedIndex point at it. That index
            // then picks the full record from listShiftWork, which holds the same rows in the same
            // order, and the record is kept in swItem for reprinting.
            this.lvMain.SelectedItem = ((Button)sender).DataContext;
            int index = this.lvMain.SelectedIndex;
            swItem = listShiftWork[index];
            shiftWorkPage.ShowItem(swItem, null);
            showResultGrid();
        }

        //交班订单查询/详情订单补打
        private void btnReprint_Click(object sender, RoutedEventArgs e)
        {
            // Prints the record last opened in the detail view. Before any detail has been opened,
            // swItem is the empty ShiftWorkItem made in the constructor.
            CommonTools.printJjbTicketV2(swItem,true);
        }

        #region 消息返回

        private void btnRet_Click(object sender, RoutedEventArgs e)
        {
            showQueryGrid();
        }    
        #endregion

        #region 显示高度跳转
        public void showQueryGrid()
        {
            this.queryGrid.Visibility = Visibility.Visible;
            this.resultGrid.Visibility = Visibility.Hidden;
            // The list is reloaded for today's date alone, whatever range the pickers hold, so
            // going back from a detail replaces the earlier results.
            String nowDay = DateTime.Now.ToString("yyyyMMdd");
            queryJjbcx(nowDay, nowDay);//执行查询
        }

        public void showResultGrid()
        {
            this.queryGrid.Visibility = Visibility.Hidden;
            this.resultGrid.Visibility = Visibility.Visible;
            // GlobalValues.isPrintTicket is read each time the detail view opens, so a change to
            // it takes effect on the next opening.
            if (GlobalValues.isPrintTicket)
            {
                btnReprint.Visibility = Visibility.Visible;
            }
            else
            {
                btnReprint.Visibility = Visibility.Hidden;
            }
        }
        #endregion

    }
}
