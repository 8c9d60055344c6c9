using System;

namespace Newtonsoft.Json
{
  // Summary:
  //     Specifies reference handling options for the
  [Flags]
  public enum PreserveReferencesHandling
  {
    // Summary:
    //     Do not preserve references when serializing types.
    None = 0,
    //
    // Summary:
    //     Preserve references when serializing into a JSON object structure.
    Objects = 1,
    //
    // Summary:
    //     Preserve references when serializing into a JSON array structure.
    Arrays = 2,
    //
    // Summary:
    //     Preserve references when serializing.
    All = 3,
  }
}
