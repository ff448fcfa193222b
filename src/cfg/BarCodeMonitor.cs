/*
 * Holds the barcode monitoring switches: one overall Flag and three further per-option switches.
 * All four are strings defaulting to "0", and their pass-through properties store any value
 * unchecked.
 */
namespace FenteVia.cfg
{
    /// <summary>
    /// Appcfg creates one instance through a field initializer and exposes it as BarCodeMonitor.
    /// </summary>
    internal class BarCodeMonitor
    {
        private string _flag = "0";
        private string _wx = "0";
        private string _zfb = "0";
        private string _ysf = "0";

        public string Flag
        {
            get
            {
                return _flag;
            }

            set
            {
                _flag = value;
            }
        }

        public string Wx
        {
            get
            {
                return _wx;
            }

            set
            {
                _wx = value;
            }
        }

        public string Zfb
        {
            get
            {
                return _zfb;
            }

            set
            {
                _zfb = value;
            }
        }

        public string Ysf
        {
            get
            {
                return _ysf;
            }

            set
            {
                _ysf = value;
            }
        }
    }
}
