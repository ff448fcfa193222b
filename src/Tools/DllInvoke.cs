using System;
using System.Runtime.InteropServices;

namespace FenteVia.Tools
{
    /// <summary>
    /// 动态加载非托管dll，按函数名取委托
    /// </summary>
    public class DllInvoke
    {
        [DllImport("kernel32")]
        private static extern IntPtr LoadLibrary(string path);

        [DllImport("kernel32")]
        private static extern IntPtr GetProcAddress(IntPtr lib, string funcName);

        [DllImport("kernel32")]
        private static extern bool FreeLibrary(IntPtr lib);

        private IntPtr hLib;

        public DllInvoke(string DLLPath)
        {
            hLib = LoadLibrary(DLLPath);
        }

        ~DllInvoke()
        {
            FreeLibrary(hLib);
        }

        /// <summary>
        /// 将要执行的函数转换为委托
        /// </summary>
        public Delegate Invoke(string APIName, Type t)
        {
            IntPtr api = GetProcAddress(hLib, APIName);
            return Marshal.GetDelegateForFunctionPointer(api, t);
        }
    }
}
