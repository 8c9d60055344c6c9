/*
 * Read-only Version plus settable Encoding and Standalone for an XML declaration node.
 */
using System;

namespace Newtonsoft.Json.Converters
{
  internal interface IXmlDeclaration : IXmlNode
  {
    string Version { get; }
    string Encoding { get; set; }
    string Standalone { get; set; }
  }
}
