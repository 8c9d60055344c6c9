/*
 * Input object whose manager is the InputManager3D singleton.
 */
namespace NorneFen
{
	public class InputObject3D : InputObjectBase
	{
		public override IInputManagerBase inputManager { get { return InputManager3D.instance; } }
	}
}
