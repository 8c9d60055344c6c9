namespace NorneFen
{
    //============================================================
    /// <summary>
    /// Marker for an object whose public fields and properties the DataManager can read, observe
    /// and push to observers. It has no members of its own: the data binding is done by the
    /// extension methods of DataContainerExtension (UpdateData, CheckUpdateData,
    /// RegisterObserver...), so a class inside an implementor calls them as this.UpdateData(...).
    /// </summary>
    public interface IDataContainer
    {
    }
}
