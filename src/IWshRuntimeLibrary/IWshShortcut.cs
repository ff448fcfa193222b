/*
 * Declares, for COM interop, the members of the Windows Script Host shortcut object that the
 * program reads or writes: the link's full path, its arguments, target path, window style and
 * working directory, plus Save. Each accessor is bound to the COM object by its DispId rather than
 * by position, and string values cross the boundary as BSTRs. Property values set on the object
 * reach the shortcut file only through Save.
 */
namespace IWshRuntimeLibrary
{

    /// <summary>
    /// Late-bound declaration of the Windows Script Host shortcut interface: as an IDispatch
    /// interface every call goes through Invoke by its DispId, not by vtable slot, so only the
    /// members used need declaring. The GUID and DispIds must match the COM type exactly.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Reflection.DefaultMember("FullName")]
    [System.Runtime.InteropServices.Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    public interface IWshShortcut
    {
        /// <summary>
        /// DispId 0 is the COM default-member id, which matches DefaultMember("FullName") on the
        /// interface; only a getter is declared, so the path can be read but not assigned here.
        /// </summary>
        [System.Runtime.InteropServices.DispId(0)]
        string FullName
        {
            // InternalCall gives the accessor no managed body; the runtime forwards the call to
            // the COM object.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(0)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Arguments is declared with a getter and a setter, and each side marshals the string as a
        /// BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1000)]
        string Arguments
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1000)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            // [In] marshals the value into the call only, so nothing is copied back to the caller
            // after the set.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1000)]
            [param: System.Runtime.InteropServices.In]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// TargetPath uses DispId 1005; both accessors repeat that id so the get and the put reach
        /// the same COM property.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1005)]
        string TargetPath
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1005)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1005)]
            [param: System.Runtime.InteropServices.In]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// WindowStyle is a plain int, so it needs no MarshalAs attribute, unlike the string
        /// members.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1006)]
        int WindowStyle
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1006)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1006)]
            [param: System.Runtime.InteropServices.In]
            set;
        }

        /// <summary>
        /// WorkingDirectory follows the same BSTR get/set pattern as Arguments and TargetPath,
        /// under DispId 1007.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1007)]
        string WorkingDirectory
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1007)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispId(1007)]
            [param: System.Runtime.InteropServices.In]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Save takes no arguments and returns nothing; it is dispatched by DispId 2001 like the
        /// properties.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        [System.Runtime.InteropServices.DispId(2001)]
        void Save();
    }
}
