namespace Newtonsoft.Json.ObservableSupport
{
  //
  // Summary:
  //     Represents the method that handles the PropertyChanging event.
  public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);
}
