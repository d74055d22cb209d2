namespace Melrilix.Windows
{
  /// <summary>Win32 window message ids.</summary>
  public enum WindowsMessage : uint
  {
    WM_KEYDOWN = 0x0100,
    WM_NCLBUTTONDOWN = 0x00A1,
    WM_LBUTTONDOWN = 0x0201,
    WM_MOUSEWHEEL = 0x020A
  }

  /// <summary>Win32 values that go with messages: PeekMessage options and hit-test codes.</summary>
  public enum WindowsMessageEx : uint
  {
    PM_NOREMOVE = 0,
    PM_REMOVE = 1,
    HTVSCROLL = 7,
    HTHSCROLL = 6
  }
}
