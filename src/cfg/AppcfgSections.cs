/*
 * Holds configuration sections as plain classes whose properties each wrap a private string field
 * with a preset default. No property validates or converts its value, so numeric settings stay
 * text until a consumer parses them, as InitOrc does for the scale. Json.NET serializes the public
 * properties, so a section created new is written out with these field defaults. When Json.NET
 * deserializes a section, it starts from those defaults and overwrites only the keys present in
 * the JSON.
 */
namespace FenteVia.cfg
{
    /// <summary>
    /// Pairs an id with a hotkey string; an instance built without arguments keeps id "-1" and an
    /// empty hotkey.
    /// </summary>
    class OneKey
    {
        public string hotkey
        {
            get
            {
                return _hotkey;
            }
            set
            {
                _hotkey = value;
            }
        }

        public string id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
        private string _hotkey = "";
        private string _id = "-1";


        /// <summary>
        /// Assigns through the properties, so a null argument is stored as null rather than falling
        /// back to the field defaults.
        /// </summary>
        public OneKey(string ids, string hotkeys)
        {
            id = ids;
            hotkey = hotkeys;
        }
        /// <summary>
        /// The parameterless constructor lets Json.NET create an instance and then fill the
        /// properties from JSON.
        /// </summary>
        public OneKey()
        {
        }
    }

    /// <summary>
    /// Holds a start and end point, scale, gray, black, auto-cut and manual settings, plus a second
    /// manual rectangle; InitOrc fills only the start, end and scale values from the INI file, so
    /// every other value keeps its "0" default.
    /// </summary>
    class OrcConfig
    {
        public string OrcStartX
        {
            get
            {
                return _orcStartX;
            }
            set
            {
                _orcStartX = value;
            }
        }

        public string OrcStartY
        {
            get
            {
                return _orcStartY;
            }
            set
            {
                _orcStartY = value;
            }
        }

        public string OrcEndX
        {
            get
            {
                return _orcEndX;
            }
            set
            {
                _orcEndX = value;
            }
        }

        public string OrcEndY
        {
            get
            {
                return _orcEndY;
            }
            set
            {
                _orcEndY = value;
            }
        }

        public string OrcScale
        {
            get
            {
                return _orcScale;
            }
            set
            {
                _orcScale = value;
            }
        }

        public string OrcGray
        {
            get
            {
                return _orcGray;
            }
            set
            {
                _orcGray = value;
            }
        }

        public string OrcBlack
        {
            get
            {
                return _orcBlack;
            }
            set
            {
                _orcBlack = value;
            }
        }

        public string OrcAutoCut
        {
            get
            {
                return _orcAutoCut;
            }
            set
            {
                _orcAutoCut = value;
            }
        }

        /// <summary>
        /// OrcManual is backed by the field _orcManua; JSON keys follow the property name, so
        /// renaming the field does not change the file format.
        /// </summary>
        public string OrcManual
        {
            get
            {
                return _orcManua;
            }
            set
            {
                _orcManua = value;
            }
        }

        public string OrcManualX
        {
            get
            {
                return _orcManualX;
            }
            set
            {
                _orcManualX = value;
            }
        }

        public string OrcManualY
        {
            get
            {
                return _orcManualY;
            }
            set
            {
                _orcManualY = value;
            }
        }

        public string OrcManualEX
        {
            get
            {
                return _orcManualEX;
            }
            set
            {
                _orcManualEX = value;
            }
        }

        public string OrcManualEY
        {
            get
            {
                return _orcManualEY;
            }
            set
            {
                _orcManualEY = value;
            }
        }

        /// <summary>
        /// Every OrcConfig field defaults to "0" except the scale.
        /// </summary>
        private string _orcStartX = "0";
        private string _orcStartY = "0";
        private string _orcEndX = "0";
        private string _orcEndY = "0";
        /// <summary>
        /// "100" is also the value InitOrc falls back to when the INI scale lies outside the
        /// allowed range.
        /// </summary>
        private string _orcScale = "100";
        private string _orcGray = "0";
        private string _orcBlack = "0";
        private string _orcAutoCut = "0";
        private string _orcManua = "0";
        private string _orcManualX = "0";
        private string _orcManualY = "0";
        private string _orcManualEX = "0";
        private string _orcManualEY = "0";

    }

