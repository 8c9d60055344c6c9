namespace Newtonsoft.Json.ObservableSupport
{
  //
  // Summary:
  //     Represents the method that handles the CollectionChanged event.
  public delegate void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);
}
