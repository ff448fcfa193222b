/*
 * Holds the application's settings as one mutable object: scalar options sit in private fields
 * with defaults, grouped options live in nested settings objects created up front, and three
 * code/description lookup lists are filled by the constructor through ResetParam. Every property
 * is a plain pass-through with no validation or change notification, so whatever a caller assigns,
 * including null, is stored as is. Most scalar options are strings even when they hold numbers or
 * 0/1 flags, so code that reads them has to parse them.
 */
using System.Collections.Generic;
using System.Windows;

namespace FenteVia.cfg
{
    /// <summary>
    /// Has no access modifier, so it is internal to its assembly. The nested settings objects,
    /// OrcConfig included, are built by field initializers before the constructor body runs, so a
    /// new instance never returns null from them until a setter stores null.
    /// </summary>
    class Appcfg
    {
        /// <summary>
        /// Kept as the string "5"; nothing in this class compares it or updates it.
        /// </summary>
        private string _version = "5";
        /// <summary>
        /// These three startup switches are ints holding 0 or 1, unlike the later switches, which
        /// hold the strings "0" and "1". Code that reads both kinds has to compare each kind in its
        /// own way.
        /// </summary>
        private int _StartupHideCashierWin = 0;
        private int _StartupShowQueryWin = 1;
        private int _AutoLogin = 1;
        //热键
        Hotkey _hotkey = new Hotkey();
        //条码
        BarCodeMonitor _barCodeMonitor = new BarCodeMonitor();
        //打印机
        PrintTicket _printTicket = new PrintTicket();
        //串口
        Pos _pos = new Pos();
        /// <summary>
        /// Numbers such as this limit, the topmost rate "1.5" and the waiting time "5" are stored
        /// as text, so a non-numeric value is accepted here without error.
        /// </summary>
        string _maxAmount = "9999";
        //弹出最上面，应该只会使用一次吧
        string _topmostRate = "1.5";
        //等待时间
        string _waitingTime = "5";
        //默认页面
        string _defaultPage = "0";
        string _defaultGetAmtWay = "0";
        //放料内置COM
        string _dlcom = "0";
        //扣线内置COM
        string _kxcom = "0";
        //无效值-切换到页面时候设置焦点
        int _cashierFocusIndex = 0;
        //监控
        Spy _spy = new Spy();

        OrcConfig _orcConfig=new OrcConfig();
        //扫描抓图-扫码抢单，使用这里的做法实现扫码进单，取条码当作订单号
        string _screenCapture = "1";
        //是否开机自启动
        string _isAutoStart = "0";
        //置顶间隔时间 刷新频率
        string _onTopRefreshInterval = "3";
        //开层始终树立
        string _openDanpin = "1";
        //是否模拟用户登录
        string _isLoginTran = "0";
        //是不是全局热键
        string _isGlobleHotkey = "1";
        //显示系统的层体会导致其他的隐藏
        string _isShowMain = "0";
        //显示商户名称
        string _isShowMerNa = "1";
        //串口接收判断条件
        Htcfg _htcfg = new Htcfg();
        //模拟键盘鼠标
        List<DateType> _htActionType = new List<DateType>();
        /// <summary>
        /// These two lists and _paymentType start empty and are filled only by ResetParam, which
        /// the constructor calls.
        /// </summary>
        List<DateType> _htEventType = new List<DateType>();
        List<DateType> _paymentType = new List<DateType>();
        /// <summary>
        /// The head and tail match strings are kept as text. This class does not parse or check
        /// them, so any string assigned through comMatchHead or comMatchTail is stored unchanged.
        /// </summary>
        string _comMatchHead = "1B5141";
        string _comMatchTail = "0D";
        /// <summary>
        /// Getters of the nested objects and lists return the stored reference, so changes made
        /// through a returned object change this configuration directly.
        /// </summary>
        public Spy Spy
        {
            get
            {
                return _spy;
            }

            set
            {
                _spy = value;
            }
        }
        public OrcConfig OrcConfig
        {
            get
            {
                return _orcConfig;
            }
            set
            {
                _orcConfig = value;
            }
        }
        public int StartupHideCashierWin
        {
            get
            {
                return _StartupHideCashierWin;
            }

            set
            {
                _StartupHideCashierWin = value;
            }
        }
        public int StartupShowQueryWin
        {
            get
            {
                return _StartupShowQueryWin;
            }

            set
            {
                _StartupShowQueryWin = value;
            }
        }
        public int AutoLogin
        {
            get
            {
                return _AutoLogin;
            }

            set
            {
                _AutoLogin = value;
            }
        }
        public Hotkey hotkey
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
        public BarCodeMonitor BarCodeMonitor
        {
            get
            {
                return _barCodeMonitor;
            }

            set
            {
                _barCodeMonitor = value;
            }
        }
        public PrintTicket PrintTicket
        {
            get
            {
                return _printTicket;
            }

            set
            {
                _printTicket = value;
            }
        }
        public Pos Pos
        {
            get
            {
                return _pos;
            }

            set
            {
                _pos = value;
            }
        }
        public string MaxAmount
        {
            get
            {
                return _maxAmount;
            }

            set
            {
                _maxAmount = value;
            }
        }
        public string TopmostRate
        {
            get
            {
                return _topmostRate;
            }

            set
            {
                _topmostRate = value;
            }
        }
        public string WaitingTime
        {
            get
            {
                return _waitingTime;
            }

            set
            {
                _waitingTime = value;
            }
        }
        public string DefaultPage
        {
            get
            {
                return _defaultPage;
            }

            set
            {
                _defaultPage = value;
            }
        }
        public string DefaultGetAmtWay
        {
            get
            {
                return _defaultGetAmtWay;
            }

            set
            {
                _defaultGetAmtWay = value;
            }
        }
        public string dlcom
        {
            get
            {
                return _dlcom;
            }

            set
            {
                _dlcom = value;
            }
        }
        public string kxcom
        {
            get
            {
                return _kxcom;
            }

            set
            {
                _kxcom = value;
            }
        }
        public int CashierFocusIndex
        {
            get
            {
                return _cashierFocusIndex;
            }

            set
            {
                _cashierFocusIndex = value;
            }
        }
        public string ScreenCapture
        {
            get
            {
                return _screenCapture;
            }

            set
            {
                _screenCapture = value;
            }
        }
        public string IsAutoStart
        {
            get
            {
                return _isAutoStart;
            }

            set
            {
                _isAutoStart = value;
            }
        }
        public string OnTopRefreshInterval
        {
            get
            {
                return _onTopRefreshInterval;
            }

            set
            {
                _onTopRefreshInterval = value;
            }
        }
        public string OpenDanpin
        {
            get
            {
                return _openDanpin;
            }

            set
            {
                _openDanpin = value;
            }
        }
        public string comMatchHead
        {
            get
            {
                return _comMatchHead;
            }

            set
            {
                _comMatchHead = value;
            }
        }
        public string comMatchTail
        {
            get
            {
                return _comMatchTail;
            }

            set
            {
                _comMatchTail = value;
            }
        }
        public Htcfg htcfg
        {
            get
            {
                return _htcfg;
            }

            set
            {
                _htcfg = value;
            }
        }

