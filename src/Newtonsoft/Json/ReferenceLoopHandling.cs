namespace Newtonsoft.Json
{
  // Summary:
  //     Specifies reference loop handling options for the
  public enum ReferenceLoopHandling
  {
    // Summary:
    //     Throw a Newtonsoft.Json.JsonSerializationException when a loop is encountered.
    Error = 0,
    //
    // Summary:
    //     Ignore loop references and do not serialize.
    Ignore = 1,
    //
    // Summary:
    //     Serialize loop references.
    Serialize = 2,
  }
}
