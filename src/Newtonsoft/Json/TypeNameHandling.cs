using System;

namespace Newtonsoft.Json
{
  // Summary:
  //     Specifies type name handling options for the
  [Flags]
  public enum TypeNameHandling
  {
    // Summary:
    //     Do not include the .NET type name when serializing types.
    None = 0,
    //
    // Summary:
    //     Include the .NET type name when serializing into a JSON object structure.
    Objects = 1,
    //
    // Summary:
    //     Include the .NET type name when serializing into a JSON array structure.
    Arrays = 2,
    /// <summary>
    /// Auto is 4 and lies outside All, which is Objects|Arrays = 3, so a test against All never
    /// matches Auto.
    /// </summary>
    Auto = 4,
    //
    // Summary:
    //     Always include the .NET type name when serializing.
    All = 3,
  }
}
