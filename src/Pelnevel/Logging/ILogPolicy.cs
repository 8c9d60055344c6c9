/*
 * Maps a log sender to a class name string and a grouping object.
 */
namespace Pelnevel.Logging
{
	public interface ILogPolicy
	{
		string Classname(object sender);
		object GroupObject(object sender);
	}
}
