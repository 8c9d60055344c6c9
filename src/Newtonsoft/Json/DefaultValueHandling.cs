using System;

namespace Newtonsoft.Json
{
  // Summary:
  //     Specifies default value handling options for the
  [Flags]
  public enum DefaultValueHandling
  {
    // Summary:
    //     Include members where the member value is the same as the member's default value
    //     when serializing objects.
    Include = 0,
    //
    // Summary:
    //     Ignore members where the member value is the same as the member's default value
    //     when serializing objects so that is is not written to JSON.
    Ignore = 1,
    //
    // Summary:
    //     Members with a default value but no JSON will be set to their default value when
    //     deserializing.
    Populate = 2,
    //
    // Summary:
    //     Ignore members where the member value is the same as the member's default value
    //     when serializing objects and sets members to their default value when deserializing.
    IgnoreAndPopulate = 3,
  }
}
