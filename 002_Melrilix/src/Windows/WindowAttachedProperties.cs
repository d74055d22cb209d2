/*
 * Adds a title-bar mode to WPF windows as an attached property and applies it by changing the
 * native window styles. The change callback applies the styles at once if the window already has a
 * native handle. If it has none yet, it waits for SourceInitialized and applies them then.
 * UpdateTitleBar reads the style and extended style and adjusts two bits for the mode: the
 * dialog-modal-frame bit and the system-menu bit. It writes both back, then calls SetWindowPos so
 * the frame is redrawn. Each native call is followed by ThrowExceptionIfFailed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Melrilix.Resources.Exceptions;
using Melrilix.Windows;
using Melrilix.PInvoke;

namespace Melrilix.Windows
{
  /// <summary>
  ///   Attached properties of <see cref="System.Windows.Window" />.
  /// </summary>
  /// <remarks>
  ///   In .NET 3.5 <see cref="System.Windows.Window" /> does not have any of these properties. Some of them were included in .NET 4.0.
  /// </remarks>
  public static class WindowAttachedProperties
  {
    #region fields

    /// <summary>
    ///   The backing store for the <see cref="TitleBarMode" /> property.
    /// </summary>
    public static readonly DependencyProperty TitleBarModeProperty = DependencyProperty.RegisterAttached("TitleBarMode", typeof(TitleBarMode), typeof(WindowAttachedProperties), new FrameworkPropertyMetadata(TitleBarMode.Normal, OnTitleBarModePropertyChanged));

    #endregion

    #region type accessors

    #region TitleBarMode

    /// <summary>
    ///   Gets the titlebar mode.
    /// </summary>
    /// <param name="window">The <see cref="System.Windows.Window"/> to get the value from.</param>
    /// <remarks>
    ///   The default value is <see cref="TitleBarMode.Normal"/>.
    /// </remarks>
    [AttachedPropertyBrowsableForType(typeof(Window))]
    [DisplayName("Titlebar mode")]
    [Description("Gets or sets the Window's Titlebar mode.")]
    [Category("Melrilix")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Window is validated in DependencyPropertys' setter.")]
    public static TitleBarMode GetTitleBarMode(DependencyObject window)
    {
      // UpdateTitleBar also calls this getter, passing a Window it already holds.
      if (window == null) throw Melrilix.Resources.Exceptions.DuplicateThrowHelper.NewArgumentNull("window");
      return (TitleBarMode)window.GetValue(TitleBarModeProperty);
    }

    /// <summary>
    ///   Sets the titlebar mode
    /// </summary>
    /// <param name="window">The <see cref="System.Windows.Window"/> to get the value from.</param>
    /// <param name="value">The new <see cref="TitleBarMode"/> value.</param>
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Window is validated in DependencyPropertys' setter.")]
    public static void SetTitleBarMode(DependencyObject window, TitleBarMode value)
    {
      if (window == null) throw Melrilix.Resources.Exceptions.DuplicateThrowHelper.NewArgumentNull("window");
      // WPF runs OnTitleBarModePropertyChanged only when the effective value changes. Setting
      // Normal on a window that still has the default Normal therefore does nothing.
      window.SetValue(TitleBarModeProperty, value);
    }

    #endregion

    #endregion

    #region event handlers

    #region OnTitleBarModePropertyChanged

    static private void OnTitleBarModePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
    {
      // In the designer, no native window is changed.
      if (DesignerProperties.GetIsInDesignMode(source)) return;
      Window window = source as Window;

      // The property can be attached to any DependencyObject, but only a Window can be styled. Any
      // other object throws InvalidOperationException.
      if (window == null) throw Melrilix.Resources.Exceptions.DuplicateThrowHelper.NewInvalidOperation(ExWindowAttachedProperties.NotAWindow);
      IntPtr windowHandlePointer = new WindowInteropHelper(window).Handle;

      // The handle is zero until the window's native source exists, for example before it is first
      // shown.
      if (windowHandlePointer != IntPtr.Zero)
      {
        UpdateTitleBar(window);
      }
      else
      {
        // The styles are applied once the native window exists.
        window.SourceInitialized += Window_SourceInitialized;
      }
    }

    static private void Window_SourceInitialized(object sender, EventArgs e)
    {
      // The mode is read when the event fires, so changes made before initialization are all
      // picked up.
      UpdateTitleBar((Window)sender);
    }

    [SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity", Justification = "Set styles on all titlebar modes at once.")]
    static private void UpdateTitleBar(Window window)
    {
      HandleRef windowHandle = new HandleRef(window, new WindowInteropHelper(window).Handle);
      // Both the deferred path and the immediate path only reach here with a handle, so this check
      // guards direct misuse.
      if (windowHandle.Handle == IntPtr.Zero) throw Melrilix.Resources.Exceptions.DuplicateThrowHelper.NewInvalidOperation(ExWindowAttachedProperties.WindowNotInitialized);

      // Retrieve the styles
      WS windowStyle = NativeMethods.GetWindowStyle(windowHandle);
      NativeMethods.ThrowExceptionIfFailed();

      WS_EX windowExStyle = NativeMethods.GetWindowExStyle(windowHandle);
      NativeMethods.ThrowExceptionIfFailed();

      TitleBarMode titleBarMode = GetTitleBarMode(window);
      // Each case changes only the two bits the modes need and leaves all other style bits as
      // read.
      switch (titleBarMode)
      {
        // Normal clears the modal frame and keeps the system menu.
        case TitleBarMode.Normal:
          windowExStyle &= ~WS_EX.WS_EX_DLGMODALFRAME;
          windowStyle |= WS.WS_SYSMENU;

          break;

        // HideMenu sets the modal frame and keeps the system menu, which holds the minimize,
        // maximize and close buttons.
        case TitleBarMode.HideMenu:
          windowExStyle |= WS_EX.WS_EX_DLGMODALFRAME;
          windowStyle |= WS.WS_SYSMENU;

          break;

        // HideAllButtons also clears the system menu, which removes the caption buttons.
        case TitleBarMode.HideAllButtons:
          windowExStyle |= WS_EX.WS_EX_DLGMODALFRAME;
          windowStyle &= ~WS.WS_SYSMENU;

          break;

        default:
          // A value cast from an integer outside the three defined modes reaches this case. The
          // value goes into the message as {0}.
          throw Melrilix.Resources.Exceptions.DuplicateThrowHelper.NewNotImplemented(ExWindowAttachedProperties.UnsupportedTitleBarMode, titleBarMode);
      }

      // The style is written before the extended style. Both take effect only after the
      // SetWindowPos call below.
      NativeMethods.SetWindowStyle(windowHandle, windowStyle);
      NativeMethods.ThrowExceptionIfFailed();
      NativeMethods.SetWindowExStyle(windowHandle, windowExStyle);
      NativeMethods.ThrowExceptionIfFailed();
      // FRAMECHANGED makes Windows recompute and redraw the frame for the new styles. The other
      // flags keep position, size, Z order and activation as they are, so the zero coordinates are
      // ignored.
      const SWP flags = SWP.SWP_FRAMECHANGED | SWP.SWP_NOMOVE | SWP.SWP_NOSIZE | SWP.SWP_NOZORDER | SWP.SWP_NOACTIVATE;
      NativeMethods.SetWindowPos(windowHandle, NativeMethods.NullRef, 0, 0, 0, 0, flags);
      NativeMethods.ThrowExceptionIfFailed();
    }

    #endregion

    #endregion
  }
}
