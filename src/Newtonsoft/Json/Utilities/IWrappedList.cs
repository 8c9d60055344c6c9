/*
 * Non-generic list view that also exposes the list object it wraps.
 */
using System.Collections;

namespace Newtonsoft.Json.Utilities
{
  internal interface IWrappedList : IList, ICollection, IEnumerable
  {
    object UnderlyingList { get; }
  }
}
