using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// Windows Script Host 的 Shell 对象（WScript.Shell）接口，只声明用到的 CreateShortcut。
    /// 与 IWshShortcut 一样按 IDispatch 晚绑定，经 DispId 调用。
    /// </summary>
    [ComImport]
    [Guid("41904400-BE18-11D3-A28B-00104BD35090")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWshShell3
    {
        /// <summary>
        /// 创建（或打开）快捷方式对象，返回的对象可转换为 IWshShortcut
        /// </summary>
        [DispId(1002)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateShortcut([In, MarshalAs(UnmanagedType.BStr)] string PathLink);
    }

    /// <summary>
    /// new WshShell() 经 CoClass 创建 WScript.Shell 的 COM 对象
    /// </summary>
    [ComImport]
    [Guid("41904400-BE18-11D3-A28B-00104BD35090")]
    [CoClass(typeof(WshShellClass))]
    public interface WshShell : IWshShell3
    {
    }

    /// <summary>
    /// WScript.Shell 的 COM 类（CLSID 72C24DD5-D70A-438B-8A42-98424B88AFB8）
    /// </summary>
    [ComImport]
    [Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")]
    [ClassInterface(ClassInterfaceType.None)]
    public class WshShellClass : IWshShell3, WshShell
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1002)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object CreateShortcut([In, MarshalAs(UnmanagedType.BStr)] string PathLink);
    }
}
