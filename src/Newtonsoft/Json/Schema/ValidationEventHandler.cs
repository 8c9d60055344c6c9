namespace Newtonsoft.Json.Schema
{
  //
  // Summary:
  //     Represents the method that handles schema validation events.
  public delegate void ValidationEventHandler(object sender, ValidationEventArgs e);
}
