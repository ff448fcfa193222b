/*
 * Plain data holder for one goods item: ID, name, price, barcode, body and status, all kept as
 * strings.
 */
namespace FenteVia.Tools
{
    class DanPin
    {
        //序号
        public string GoodsId { get; set; }

        //品名
        public string GoodsName { get; set; }

        //价格
        public string Price { get; set; }

        //条码
        public string BarCode { get; set; }

        public string Body { get; set; }

        public string Status { get; set; }
    }
}