        /// <summary>
        /// Assigning a new list replaces the reference. A later ResetParam then clears and refills
        /// that assigned list in place, and a null assigned here makes ResetParam throw a
        /// NullReferenceException.
        /// </summary>
        public List<DateType> htActionType
        {
            get
            {
                return _htActionType;
            }

            set
            {
                _htActionType = value;
            }
        }

        public List<DateType> htEventType
        {
            get
            {
                return _htEventType;
            }

            set
            {
                _htEventType = value;
            }
        }

        public List<DateType> paymentType
        {
            get
            {
                return _paymentType;
            }

            set
            {
                _paymentType = value;
            }
        }

        public string version
        {
            get
            {
                return _version;
            }

            set
            {
                _version = value;
            }
        }

        public string IsLoginTran
        {
            get
            {
                return _isLoginTran;
            }

            set
            {
                _isLoginTran = value;
            }
        }

        public string IsShowMain
        {
            get
            {
                return _isShowMain;
            }

            set
            {
                _isShowMain = value;
            }
        }

        public string IsShowMerNa
        {
            get
            {
                return _isShowMerNa;
            }

            set
            {
                _isShowMerNa = value;
            }
        }

        public string IsGlobleHotKey
        {
            get
            {
                return _isGlobleHotkey;
            }

            set
            {
                _isGlobleHotkey = value;
            }
        }

        /// <summary>
        /// Runs ResetParam so that a new configuration always has its three lookup lists filled.
        /// </summary>
        public Appcfg()
        {
            ResetParam();
        }
        /// <summary>
        /// Restores only the three lookup lists to their built-in entries; every other setting
        /// keeps its current value. The lists are cleared before anything is added, so calling this
        /// again leaves each list with the same entries instead of doubling them: after two calls
        /// _paymentType still holds nine items.
        /// </summary>
        public void ResetParam()
        {
            // Clearing works on the list objects the fields hold now, so any caller that kept a
            // reference to one of them sees it emptied and refilled.
            _htEventType.Clear();
            _htActionType.Clear();
            _paymentType.Clear();
            // One variable is reused for every new entry. Each Add stores a separate DateType
            // object, so reassigning df does not alter entries already added.
            DateType df;
            // Codes are unique only within one list. "01" is the first event here, and also the
            // first action and the first payment type below, so a code has meaning only together
            // with the list it is looked up in. Htcfg.htevent and HtOneEvent.htEvent default to
            // "01", this first entry.
            df = new DateType("01", "支付成功");
            _htEventType.Add(df);
            df = new DateType("02", "支付失败or收银页面关闭");
            _htEventType.Add(df);
            df = new DateType("03", "管理页面关闭");
            _htEventType.Add(df);
            // Action codes run from 01 to 03. Htcfg.htaction and HtOneAction.ActionType both
            // default to "01", the first entry here.
            df = new DateType("01", "点击");
            _htActionType.Add(df);
            df = new DateType("02", "按键");
            _htActionType.Add(df);
            df = new DateType("03", "延时");
            _htActionType.Add(df);

            // Payment types take codes 01 to 09 in order, as zero-padded two-digit strings like
            // the other lists, so a match against them must use the padded text "07", not "7".
            df = new DateType("01", "微信");
            _paymentType.Add(df);
            df = new DateType("02", "支付宝");
            _paymentType.Add(df);
            df = new DateType("03", "云闪付");
            _paymentType.Add(df);
            df = new DateType("04", "银行卡");
            _paymentType.Add(df);
            df = new DateType("05", "社保卡");
            _paymentType.Add(df);
            df = new DateType("06", "全民付");
            _paymentType.Add(df);
            df = new DateType("07", "POS云闪付");
            _paymentType.Add(df);
            df = new DateType("08", "POS电子医保");
            _paymentType.Add(df);
            df = new DateType("09", "云收银");
            _paymentType.Add(df);
        }
    }
}
