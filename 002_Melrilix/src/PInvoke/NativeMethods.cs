/*
 * Declares the Win32 flag enums and wraps the kernel32 and user32 imports the library uses:
 * loading a library as data or as an image resource, loading and destroying images, reading and
 * writing window styles, and positioning windows. Each public wrapper resets the thread's last
 * error before its call. A caller must therefore check PInvokeFailed or ThrowExceptionIfFailed
 * right after the wrapper, before another wrapper resets it. Window-style access chooses the
 * 32-bit or the pointer-sized export by process bitness.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Melrilix.PInvoke
{
  /// <summary>LoadLibraryEx flags.</summary>
  [Flags]
  public enum LL : uint
  {
    LOAD_LIBRARY_AS_DATAFILE = 0x00000002,
    LOAD_LIBRARY_AS_IMAGE_RESOURCE = 0x00000020
  }

  /// <summary>LoadImage image types.</summary>
  public enum IMAGE : uint
  {
    IMAGE_BITMAP = 0,
    IMAGE_ICON = 1,
    IMAGE_CURSOR = 2
  }

  /// <summary>LoadImage flags.</summary>
  [Flags]
  public enum LR : uint
  {
    LR_DEFAULTCOLOR = 0x00000000,
    LR_DEFAULTSIZE = 0x00000040
  }

  /// <summary>Window styles.</summary>
  [Flags]
  public enum WS : uint
  {
    WS_SYSMENU = 0x00080000
  }

  /// <summary>Extended window styles.</summary>
  [Flags]
  public enum WS_EX : uint
  {
    WS_EX_DLGMODALFRAME = 0x00000001
  }

  /// <summary>SetWindowPos flags.</summary>
  [Flags]
  public enum SWP : uint
  {
    SWP_NOSIZE = 0x0001,
    SWP_NOMOVE = 0x0002,
    SWP_NOZORDER = 0x0004,
    SWP_NOACTIVATE = 0x0010,
    SWP_FRAMECHANGED = 0x0020
  }

  /// <summary>
  /// The user32 and kernel32 calls of the library. Each call clears the thread's last error
  /// first, so PInvokeFailed and ThrowExceptionIfFailed tell about that call only.
  /// </summary>
  static internal class NativeMethods
  {
    /// <summary>
    /// These are the indexes of the style slot and the extended-style slot for GetWindowLong and
    /// SetWindowLong.
    /// </summary>
    private const int GWL_STYLE = -16;
    private const int GWL_EXSTYLE = -20;

    /// <summary>
    /// A HandleRef with no owning object and a zero handle, for arguments that take a null handle.
    /// </summary>
    static public readonly HandleRef NullRef = new HandleRef(null, IntPtr.Zero);

    [DllImport("kernel32.dll")]
    private static extern void SetLastError(int dwErrCode);

    /// <summary>
    /// This is the wide-character entry point; the hFile argument is reserved and the wrapper
    /// always passes zero.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "LoadLibraryExW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr LoadLibraryExW(string lpFileName, IntPtr hFile, LL dwFlags);

    [DllImport("kernel32.dll", EntryPoint = "FreeLibrary", SetLastError = true)]
    private static extern bool FreeLibraryW(HandleRef hModule);

    /// <summary>
    /// The name parameter is an IntPtr, so an integer resource id can be passed where a string
    /// pointer would otherwise go.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "LoadImageW", SetLastError = true)]
    private static extern IntPtr LoadImageW(HandleRef hinst, IntPtr name, IMAGE type, int cx, int cy, LR fuLoad);

    [DllImport("user32.dll", EntryPoint = "DestroyIcon", SetLastError = true)]
    private static extern bool DestroyIconW(HandleRef hIcon);

    [DllImport("user32.dll", EntryPoint = "GetWindowLong", SetLastError = true)]
    private static extern int GetWindowLong32(HandleRef hWnd, int nIndex);

    /// <summary>
    /// In 32-bit user32, GetWindowLongPtr and SetWindowLongPtr exist only as macros, not exports,
    /// so the wrappers below choose between them and the 32-bit functions by IntPtr.Size.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetWindowLongPtr", SetLastError = true)]
    private static extern IntPtr GetWindowLongPtr64(HandleRef hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "SetWindowLong", SetLastError = true)]
    private static extern int SetWindowLong32(HandleRef hWnd, int nIndex, int dwNewLong);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
    private static extern IntPtr SetWindowLongPtr64(HandleRef hWnd, int nIndex, IntPtr dwNewLong);

    [DllImport("user32.dll", EntryPoint = "SetWindowPos", SetLastError = true)]
    private static extern bool SetWindowPosW(HandleRef hWnd, HandleRef hWndInsertAfter, int x, int y, int cx, int cy, SWP uFlags);

    /// <summary>True when the last call set an error.</summary>
    static public bool PInvokeFailed => Marshal.GetLastWin32Error() != 0;

    /// <summary>Throws the Win32 error of the last call, if any.</summary>
    static public void ThrowExceptionIfFailed()
    {
      int error = Marshal.GetLastWin32Error();
      if (error != 0) throw new Win32Exception(error);
    }

    static public IntPtr LoadLibraryEx(string fileName, LL flags)
    {
      SetLastError(0);
      return LoadLibraryExW(fileName, IntPtr.Zero, flags);
    }

    static public bool FreeLibrary(HandleRef module)
    {
      SetLastError(0);
      return FreeLibraryW(module);
    }

    /// <summary>Loads the image whose integer resource id is resourceId.</summary>
    static public IntPtr LoadImage(HandleRef module, ushort resourceId, IMAGE type, int width, int height, LR flags)
    {
      SetLastError(0);
      // Puts the id in the low word of a pointer, as MAKEINTRESOURCE does, so LoadImage reads it
      // as an integer resource id rather than a name.
      return LoadImageW(module, new IntPtr(resourceId), type, width, height, flags);
    }

    static public bool DestroyIcon(HandleRef icon)
    {
      SetLastError(0);
      return DestroyIconW(icon);
    }

    private static IntPtr GetWindowLong(HandleRef window, int index)
    {
      SetLastError(0);
      // In a 64-bit process, IntPtr.Size is 8 and the pointer-sized export is used; otherwise the
      // 32-bit int is widened into an IntPtr.
      return IntPtr.Size == 8 ? GetWindowLongPtr64(window, index) : new IntPtr(GetWindowLong32(window, index));
    }

    private static void SetWindowLong(HandleRef window, int index, IntPtr value)
    {
      SetLastError(0);
      // The previous value the call returns is dropped, so callers learn of a failure only through
      // the last error.
      if (IntPtr.Size == 8) SetWindowLongPtr64(window, index, value);
      else SetWindowLong32(window, index, value.ToInt32());
    }

    /// <summary>
    /// Example: a style of 0x80000000 comes back as the int -2147483648 and widens to that negative
    /// IntPtr. ToInt64 followed by the uint cast keeps the low 32 bits, which gives 0x80000000
    /// again.
    /// </summary>
    static public WS GetWindowStyle(HandleRef window) => (WS)(uint)GetWindowLong(window, GWL_STYLE).ToInt64();

    static public WS_EX GetWindowExStyle(HandleRef window) => (WS_EX)(uint)GetWindowLong(window, GWL_EXSTYLE).ToInt64();

    /// <summary>
    /// The unchecked cast lets flags with the top bit set pass as a negative int, even in a checked
    /// build.
    /// </summary>
    static public void SetWindowStyle(HandleRef window, WS style) => SetWindowLong(window, GWL_STYLE, new IntPtr(unchecked((int)style)));

    static public void SetWindowExStyle(HandleRef window, WS_EX style) => SetWindowLong(window, GWL_EXSTYLE, new IntPtr(unchecked((int)style)));

    static public bool SetWindowPos(HandleRef window, HandleRef insertAfter, int x, int y, int width, int height, SWP flags)
    {
      SetLastError(0);
      return SetWindowPosW(window, insertAfter, x, y, width, height, flags);
    }
  }
}
