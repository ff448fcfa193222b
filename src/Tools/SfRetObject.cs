using System.Collections.Generic;

namespace FenteVia.Tools
{
    /// <summary>
    /// Holds a settlement query result: a message, the order list, and pay, refund and total counts
    /// with their amounts.
    /// </summary>
    class SfRetObject
    {
        public string RetMes { get; set; }
        public List<SfRetOrder> SfList { get; set; }
        public int payNum { get; set; }
        public double payAmt { get; set; }
        public int refundNum { get; set; }
        public double refundAmt { get; set; }
        public int totalNum { get; set; }
        public double totalAmt { get; set; }
    }
    /// <summary>
    /// One order row; every field is kept as text, including the amounts, so callers parse them
    /// before doing arithmetic.
    /// </summary>
    class SfRetOrder
    {
        public string SfTransTime { get; set; }
        public string SfMappNo { get; set; }
        public string SfTermNo { get; set; }
        public string SfTransAmt { get; set; }
        public string SfDicAmt { get; set; }
        public string SfRefNo { get; set; }
        public string SfTransType { get; set; }
        public string SfTransStatus { get; set; }
        public string SfMerOrderId { get; set; }
        public string SfDealType { get; set; }
    }
}
