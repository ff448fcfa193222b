namespace FenteVia.Tools
{
    /// <summary>
    /// 交易流水，金额单位为分
    /// </summary>
    class MainTrans
    {
        /// <summary>
        /// All fields are strings and start as null; nothing here checks their format or converts
        /// the cent amounts.
        /// </summary>
        public string sysNo;
        public string origSysNo;
        public string transId;
        public string transIdChild;
        public string appNameId;
        public string merNo;
        public string termNo;
        public string bankFlag;
        public string termSn;
        public string sendDate;
        public string accountNo;
        public string orderAmount;
        public string refundAmount;
        public string paymentType;
        public string orderNo;
        public string backOrderNo;
        public string backCode;
        public string backMsg;
        public string backDate;
        public string payAmount;
        public string feeAmt;
        public string printTimes;
        public string userId;
    }
}
