using System.Collections.Generic;

namespace FenteVia.Tools
{
    /// <summary>
    /// 单品商品明细，price为分
    /// </summary>
    class GoodsDetail
    {
        public string goodsId;
        public string goodsCategory;
        public string goodsName;
        public string price;
        public string barCode;
        public string body;
        public string status;
        public int sum;
    }

    /// <summary>
    /// 数据库中的全部单品
    /// </summary>
    class Goods
    {
        public static List<GoodsDetail> goodsList = new List<GoodsDetail>();
    }

    /// <summary>
    /// 当前单据中的单品
    /// </summary>
    class GoodsCurrent
    {
        public static List<GoodsDetail> goodsCurrentList = new List<GoodsDetail>();
    }
}
