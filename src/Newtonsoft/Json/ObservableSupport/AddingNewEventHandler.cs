namespace Newtonsoft.Json.ObservableSupport
{
  //
  // Summary:
  //     Represents the method that handles an AddingNew event.
  public delegate void AddingNewEventHandler(object sender, AddingNewEventArgs e);
}
