using NorneFen.GDK;

namespace NorneFen.Event
{
	/// <summary>
	/// An event shown to the player in two steps: thrown (a notice that it happened) and opened
	/// later (its content). Templates are children of the event manager, named after their event.
	/// </summary>
	public abstract class PopupEvent : DataContainer
	{
		/// <summary>
		/// The character the event happened to.
		/// </summary>
		public Character owner;

		/// <summary>
		/// Whether the event shows once for its owner, however often it is thrown.
		/// </summary>
		public virtual bool showsOnce => false;

		/// <summary>
		/// Resets the event's data, its owner included.
		/// </summary>
		public virtual void Clear()
		{
			owner = null;
		}

		/// <summary>
		/// Throws the event for owner.
		/// </summary>
		public void Throw(Character owner)
		{
			this.owner = owner;
			OnThrowEvent();
		}

		/// <summary>
		/// Opens the event thrown before.
		/// </summary>
		public void Open()
		{
			OnOpenEvent();
		}

		protected virtual void OnThrowEvent()
		{
		}

		protected virtual void OnOpenEvent()
		{
		}
	}
}
