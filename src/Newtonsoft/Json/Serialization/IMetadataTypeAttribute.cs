/*
 * Exposes a single read-only Type through MetadataClassType for implementing attribute types.
 */
using System;

namespace Newtonsoft.Json.Serialization
{
  internal interface IMetadataTypeAttribute
  {
    Type MetadataClassType { get; }
  }
}
