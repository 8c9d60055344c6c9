using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Pelnevel.Console
{
	/// <summary>
	/// The console's commands: the methods marked with [GCommand] of the providers added, static
	/// ones for a type and instance ones for an object. A command line is the command's name, in
	/// any case, then its arguments split at spaces; the overload with that many parameters runs,
	/// and what it returns is the line's result. "?" (or "help") lists the commands.
	/// </summary>
	public static class GConsoleCommands
	{
		private class Command
		{
			public string name;
			public string description;
			public MethodInfo method;
			public ParameterInfo[] parameters;
			/// <summary>The object an instance command runs on; null for a static one.</summary>
			public object target;
		}

		private static readonly List<Command> mCommands = new List<Command>();

		/// <summary>Adds the type's static commands.</summary>
		public static void AddCommandProvider(Type type)
		{
			AddCommands(type, BindingFlags.Static, null);
		}

		/// <summary>Adds the object's instance commands, which run on that object.</summary>
		public static void AddCommandProvider(object provider)
		{
			AddCommands(provider.GetType(), BindingFlags.Instance, provider);
		}

		/// <summary>
		/// A command of the same name and parameter count that was added before is replaced, so
		/// adding a provider again does not repeat its commands.
		/// </summary>
		private static void AddCommands(Type type, BindingFlags binding, object target)
		{
			foreach (MethodInfo method in type.GetMethods(binding | BindingFlags.Public | BindingFlags.NonPublic))
			{
				GCommandAttribute attribute = (GCommandAttribute)Attribute.GetCustomAttribute(method, typeof(GCommandAttribute));
				if (attribute == null)
				{
					continue;
				}

				Command command = new Command();
				command.name = method.Name;
				command.description = attribute.description;
				command.method = method;
				command.parameters = method.GetParameters();
				command.target = target;

				mCommands.RemoveAll(c => IsNamed(c, command.name) && c.parameters.Length == command.parameters.Length);
				mCommands.Add(command);
			}
		}

		/// <summary>
		/// Runs a command line and returns its result: what the command returned as text, empty
		/// for nothing, or a message that says why it could not run.
		/// </summary>
		public static string ExecuteCommand(string commandLine)
		{
			string[] words = (commandLine ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				return string.Empty;
			}

			// Instance commands leave with their object.
			mCommands.RemoveAll(IsOfDestroyedObject);

			string name = words[0];
			string[] arguments = words.Skip(1).ToArray();
			if (name == "?" || string.Equals(name, "help", StringComparison.OrdinalIgnoreCase))
			{
				return ListCommands();
			}

			List<Command> named = mCommands.Where(c => IsNamed(c, name)).ToList();
			if (named.Count == 0)
			{
				return string.Format("Unknown command '{0}'; type ? for the commands", name);
			}

			Command command = named.FirstOrDefault(c => c.parameters.Length == arguments.Length);
			if (command == null)
			{
				string counts = string.Join(" or ", named.Select(c => c.parameters.Length).OrderBy(n => n).Select(n => n.ToString()).ToArray());
				return string.Format("Command '{0}' takes {1} arguments, not {2}", named[0].name, counts, arguments.Length);
			}

			object[] values = new object[arguments.Length];
			for (int i = 0; i < arguments.Length; i++)
			{
				Type parameterType = command.parameters[i].ParameterType;
				try
				{
					values[i] = parameterType.IsEnum
						? Enum.Parse(parameterType, arguments[i], true)
						: Convert.ChangeType(arguments[i], parameterType, CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
					return string.Format("Command '{0}': '{1}' is not a {2}", command.name, arguments[i], parameterType.Name);
				}
			}

			object result;
			try
			{
				result = command.method.Invoke(command.target, values);
			}
			catch (TargetInvocationException e)
			{
				Exception cause = e.InnerException ?? e;
				return string.Format("Command '{0}' failed: {1}: {2}", command.name, cause.GetType().Name, cause.Message);
			}
			return result == null ? string.Empty : result.ToString();
		}

		private static bool IsNamed(Command command, string name)
		{
			return string.Equals(command.name, name, StringComparison.OrdinalIgnoreCase);
		}

		private static bool IsOfDestroyedObject(Command command)
		{
			// Unity's == tells a destroyed object from a live one.
			UnityEngine.Object unityObject = command.target as UnityEngine.Object;
			return !ReferenceEquals(unityObject, null) && unityObject == null;
		}

		/// <summary>One line a command: its name, its parameters and its description.</summary>
		private static string ListCommands()
		{
			StringBuilder list = new StringBuilder("Commands:");
			foreach (Command command in mCommands.OrderBy(c => c.name, StringComparer.OrdinalIgnoreCase).ThenBy(c => c.parameters.Length))
			{
				list.AppendLine();
				list.Append(command.name);
				foreach (ParameterInfo parameter in command.parameters)
				{
					list.AppendFormat(" <{0} {1}>", parameter.ParameterType.Name, parameter.Name);
				}
				list.Append(" - ").Append(command.description);
			}
			return list.ToString();
		}
	}
}
