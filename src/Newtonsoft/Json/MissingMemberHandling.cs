namespace Newtonsoft.Json
{
  // Summary:
  //     Specifies missing member handling options for the
  public enum MissingMemberHandling
  {
    // Summary:
    //     Ignore a missing member and do not attempt to deserialize it.
    Ignore = 0,
    //
    // Summary:
    //     Throw a Newtonsoft.Json.JsonSerializationException when a missing member is encountered
    //     during deserialization.
    Error = 1,
  }
}
