using System;

namespace Pelnevel.Console
{
	/// <summary>
	/// Marks a method as a console command, named after the method; the description is what "?"
	/// lists beside it. GConsoleCommands.AddCommandProvider registers the marked methods.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class GCommandAttribute : Attribute
	{
		public string description { get; private set; }

		public GCommandAttribute(string description)
		{
			this.description = description;
		}
	}
}
