using Newtonsoft.Json.Serialization;
using System;

namespace Newtonsoft.Json.Serialization
{
  // Summary:
  //     Used by System.Newtonsoft.Json.JsonSerializer to resolves a System.Newtonsoft.Json.Serialization.JsonContract
  //      for a given System.Type.
  public interface IContractResolver
  {
    // Summary:
    //     Resolves the contract for a given type.
    //
    // Parameters:
    //   type:
    //     The type to resolve a System.Newtonsoft.Json.Serialization.JsonContract for.
    //
    // Returns:
    //     The contract for a given System.Type.
    JsonContract ResolveContract(Type type);
  }
}
