namespace Melrilix.Resources.Messages
{
  /// <summary>Texts of DuplicateThrowHelper.</summary>
  static internal class DuplicateMsgThrowHelper
  {
    public const string NullOrEmptyFormatString = "An error occurred, but its message format was null or empty.";
  }
}

namespace Melrilix.Resources.Exceptions
{
  /// <summary>Exception texts shared by the library; {0} is the parameter name.</summary>
  static internal class DuplicateExCommon
  {
    public const string StringNullOrEmpty = "The string {0} cannot be null or empty.";
  }

  /// <summary>Exception texts of NativeResourceManager; {0} is the parameter, {1} its value.</summary>
  static internal class ExNativeResourceManager
  {
    public const string IconSizeMustBeInRange = "The icon size {0} must be between 0 and 1024; {1} is out of range.";
  }

  /// <summary>Exception texts of WindowAttachedProperties.</summary>
  static internal class ExWindowAttachedProperties
  {
    public const string NotAWindow = "The title bar mode can only be set on a Window.";
    public const string WindowNotInitialized = "The window has no handle yet; its title bar can be changed once it is initialized.";
    public const string UnsupportedTitleBarMode = "The title bar mode {0} is not supported.";
  }
}
