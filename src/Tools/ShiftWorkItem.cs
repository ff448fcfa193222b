namespace FenteVia.Tools
{
    /// <summary>
    /// Full shift settlement record with per-channel pay, void and refund figures, stored as
    /// strings.
    /// </summary>
    public class ShiftWorkItem
    {
        public string MerNa { get; set; }    //商户名称
        public string BeginingTime { get; set; }    //开始时间
        public string EndTime { get; set; }//结束时间

        public string PayNum { get; set; }//消费赢单总笔数
        public string PayAmount { get; set; }//消费赢单总金额
        public string RefundNum { get; set; }//消费退款总笔数
        public string RefundAmount { get; set; }//消费退款总金额
        public string SettlementAmout { get; set; }//消费合计

        public string WPayNum { get; set; }      //微信消费赢单笔数
        public string WPayAmt { get; set; }   //微信消费赢单金额
        public string ZPayNum { get; set; }    //支付宝消费赢单笔数
        public string ZPayAmt { get; set; }  //支付宝消费赢单金额
        public string YPayNum { get; set; }    //云闪付消费赢单笔数
        public string YPayAmt { get; set; }  //云闪付消费赢单金额
        public string WVoidNum { get; set; }  //微信消费撤销笔数
        public string WVoidAmt { get; set; }   //微信消费撤销金额
        public string ZVoidNum { get; set; }  //支付宝消费撤销笔数
        public string ZVoidAmt { get; set; }   //支付宝消费撤销金额
        public string YVoidNum { get; set; }  //云闪付消费撤销笔数
        public string YVoidAmt { get; set; }  //云闪付消费撤销金额
        public string VoidNum { get; set; }    //消费撤销总笔数
        public string VoidAmount { get; set; }  //消费撤销总金额
        public string WRefundNum { get; set; }   //微信退款笔数
        public string WRefundAmt { get; set; }  //微信退款金额
        public string ZRefundNum { get; set; }  //支付宝退款笔数
        public string ZRefundAmt { get; set; }   //支付宝退款金额
        public string YRefundNum { get; set; }    //云闪付退款笔数
        public string YRefundAmt { get; set; }   //云闪付退款金额
        public string TotalNum { get; set; }         //消费总计笔数
        public string TotalAmt { get; set; }  //消费总计金额

        public string UserId { get; set; }       //操作员ID
        public string MerNo { get; set; }      //商户号
        public string TerNo { get; set; }    //终端号

        /// <summary>
        /// The DP fields below carry data only when this flag is "1".
        /// </summary>
        public string DPFlag { get; set; }      //划款标志 如果为1 表示有下面的划款数据
        public string DPMerNa { get; set; }    //划款-商户名称
        public string DPMerNo { get; set; }//划款-商户号
        public string DPTerNo { get; set; }//划款-终端号
        public string DPPayNum { get; set; }//划款-消费笔数/结算笔数/划款笔数
        public string DPPayAmt { get; set; }//划款-消费金额/结算金额/划款金额
        public string DPVoidNum { get; set; }//划款-结算笔数
        public string DPVoidAmt { get; set; }//划款-结算金额
        public string DPRefundNum { get; set; }//划款-结算退款笔数
        public string DPRefundAmt { get; set; }//划款-结算退款金额
        public string DPTotalNum { get; set; }//划款-代付/结算	总笔数
        public string DPTotalAmt { get; set; }//划款-代付/结算	总金额
        public string POSFlag { get; set; }//划款-POS消费汇总标志
        public string POSPayNum { get; set; }//划款-POS消费赢单笔数
        public string POSPayAmt { get; set; }//划款-POS消费赢单金额
        public string POSVoidNum { get; set; }//划款-POS消费撤销笔数
        public string POSVoidAmt { get; set; }//划款-POS消费撤销金额
        public string POSRefundNum { get; set; }//划款-POS消费退款笔数
        public string POSRefundAmt { get; set; }//划款-POS消费退款金额
        public string POSTotalNum { get; set; }//划款-POS消费总计笔数
        public string POSTotalAmt { get; set; }//划款-POS消费总计金额
        /// <summary>
        /// Only property that is not a string; it records whether the settlement query succeeded.
        /// </summary>
        public bool ResultFlag { get; set; }
    }
}
