using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using FenteVia.cfg;
using Newtonsoft.Json;

namespace FenteVia.Tools
{
    /// <summary>
    /// 全局热键与收银、管理窗口的打开
    /// </summary>
    static class HotKeys
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        private const int WM_HOTKEY = 0x0312;
        public const int MOD_ALT = 0x0001;
        public const int MOD_CONTROL = 0x0002;
        public const int MOD_SHIFT = 0x0004;
        private const int HOTKEY_ID_BASE = 0x1000;

        /// <summary>
        /// 可设热键的功能，名称即配置 hotkey 下的项名（translog 没有对应功能，不注册）
        /// </summary>
        private static readonly string[] hotKeyNames = { "pay", "glqh", "jjb", "jjbcx", "ddcx", "mbcx", "cxdd", "sqtk" };

        private static Window hotKeyWindow;
        private static HwndSource hotKeySource;
        //已注册的热键 id → 功能名
        private static Dictionary<int, string> hotKeyIds = new Dictionary<int, string>();

        /// <summary>
        /// 打开收银窗口（模态）。窗口在收款时会先隐藏、收款完才关闭，隐藏即令 ShowDialog 提前返回，
        /// 所以 payWin/paywinIsOpen 在窗口真正关闭时才清除
        /// </summary>
        public static void openPayWin(string sBarCode, string sAmount)
        {
            //开启截屏识别且没有金额时，识别屏幕上的金额
            if (GlobalValues.isScreenCapture && "".Equals(sAmount))
            {
                try
                {
                    sAmount = TesseractOCR.getAmount();
                }
                catch (Exception ex)
                {
                    CommonTools.WriteErrorLog("截屏识别金额失败：" + ex.ToString());
                }
            }
            PayWin payWin = new PayWin(sBarCode, sAmount);
            GlobalValues.payWin = payWin;
            GlobalValues.paywinIsOpen = true;
            payWin.Closed += (sender, e) =>
            {
                if (GlobalValues.payWin == payWin)
                {
                    GlobalValues.payWin = null;
                    GlobalValues.paywinIsOpen = false;
                }
            };
            payWin.ShowDialog();
        }

        /// <summary>
        /// 打开管理窗口（模态）；sAction 为打开后立即执行的功能（热键名，见 ManageWin.RunAction）。
        /// 管理窗口已打开时只把它提到前面并执行该功能
        /// </summary>
        public static void openManageWin(Window owner, string sAction = "")
        {
            if (GlobalValues.managewinIsOpen)
            {
                GlobalValues.manageWin.Activate();
                GlobalValues.manageWin.RunAction(sAction);
                return;
            }
            ManageWin manageWin = new ManageWin();
            // 主窗口最小化或隐藏时不作为所有者，否则管理窗口随之不可见
            if (owner != null && owner.IsVisible && owner.WindowState != WindowState.Minimized)
            {
                manageWin.Owner = owner;
            }
            GlobalValues.manageWin = manageWin;
            GlobalValues.managewinIsOpen = true;
            manageWin.Closed += (sender, e) =>
            {
                if (GlobalValues.manageWin == manageWin)
                {
                    GlobalValues.manageWin = null;
                    GlobalValues.managewinIsOpen = false;
                }
            };
            manageWin.Loaded += (sender, e) => manageWin.RunAction(sAction);
            manageWin.ShowDialog();
        }

        /// <summary>
        /// 按配置 hotkey 注册全局热键，热键消息由 window 接收。
        /// 按键文本为 HtPage 取键的格式（"Ctrl+X"、"Shift+X"、"Alt+X"、"X"、"F10"），解析不了的跳过
        /// </summary>
        public static void RegisterHotKeys(Window window)
        {
            UnRegisterHotKey();
            hotKeyWindow = window;
            IntPtr hWnd = new WindowInteropHelper(window).Handle;
            hotKeySource = HwndSource.FromHwnd(hWnd);
            hotKeySource.AddHook(WndProc);

            Appcfg appcfg = JsonConvert.DeserializeObject<Appcfg>(CommonTools.getAppcfg().ToString());
            Hotkey hotkey = appcfg.hotkey;
            OneKey[] keys = { hotkey.pay, hotkey.glqh, hotkey.jjb, hotkey.jjbcx, hotkey.ddcx, hotkey.mbcx, hotkey.cxdd, hotkey.sqtk };
            for (int i = 0; i < hotKeyNames.Length; i++)
            {
                int iModifiers, iVk;
                if (keys[i] == null || !ParseKey(keys[i].hotkey, out iModifiers, out iVk))
                {
                    continue;
                }
                int id = HOTKEY_ID_BASE + i;
                if (RegisterHotKey(hWnd, id, iModifiers, iVk))
                {
                    hotKeyIds[id] = hotKeyNames[i];
                }
                else
                {
                    CommonTools.WriteErrorLog("注册热键失败：" + hotKeyNames[i] + " [" + keys[i].hotkey + "] " + Marshal.GetLastWin32Error());
                }
            }
        }

