namespace Newtonsoft.Json.ObservableSupport
{
  //
  // Summary:
  //     Describes the action that caused a Overload:System.Collections.Specialized.INotifyCollectionChanged.CollectionChanged
  //     event.
  public enum NotifyCollectionChangedAction
  {
    //
    // Summary:
    //     An item was added to the collection.
    Add = 0,
    //
    // Summary:
    //     An item was removed from the collection.
    Remove = 1,
    //
    // Summary:
    //     An item was replaced in the collection.
    Replace = 2,
    //
    // Summary:
    //     An item was moved within the collection.
    Move = 3,
    //
    // Summary:
    //     The contents of the collection changed dramatically.
    Reset = 4,
  }
}
