// Stand-in for Emgu CV (the OpenCV wrapper), which the package registry here does not serve. Only
// the members FenteVia's TesseractOCR calls.
namespace Emgu.CV.Structure
{
    /// <summary>
    /// 蓝绿红三通道颜色
    /// </summary>
    public struct Bgr : IColor
    {
        public int Dimension
        {
            get { return 3; }
        }
    }

    /// <summary>
    /// 灰度单通道颜色
    /// </summary>
    public struct Gray : IColor
    {
        public int Dimension
        {
            get { return 1; }
        }
    }
}
