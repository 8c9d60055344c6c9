namespace Newtonsoft.Json
{
  // Summary:
  //     Provides an interface to enable a class to return line and position information.
  public interface IJsonLineInfo
  {
    // Summary:
    //     Gets a value indicating whether the class can return line information.
    //
    // Returns:
    //     true if System.Newtonsoft.Json.IJsonLineInfo.LineNumber and System.Newtonsoft.Json.IJsonLineInfo.LinePosition
    //     can be provided; otherwise, false.
    bool HasLineInfo();

    //
    // Summary:
    //     Gets the current line number.
    //
    // Returns:
    //     The current line number or 0 if no line information is available (for example,
    //     System.Newtonsoft.Json.IJsonLineInfo.HasLineInfo returns false).
    int LineNumber { get; }

    //
    // Summary:
    //     Gets the current line position.
    //
    // Returns:
    //     The current line position or 0 if no line information is available (for example,
    //     System.Newtonsoft.Json.IJsonLineInfo.HasLineInfo returns false).
    int LinePosition { get; }
  }
}
