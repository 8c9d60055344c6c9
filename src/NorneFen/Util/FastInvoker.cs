using System;
using System.Collections.Generic;
using System.Reflection;

namespace NorneFen.Util
{
	/// <summary>
	/// Calls a method by name, public or not and declared on the object's class or any base, with
	/// the lookup cached per class, name and argument count.
	/// </summary>
	public static class FastInvoker
	{
		private const BindingFlags kFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private struct Key : IEquatable<Key>
		{
			public Type type;
			public string methodName;
			public int argCount;

			public bool Equals(Key other)
			{
				return type == other.type && argCount == other.argCount && string.Equals(methodName, other.methodName, StringComparison.Ordinal);
			}

			public override bool Equals(object obj)
			{
				return obj is Key && Equals((Key)obj);
			}

			public override int GetHashCode()
			{
				return (type.GetHashCode() * 31 + methodName.GetHashCode()) * 31 + argCount;
			}
		}

		private static Dictionary<Key, MethodInfo> mMethods = new Dictionary<Key, MethodInfo>();

		/// <summary>
		/// The method of that name taking argCount parameters, searched from the most derived
		/// class up, so an override is found before what it overrides; null if there is none.
		/// </summary>
		private static MethodInfo GetMethod(Type type, string methodName, int argCount)
		{
			var key = new Key { type = type, methodName = methodName, argCount = argCount };
			MethodInfo method;
			lock (mMethods)
			{
				if (mMethods.TryGetValue(key, out method))
					return method;
			}

			for (Type t = type; t != null && method == null; t = t.BaseType)
			{
				MethodInfo[] methods = t.GetMethods(kFlags);
				for (int i = 0; i < methods.Length; ++i)
				{
					if (methods[i].Name == methodName && !methods[i].IsGenericMethodDefinition && methods[i].GetParameters().Length == argCount)
					{
						method = methods[i];
						break;
					}
				}
			}

			lock (mMethods)
			{
				mMethods[key] = method;
			}
			return method;
		}

		/// <summary>
		/// False when the object has no such method; exceptions of the method are passed on
		/// unwrapped.
		/// </summary>
		public static bool Invoke(object target, string methodName, object[] args)
		{
			if (target == null || string.IsNullOrEmpty(methodName))
				return false;

			MethodInfo method = GetMethod(target.GetType(), methodName, args == null ? 0 : args.Length);
			if (method == null)
				return false;

			try
			{
				method.Invoke(method.IsStatic ? null : target, args);
			}
			catch (TargetInvocationException exception)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
			}
			return true;
		}
	}
}
