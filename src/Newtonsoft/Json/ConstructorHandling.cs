using Newtonsoft.Json;

namespace Newtonsoft.Json
{
  // Summary:
  //     Specifies how constructors are used when initializing objects during deserialization by the
  public enum ConstructorHandling
  {
    // Summary:
    //     First attempt to use the public default constructor, then fall back to single
    //     paramatized constructor, then the non-public default constructor.
    Default = 0,
    //
    // Summary:
    //     Json.NET will use a non-public default constructor before falling back to a paramatized
    //     constructor.
    AllowNonPublicDefaultConstructor = 1,
  }
}
