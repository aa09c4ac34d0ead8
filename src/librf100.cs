using System;
using System.Runtime.InteropServices;

/// <summary>
/// Static P/Invoke declarations for the reader's native library; every entry point uses stdcall and
/// the DLL must be loadable from the process search path.
/// </summary>
public class librf100
{
    
    ///* Declaration of function in DLL *///
    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern void rf_about(byte[] about);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern void rf_version(byte[] version);

    /// <summary>
    /// Returns the handle every device call below takes; compare it with INVALID_HANDLE_VALUE
    /// before use, and pass it to rf_close when done.
    /// </summary>
    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern IntPtr rf_open(int index, short V_ID, short P_ID);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern bool rf_close(IntPtr devHandle);

    /// <summary>
    /// The same hwnd, IDs and delegate are passed to rf_UnregDevNotify. Keep the delegate
    /// referenced in a field while registered, because the marshaler does not keep it alive and a
    /// collected delegate makes the native callback jump into freed memory.
    /// </summary>
    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern void rf_RegDevNotify(IntPtr hwnd, short V_ID, short P_ID,NotifyCallBack func);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern void rf_UnregDevNotify(IntPtr hwnd, short V_ID, short P_ID, NotifyCallBack func);

    /// <summary>
    /// Functions returning byte report a status code from the driver, not data; results come back
    /// through the byte[] arguments.
    /// </summary>
    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_beep(IntPtr devHandle, Int16 msTime);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_ledon(IntPtr devHandle, byte led, Int16 msTime);

    /// <summary>
    /// The caller sizes uid and the other output buffers; the native side writes into them without
    /// knowing their managed length, so a short array can be overrun.
    /// </summary>
    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_rduid(IntPtr devHandle, byte[] uid);

    /// <summary>
    /// len is the byte count moved through dat, so dat needs at least len elements.
    /// </summary>
    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_eeprom_rd(IntPtr devHandle, Int32 addr, byte[] dat, Int32 len);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_eeprom_wr(IntPtr devHandle, Int32 addr, byte[] dat, Int32 len);

    ////******************************* 以下为 TypeA ********************************////
    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_ResetA(IntPtr devHandle);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_RequestA(IntPtr devHandle, byte req_code, byte[] pTagType);

    /// <summary>
    /// Takes no device handle; it only converts a page and block pair into the single addr byte
    /// that the read, write and value calls expect.
    /// </summary>
    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_M1AddrA(byte page, byte block);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_M1AnticollA(IntPtr devHandle, byte[] pSnr);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_M1SelectA(IntPtr devHandle, byte[] pSnr);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_M1HaltA(IntPtr devHandle);

    /// <summary>
    /// Authentication covers a whole page; call it after select and before touching any block in
    /// that page.
    /// </summary>
    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_M1AuthStateA(IntPtr devHandle, byte auth_mode, byte page, byte[] pKey, byte[] pSnr);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_M1ReadA(IntPtr devHandle, byte addr, byte[] pBuff);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_M1WriteA(IntPtr devHandle, byte addr, byte[] pBuff);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_M1WriteConfA(IntPtr devHandle, byte page, byte[] pPswA, byte[] pPswB, byte[] pConfig);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_M1ValueInitA(IntPtr devHandle, byte addr, byte[] pValue);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_M1ValueReadA(IntPtr devHandle, byte addr, byte[] pValue);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_M1ValueIncA(IntPtr devHandle, byte addr, byte[] pValue);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_M1ValueDecA(IntPtr devHandle, byte addr, byte[] pValue);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_M1ValueBakA(IntPtr devHandle, byte srcaddr, byte dstaddr);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_ULAnticollA(IntPtr devHandle, byte[] pSnr);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_ULSelectA(IntPtr devHandle, byte[] pSnr);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_ULReadA(IntPtr devHandle, byte addr, byte[] pBuff);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_ULWriteA(IntPtr devHandle, byte addr, byte[] pBuff);

    [DllImport("librf100.dll", CallingConvention = CallingConvention.StdCall)]
    public static extern byte rf_WriteSnrA(IntPtr devHandle, byte[] pSnr, byte[] pMfc);
    
    /// <summary>
    /// Attribute makes the function pointer handed to native code use stdcall, matching the
    /// imports.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void NotifyCallBack(UIntPtr wParam, UIntPtr lParam);

    /// <summary>
    /// Static but not readonly, so any code can reassign it and change what open failures are
    /// compared against.
    /// </summary>
    public static IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);//無効ハンドル
}
