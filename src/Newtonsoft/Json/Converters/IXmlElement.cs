/*
 * XML element node that can attach attribute nodes and resolve a namespace URI to its prefix.
 */
namespace Newtonsoft.Json.Converters
{
  internal interface IXmlElement : IXmlNode
  {
    void SetAttributeNode(IXmlNode attribute);
    string GetPrefixOfNamespace(string namespaceURI);
  }
}