        /// <summary>
        /// 注销已注册的全局热键
        /// </summary>
        public static void UnRegisterHotKey()
        {
            if (hotKeySource == null)
            {
                return;
            }
            foreach (int id in hotKeyIds.Keys)
            {
                UnregisterHotKey(hotKeySource.Handle, id);
            }
            hotKeyIds.Clear();
            hotKeySource.RemoveHook(WndProc);
            hotKeySource = null;
        }

        /// <summary>
        /// 解析 HtPage 取键格式的按键文本：可带一个 Ctrl/Shift/Alt 前缀，键名为 WPF Key 的名称。
        /// 得到 RegisterHotKey 的修饰键位（MOD_*）和虚拟键码
        /// </summary>
        public static bool ParseKey(string sText, out int iModifiers, out int iVk)
        {
            iModifiers = 0;
            iVk = 0;
            if (sText == null)
            {
                return false;
            }
            string sKey = sText.Trim();
            int iPos = sKey.IndexOf('+');
            if (iPos > 0)
            {
                string sModifier = sKey.Substring(0, iPos);
                sKey = sKey.Substring(iPos + 1);
                if ("Ctrl".Equals(sModifier))
                {
                    iModifiers = MOD_CONTROL;
                }
                else if ("Shift".Equals(sModifier))
                {
                    iModifiers = MOD_SHIFT;
                }
                else if ("Alt".Equals(sModifier))
                {
                    iModifiers = MOD_ALT;
                }
                else
                {
                    return false;
                }
            }
            // 键名以字母开头（"D1"、"F10"、"Return"）；纯数字会被 Enum.TryParse 当作枚举值
            Key key;
            if (sKey.Length == 0 || !char.IsLetter(sKey[0]) || !Enum.TryParse(sKey, out key) || !Enum.IsDefined(typeof(Key), key))
            {
                return false;
            }
            iVk = KeyInterop.VirtualKeyFromKey(key);
            return iVk != 0;
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            string sName;
            if (msg == WM_HOTKEY && hotKeyIds.TryGetValue(wParam.ToInt32(), out sName))
            {
                handled = true;
                // 窗口消息处理完再执行，模态窗口不在窗口过程里打开
                hotKeyWindow.Dispatcher.BeginInvoke(new Action(() => processHotKey(sName)));
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// pay 打开收银窗口，glqh 打开管理窗口，其余（交接班、交接班查询、订单查询、撤销、退款）
        /// 在管理窗口里执行。打开期间如同主窗口的做法暂停置顶定时器和扫码钩子
        /// </summary>
        private static void processHotKey(string sName)
        {
            bool bHooked = KeyboardEventHook.IsHooked;
            if (bHooked)
            {
                KeyboardEventHook.HookEnd();
            }
            if ("pay".Equals(sName))
            {
                if (GlobalValues.managewinIsOpen)
                {
                    GlobalValues.manageWin.TopmostTimer.Stop();
                }
                MainWin mainWin = hotKeyWindow as MainWin;
                openPayWin("", mainWin != null ? mainWin.tbAmount.Text.Trim() : "");
                if (GlobalValues.managewinIsOpen)
                {
                    GlobalValues.manageWin.StartTopTimer();
                }
            }
            else
            {
                if (GlobalValues.paywinIsOpen)
                {
                    GlobalValues.payWin.TopmostTimer.Stop();
                }
                openManageWin(hotKeyWindow, "glqh".Equals(sName) ? "" : sName);
                if (GlobalValues.paywinIsOpen)
                {
                    GlobalValues.payWin.StartTopTimer();
                }
            }
            if (bHooked)
            {
                KeyboardEventHook.HookStart();
            }
        }
    }
}
