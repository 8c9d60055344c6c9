/*
 * Declares a named, observable menu whose IMenuItem entries can nest further through their own
 * subMenuItems.
 */
using System.Collections.Generic;

namespace NorneFen
{
    //============================================================
    public interface IMenu : IDataContainer
    {
        [DataObservable]
        string menuName { get; }
        List<IMenuItem> menuItems { get; }
	}
}
