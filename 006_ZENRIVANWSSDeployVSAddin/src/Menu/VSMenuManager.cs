using System;
using System.Runtime.InteropServices;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.CommandBars;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using System.Windows.Forms;

namespace ZENRIVAN.WSSDeploy.VSAddin.Menu
{
    /// <summary>
    /// Callback invoked when a menu command is executed.
    /// </summary>
    public delegate void ExecuteDelegate();

    /// <summary>
    /// Service provider interface
    /// </summary>
    [ComImport]
    [Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleServiceProvider
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as an int instead of converting failures into
        /// exceptions.
        /// </summary>
        [PreserveSig]
        int QueryService(
            [In]ref Guid guidService, 
            [In]ref Guid riid, 
            [Out, MarshalAs(UnmanagedType.Interface)]out object obj);
    }

    /// <summary>
    /// Callback that reports a command's state (such as enabled or hidden) as vsCommandStatus
    /// flags.
    /// </summary>
    public delegate vsCommandStatus StatusDelegate();
}
