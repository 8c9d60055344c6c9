namespace Newtonsoft.Json
{
  // Summary:
  //     Specifies the member serialization options for the
  public enum MemberSerialization
  {
    // Summary:
    //     All public members are serialized by default. Members can be excluded using
    //     System.Newtonsoft.Json.JsonIgnoreAttribute or System.NonSerializedAttribute.
    //     This is the default member serialization mode.
    OptOut = 0,
    //
    // Summary:
    //     Only members must be marked with System.Newtonsoft.Json.JsonPropertyAttribute
    //     or System.Runtime.Serialization.DataMemberAttribute are serialized. This member
    //     serialization mode can also be set by marking the class with System.Runtime.Serialization.DataContractAttribute.
    OptIn = 1,
  }
}