    /// <summary>
    /// Six string settings, each defaulting to "1"; nothing in this class interprets them.
    /// </summary>
    class Pos
    {
        public string Yhk
        {
            get
            {
                return _yhk;
            }
            set
            {
                _yhk = value;
            }
        }
        private string _yhk = "1";

        public string Sbk
        {
            get
            {
                return _sbk;
            }
            set
            {
                _sbk = value;
            }
        }
        private string _sbk = "1";

        public string Post
        {
            get
            {
                return _post;
            }
            set
            {
                _post = value;
            }
        }
        private string _post = "1";

        public string Ybsm
        {
            get
            {
                return _ybsm;
            }
            set
            {
                _ybsm = value;
            }
        }
        private string _ybsm = "1";

        public string Ptsk
        {
            get
            {
                return _ptsk;
            }
            set
            {
                _ptsk = value;
            }
        }
        private string _ptsk = "1";

        public string Ysy
        {
            get
            {
                return _ysy;
            }
            set
            {
                _ysy = value;
            }
        }
        private string _ysy = "1";
    }

    /// <summary>
    /// Receipt printing settings, all kept as strings; Flag selects the print method with the
    /// values listed at its backing field.
    /// </summary>
    class PrintTicket
    {

        /// <summary>
        /// Flag is read and written as text, so the documented values are "0" and "1" rather than
        /// integers.
        /// </summary>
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
        /// <summary>
        /// 打印机名称
        /// </summary>
        public string PrinterName
        {
            get
            {
                return _printerName;
            }
            set
            {
                _printerName = value;
            }
        }
        /// <summary>
        /// 打印数量
        /// </summary>
        public string PrintSum 
        {
            get
            {
                return _printSum;
            }
            set
            {
                _printSum = value;
            }
        }
        /// <summary>
        /// 正常字体大小
        /// </summary>
        public string NormalFontSize
        {
            get
            {
                return _normalFontSize;
            }
            set
            {
                _normalFontSize = value;
            }
        }
        /// <summary>
        /// 金额字体大小
        /// </summary>
        public string AmountFontSize
        {
            get
            {
                return _amountFontSize;
            }
            set
            {
                _amountFontSize = value;
            }
        }
        /// <summary>
        /// 行高
        /// </summary>
        public string LineHeight
        {
            get
            {
                return _lineHeight;
            }
            set
            {
                _lineHeight = value;
            }
        }
        /// <summary>
        /// 左缩进
        /// </summary>
        public string LeftIndent
        {
            get
            {
                return _leftIndent;
            }
            set
            {
                _leftIndent = value;
            }
        }
        /// <summary>
        /// 小票标题
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
            }
        }
        /// <summary>
        /// 0GDI格式打印（默认）
        /// 1原始直连打印
        /// </summary>
        private string _flag = "0";
        /// <summary>
        /// Defaults: an empty printer name, one copy, font sizes 10 and 18, line height 15 and no
        /// left indent.
        /// </summary>
        private string _printerName = "";
        private string _printSum = "1";
        private string _normalFontSize = "10";
        private string _amountFontSize = "18";
        private string _lineHeight = "15";
        private string _leftIndent = "0";
        /// <summary>
        /// Default ticket title, used until the configuration supplies another.
        /// </summary>
        private string _title = "示例收款台";
    }

    /// <summary>
    /// Groups mode, manual X/Y, auto-number mode and sleep time settings; the defaults are mode
    /// "1", coordinates "0", auto-number "0" and sleep time "500".
    /// </summary>
    class Spy
    {
        public string SpyMode
        {
            get
            {
                return _spyMode;
            }
            set
            {
                _spyMode = value;
            }
        }
        public string ManualX
        {
            get
            {
                return _manualX;
            }
            set
            {
                _manualX = value;
            }
        }

        public string ManualY
        {
            get
            {
                return _manualY;
            }
            set
            {
                _manualY = value;
            }
        }
        public string AutoNumMode
        {
            get
            {
                return _AutoNumMode;
            }
            set
            {
                _AutoNumMode = value;
            }
        }
        public string SleepTime
        {
            get
            {
                return _SleepTime;
            }
            set
            {
                _SleepTime = value;
            }
        }
        private string _spyMode = "1";
        private string _manualX = "0";
        private string _manualY = "0";
        private string _AutoNumMode = "0";
        private string _SleepTime = "500";
    }
}
