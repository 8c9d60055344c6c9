namespace Newtonsoft.Json.Serialization
{
  //
  // Summary:
  //     Provides methods to get and set values.
  public interface IValueProvider
  {
    //
    // Summary:
    //     Sets the value.
    //
    // Parameters:
    //   target:
    //     The target to set the value on.
    //
    //   value:
    //     The value to set on the target.
    void SetValue(object target, object value);
    //
    // Summary:
    //     Gets the value.
    //
    // Parameters:
    //   target:
    //     The target to get the value from.
    //
    // Returns:
    //     The value.
    object GetValue(object target);
  }
}
