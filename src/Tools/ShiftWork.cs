namespace FenteVia.Tools
{
    /// <summary>
    /// Shift settlement summary whose counts and amounts are all strings, left exactly as received.
    /// </summary>
    class ShiftWork
    {
        public string MerNa { get; set; }
        public string BeginTime { get; set; }
        public string EndTime { get; set; }
        public string PayNum { get; set; }
        public string PayAmount { get; set; }
        public string RefundNum { get; set; }
        public string RefundAmount { get; set; }
        public string SettlementAmount { get; set; }
    }
}
