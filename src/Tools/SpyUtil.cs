using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Drawing;

namespace FenteVia.Tools
{
    /// <summary>
    /// Process-wide singleton that polls window text for the amount, either from the foreground
    /// window's children (auto mode) or from the control at a fixed screen point (manual mode).
    /// </summary>
    class SpyUtil
    {
        private static SpyUtil _instance = null;
        private static readonly object SynObject = new object();

        private Thread spyThread;
        private const int buffer_size = 1024;
        private const int WM_GETTEXT = 0x000D;

        private static decimal tempMax = 0;
       
        /// <summary>
        /// The buffer and the running maximum are static and shared by the enumeration callback, so
        /// only one polling thread may run at a time.
        /// </summary>
        private static StringBuilder buffer = new StringBuilder(buffer_size);
        private static decimal tempAmount = 0;
        private IntPtr lastWindowPtr = new IntPtr(-1);
        private string selfNameSpace = "FenteVia";

        [DllImport("user32.dll")]
        public static extern IntPtr WindowFromPoint(Point point);

        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        public static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, StringBuilder lParam);

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern int EnumChildWindows(IntPtr hWndParent,CallBack lpfn,int lParam);
        public delegate bool CallBack(int hwnd, int lParam);
        /// <summary>
        /// The delegate is kept in a static field so it is not garbage-collected while native code
        /// calls it.
        /// </summary>
        public static CallBack callBackEnumChildWindows = ChildWindowProcess;


        private IAmountCallBck amountCallBack;
        public static SpyUtil GetInstance()
        {
            if (_instance == null)
            {
                lock (SynObject)
                {
                    if (_instance == null)
                    {
                        _instance = new SpyUtil();
                    }
                }
            }
            return _instance;
        }


        private bool StartFlag = false;
        private string amtString = "";
        private int sleepTime = 500;
        private SpyUtil()
        {
            sleepTime = GlobalValues.spySleepTime;
        }

        public void setAmountCallBack(IAmountCallBck obj)
        {
            amountCallBack = obj;
        }
       

        /// <summary>
        /// Any running poll thread is stopped before a new one starts; spyMode "1" selects auto
        /// mode, and any other value selects manual.
        /// </summary>
        public void StartSpy()
        {
            Console.WriteLine("dev StartSpy");
            StopSpy();
            StartFlag = true; 
           
            if ("1".Equals(GlobalValues.spyMode))
            {
                StartAutoMode();
            }
            else
            {
                StartManualMode();
            }  
        }

        private void StartAutoMode()
        {
         
            StringBuilder sbClassName = new StringBuilder(256);
            spyThread = new Thread(new ParameterizedThreadStart((obj) =>
            {
                CommonTools.WriteLog("spy auto strat");
                while (StartFlag)
                {
                    try
                    {
                        IntPtr foreWindowPtr = GetForegroundWindow();

                        GetClassName(foreWindowPtr, sbClassName, sbClassName.Capacity);
                        // The maximum is reset before each scan, so the amount reflects the
                        // current window only.
                        tempMax = 0;

                        // Windows whose class name contains this app's namespace are skipped, so
                        // the helper never reads its own displayed amount.
                        if (!sbClassName.ToString().Contains(selfNameSpace))
                        {
                            WindowProcess(foreWindowPtr, 0);
                        }
                        if (amountCallBack != null)
                        {
                            amountCallBack.updateView(getAmtString());
                        }
                        Thread.Sleep(sleepTime);
                    }
                    catch(Exception ex)
                    {
                        CommonTools.WriteLog("spy auto run error:" + ex.Message);
                    }
                   
                }
            }));
            spyThread.IsBackground = true;
            spyThread.Priority = ThreadPriority.Highest;
            spyThread.Start();
        }

        /// <summary>
        /// Keeps the largest number found in any child control. Unless isAutoNumMode is set, only
        /// text containing a dot is counted, so that "12.50" counts and "3" does not.
        /// </summary>
        public static bool ChildWindowProcess(int hwnd, int lParam)
        {
            SendMessage((IntPtr)hwnd, WM_GETTEXT, buffer_size, buffer);
            tempAmount = 0;
            string tempStr = buffer.ToString();
            if (!GlobalValues.isAutoNumMode && !tempStr.Contains("."))
            {
                return true;
            }
            bool ret = decimal.TryParse(buffer.ToString(), out tempAmount);
            if (ret)
            {
                if (tempMax < tempAmount)
                {
                    tempMax = tempAmount;
                }
            }
            return true;
        }
        private bool WindowProcess(IntPtr hwnd, int lParam)
        {
            EnumChildWindows(hwnd, callBackEnumChildWindows, 0);
            HandleAutoBuffTemp();
            return true;
        }


        private void StartManualMode()
        {
            Point p = new Point();
            // Throws at start-up if the configured coordinates are not integers.
            p.X = int.Parse(GlobalValues.spyManualX);
            p.Y = int.Parse(GlobalValues.spyManualY);
           
            Console.WriteLine("StartManualMode:");

            spyThread = new Thread(new ParameterizedThreadStart((obj) =>
            {
                CommonTools.WriteLog("spy manal strat");
                while (StartFlag)
                {
                    IntPtr desktopPtr = WindowFromPoint(p);
                    SendMessage(desktopPtr, WM_GETTEXT, buffer_size, buffer);
                    HandleManualBuffTemp(buffer.ToString());
                    if (amountCallBack != null)
                    {
                        amountCallBack.updateView(getAmtString());
                    }

                    Thread.Sleep(sleepTime);
                }
            }));

            spyThread.IsBackground = true;
            spyThread.Priority = ThreadPriority.Highest;
            spyThread.Start();
        }

        /// <summary>
        /// Clears the view and aborts the thread. Abort can interrupt a poll partway, so the amount
        /// is reset to zero afterwards.
        /// </summary>
        public void StopSpy()
        {
            StartFlag = false;
            if (amountCallBack != null)
            {
                amountCallBack.updateView("");
            }

            try
            {
                if (spyThread != null && spyThread.IsAlive)
                    spyThread.Abort();

            }
            catch (Exception ex)
            {
                CommonTools.WriteErrorLog(ex.Message);
            }
            spyThread = null;
            setAmtZero();
        }

        /// <summary>
        /// No positive number found gives "0".
        /// </summary>
        private void HandleAutoBuffTemp()
        {
            if (tempMax > 0)
            {
                amtString = tempMax.ToString();
            }
            else
            {
                amtString = "0";
            }
        }

        private void HandleManualBuffTemp(string tempAmount)
        {
            bool ret = decimal.TryParse(tempAmount, out decimal num);
            if (ret)
            {
                amtString = num.ToString();
            }
            else
            {
                amtString = "0";
            }
        }

        public string getAmtString()
        {
            Console.WriteLine("amtString:" + amtString);
            return CommonTools.AmountFormat(amtString);
        }
        public bool getStatus()
        {
            return StartFlag;
        }
        public void setAmtZero()
        {
            amtString = "0";
            tempMax = 0;
        }
    }
}
