namespace Newtonsoft.Json.Schema
{
  //
  // Summary:
  //     Specifies undefined schema Id handling options for the
  public enum UndefinedSchemaIdHandling
  {
    //
    // Summary:
    //     Do not infer a schema Id.
    None = 0,
    //
    // Summary:
    //     Use the .NET type name as the schema Id.
    UseTypeName = 1,
    //
    // Summary:
    //     Use the assembly qualified .NET type name as the schema Id.
    UseAssemblyQualifiedName = 2,
  }
}
