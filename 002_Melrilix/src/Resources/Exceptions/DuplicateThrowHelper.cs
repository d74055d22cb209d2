/*
 * Builds the exception objects that callers then throw, and formats their messages so that
 * formatting can't throw in turn. SafeFormatMessage first tries string.Format with the current UI
 * culture. If that throws FormatException or ArgumentNullException, or gives an empty string,
 * FormatFallbackMessage builds a message from the raw format text followed by each non-null
 * argument. The argument and not-implemented factories go through this path, while NewArgumentNull
 * and NewInvalidOperation build their exceptions directly.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using Melrilix.Resources.Messages;

namespace Melrilix.Resources.Exceptions
{
  /// <summary>
  ///   Duplicate code in common exceptions.
  /// </summary>
  [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "namespace", Justification="Exceptions is good.")]
  static internal class DuplicateThrowHelper
  {
    #region methods

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "representing the error parameter's actual value.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "representing the error parameter's actual value.")]
    static public Exception NewArgumentException(string paramName, string format)
    {
      // The parameter name is the only format argument, so a format can refer to it as {0}.
      var message = SafeFormatMessage(format, paramName);
      return new ArgumentException(message, paramName);
    }

    static public Exception NewArgumentNull(string paramName)
    {
      return new ArgumentNullException(paramName);
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Formatted message can be null.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Parameter Name can be null.")]
    static public Exception NewArgumentOutOfRange(string paramName, object actualValue, string format)
    {
      // Here {0} is the parameter name and {1} is the actual value. The same value also goes to
      // the exception's ActualValue.
      var message = SafeFormatMessage(format, paramName, actualValue);
      return new ArgumentOutOfRangeException(paramName, actualValue, message);
    }

    static public Exception NewInvalidOperation(string message)
    {
      return new InvalidOperationException(message);
    }

    static public Exception NewNotImplemented(string format, params object[] args)
    {
      var message = SafeFormatMessage(format, args);
      return new NotImplementedException(message);
    }

    static public string SafeFormatMessage(string format, params object[] args)
    {
      try
      {
        // A null format throws ArgumentNullException. A format that uses a placeholder index past
        // the end of args throws FormatException. For example, "{0} must be {1}" with only "x"
        // throws, so the fallback is used.
        var message = string.Format(CultureInfo.CurrentUICulture, format, args);
        // An empty result, such as from an empty format, also falls through to the fallback, so
        // the message is never empty.
        if (!string.IsNullOrEmpty(message)) return message;
      }
      catch (FormatException) { /* ignored */ }
      catch (ArgumentNullException) { /* ignored */ }
      // Continuing the example, the fallback returns "{0} must be {1}" with "x" on the next line.
      return FormatFallbackMessage(format, args);
    }

    private static string FormatFallbackMessage(string format, params object[] args)
    {
      // A null or empty format is replaced with the stock text from DuplicateMsgThrowHelper, so
      // the builder always starts from some text.
      if (string.IsNullOrEmpty(format)) format = DuplicateMsgThrowHelper.NullOrEmptyFormatString;
      var sb = new StringBuilder(format);
      
      if (args != null)
      {
        // Null arguments are skipped. A null args array adds nothing, so the result is just the
        // format text.
        foreach (var arg in args.Where(arg => arg != null))
        {
          sb.Append(Environment.NewLine);
          sb.Append(arg);
        }
      }
      var message = sb.ToString();
      
      return message;
    }

    #endregion
  }
}
