using System.ComponentModel;

namespace Newtonsoft.Json.ObservableSupport
{
  // Summary:
  //     Notifies clients that a property value is changing.
  public interface INotifyPropertyChanging
  {
    //
    // Summary:
    //     Occurs when a property value changing.
    event PropertyChangingEventHandler PropertyChanging;
  }
}
