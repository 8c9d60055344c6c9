namespace Newtonsoft.Json
{
  // Summary:
  //     Specifies how object creation is handled by the
  public enum ObjectCreationHandling
  {
    // Summary:
    //     Reuse existing objects, create new objects when needed.
    Auto = 0,
    //
    // Summary:
    //     Only reuse existing objects.
    Reuse = 1,
    //
    // Summary:
    //     Always create new objects.
    Replace = 2,
  }
}
