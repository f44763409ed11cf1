/*
 * P/Invoke bindings to the native virtuoseAPI library: one opens a context from an address passed
 * as an ANSI C string, and one closes that context.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

namespace XRTwin
{
public class VirtuoseAPI
{
    [DllImport("virtuoseAPI", EntryPoint = "virtOpen")]
    public static extern IntPtr VirtOpen([In][MarshalAs(UnmanagedType.LPStr)] string address);

    [DllImport("virtuoseAPI", EntryPoint = "virtClose")]
    public static extern int VirtClose(IntPtr ctx);
};
}
