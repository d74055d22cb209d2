using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Melrilix.PInvoke;
using Melrilix.Resources.Exceptions;

namespace Melrilix.Resources
{
  /// <summary>
  ///   Access native resources.
  /// </summary>
  public static class NativeResourceManager
  {
    #region icon loading

    /// <summary>
    ///   Loads and renders an icon resource from a native library.
    /// </summary>
    /// <param name="libraryName">The native library DLL.</param>
    /// <param name="resourceId">The icon ID.</param>
    /// <returns>A <see cref="BitmapSource" /> representing the icon.</returns>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Defers to a method that does validation.")]
    static public BitmapSource LoadIcon(string libraryName, ushort resourceId)
    {
      // This overload always asks for a 32 by 32 icon.
      return LoadIcon(libraryName, resourceId, 32, 32);
    }

    /// <summary>
    ///   Loads and renders an icon resource from a native library.
    /// </summary>
    /// <param name="libraryName">The native library DLL.</param>
    /// <param name="resourceId">The icon ID.</param>
    /// <param name="iconWidth">The required icon width</param>
    /// <param name="iconHeight">The required icon height</param>
    /// <returns>A <see cref="BitmapSource" /> representing the icon.</returns>
    static public BitmapSource LoadIcon(string libraryName, ushort resourceId, int iconWidth, int iconHeight)
    {
      if (string.IsNullOrEmpty(libraryName)) throw Melrilix.Resources.Exceptions.DuplicateThrowHelper.NewArgumentException("libraryName", DuplicateExCommon.StringNullOrEmpty);
      // Sizes from 0 to 1024 inclusive are accepted. With LR_DEFAULTCOLOR and no LR_DEFAULTSIZE,
      // LoadImage treats 0 as the resource's own width or height.
      if ((iconWidth < 0) || (iconWidth > 1024)) throw Melrilix.Resources.Exceptions.DuplicateThrowHelper.NewArgumentOutOfRange("iconWidth", iconWidth, ExNativeResourceManager.IconSizeMustBeInRange);
      if ((iconHeight < 0) || (iconHeight > 1024)) throw Melrilix.Resources.Exceptions.DuplicateThrowHelper.NewArgumentOutOfRange("iconHeight", iconHeight, ExNativeResourceManager.IconSizeMustBeInRange);

      // Both handles start as null so the finally block releases only what was actually acquired,
      // even if an early call throws.
      HandleRef moduleHandle = NativeMethods.NullRef;
      HandleRef iconHandle = NativeMethods.NullRef;
      try
      {
        // The library is mapped only as a data and resource image, so none of its code runs and
        // only its resources are reachable.
        moduleHandle = new HandleRef(libraryName, NativeMethods.LoadLibraryEx(libraryName, LL.LOAD_LIBRARY_AS_DATAFILE | LL.LOAD_LIBRARY_AS_IMAGE_RESOURCE));
        NativeMethods.ThrowExceptionIfFailed();
        iconHandle = new HandleRef(libraryName, NativeMethods.LoadImage(moduleHandle, resourceId, IMAGE.IMAGE_ICON, iconWidth, iconHeight, LR.LR_DEFAULTCOLOR));
        NativeMethods.ThrowExceptionIfFailed();

        // The icon handle is still valid here. It is destroyed only in the finally block, after
        // this conversion has run.
        return Imaging.CreateBitmapSourceFromHIcon(iconHandle.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
      }
      finally
      {
        // Resources are released in reverse order: the icon first, then the library it was loaded
        // from.
        if (iconHandle.Handle != IntPtr.Zero)
        {
          NativeMethods.DestroyIcon(iconHandle);
          // A cleanup failure is only asserted in debug builds. It never throws, so an exception
          // already propagating from the try block is not replaced.
          Debug.Assert(!NativeMethods.PInvokeFailed, string.Format(System.Globalization.CultureInfo.CurrentCulture, "DestroyIcon failed for {0} [{1:X}]", libraryName, (short)resourceId));
        }
        if (moduleHandle.Handle != IntPtr.Zero)
        {
          NativeMethods.FreeLibrary(moduleHandle);
          Debug.Assert(!NativeMethods.PInvokeFailed, string.Format(System.Globalization.CultureInfo.CurrentCulture, "FreeLibrary failed for {0} [{1:X}]", libraryName, (short)resourceId));
        }
      }
    }

    #endregion
  }
}
