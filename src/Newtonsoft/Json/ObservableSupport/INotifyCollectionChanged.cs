namespace Newtonsoft.Json.ObservableSupport
{
  //
  // Summary:
  //     Notifies listeners of dynamic changes, such as when items get added and removed
  //     or the whole list is refreshed.
  public interface INotifyCollectionChanged
  {
    //
    // Summary:
    //     Occurs when the collection changes.
    event NotifyCollectionChangedEventHandler CollectionChanged;
  }
}
