namespace Newtonsoft.Json
{
  // Summary:
  //     Specifies null value handling options for the
  public enum NullValueHandling
  {
    // Summary:
    //     Include null values when serializing and deserializing objects.
    Include = 0,
    //
    // Summary:
    //     Ignore null values when serializing and deserializing objects.
    Ignore = 1,
  }
}
