/*
 * Empty DataContainer base with overridable Unity Awake and Update hooks.
 */
namespace NorneFen.GDK
{
	public class InputReceiverBase : DataContainer
	{
		protected virtual void Awake()
		{
		}

		protected virtual void Update()
		{
		}
	}
}
