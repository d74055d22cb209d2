using System.Diagnostics.CodeAnalysis;

namespace Melrilix.Windows
{
  /// <summary>
  /// Defines the Titlebar mode.
  /// </summary>
  public enum TitleBarMode
  {
    /// <summary>
    /// Use the default Titlebar.
    /// </summary>
    /// <remarks>
    /// Windows styles: -DLGMODALFRAME -NOSYSMENU
    /// </remarks>
    Normal = 0,

    /// <summary>
    /// Hide the app menu but keep the minimize, maximize and close buttons.
    /// </summary>
    /// <remarks>
    /// Windows styles: DLGMODALFRAME -NOSYSMENU
    /// </remarks>
    HideMenu = 1,

    /// <summary>
    /// Hide all titlebar items.
    /// </summary>
    /// <remarks>
    /// Windows styles: DLGMODALFRAME NOSYSMENU
    /// </remarks>
    HideAllButtons = 2
  }
}
