// Stand-in for Emgu CV (the OpenCV wrapper), which the package registry here does not serve. Only
// the members FenteVia's TesseractOCR calls.
namespace Emgu.CV.CvEnum
{
    /// <summary>
    /// 阈值方式：Binary 为大于阈值取最大值，否则取0
    /// </summary>
    public enum ThresholdType
    {
        Binary = 0
    }

    /// <summary>
    /// 轮廓检索方式：External 只取最外层轮廓
    /// </summary>
    public enum RetrType
    {
        External = 0
    }

    /// <summary>
    /// 轮廓点压缩方式：ChainApproxSimple 只留横、竖、斜线段的端点
    /// </summary>
    public enum ChainApproxMethod
    {
        ChainApproxSimple = 2
    }
}
