namespace Melrilix.Data
{
  /// <summary>
  /// Two parts of a text split at the first separator; Second is null when there is none.
  /// </summary>
  public sealed class StringPair
  {
    public StringPair(string first, string second)
    {
      First = first;
      Second = second;
    }

    public string First { get; }

    public string Second { get; }

    /// <summary>Splits at the first line break ("\r\n" or "\n").</summary>
    public static StringPair Split(string text)
    {
      if (text != null && text.Contains("\r\n")) return Split(text, "\r\n");
      return Split(text, "\n");
    }

    public static StringPair Split(string text, string separator)
    {
      int at = text == null ? -1 : text.IndexOf(separator, System.StringComparison.Ordinal);
      if (at < 0) return new StringPair(text, null);
      return new StringPair(text.Substring(0, at), text.Substring(at + separator.Length));
    }
  }
}
