using System;

namespace Newtonsoft.Json.Converters
{
  //
  // Summary:
  //     Specifies the mode used to handle JSON date types.
  public enum JsonDateTimeSerializationMode
  {
    //
    // Summary:
    //     DateTimes will be converted to the local time zone.
    Local = 0,
    //
    // Summary:
    //     DateTimes will be converted to the UTC time zone.
    Utc = 1,
    //
    // Summary:
    //     The kind property of DateTimes will be unspecified.
    Unspecified = 2,
    //
    // Summary:
    //     DateTime time zones will be preserved.
    RoundtripKind = 3,
  }
}
