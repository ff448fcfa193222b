/*
 * Callback contract that hands an implementer a single System.Drawing Point.
 */
using System.Drawing;

namespace FenteVia.Tools
{
    public interface IPointCallBack
    {
        void retPoint(Point p);
    }
}
