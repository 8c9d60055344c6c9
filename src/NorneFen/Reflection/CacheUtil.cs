using System;
using System.Collections.Generic;
using System.Reflection;

namespace NorneFen.Reflection
{
	/// <summary>
	/// Reflection lookups kept once made, since members and their attributes never change while
	/// running.
	/// </summary>
	public static class CacheUtil
	{
		private struct AttributeKey : IEquatable<AttributeKey>
		{
			public MemberInfo member;
			public Type attributeType;
			public bool inherit;

			public bool Equals(AttributeKey other)
			{
				return member == other.member && attributeType == other.attributeType && inherit == other.inherit;
			}

			public override bool Equals(object obj)
			{
				return obj is AttributeKey && Equals((AttributeKey)obj);
			}

			public override int GetHashCode()
			{
				return (member.GetHashCode() * 31 + attributeType.GetHashCode()) * 2 + (inherit ? 1 : 0);
			}
		}

		private static Dictionary<AttributeKey, object[]> mAttributes = new Dictionary<AttributeKey, object[]>();

		/// <summary>
		/// The member's attributes of that type (a type, field or property), as
		/// MemberInfo.GetCustomAttributes gives them; the same array is returned on each call.
		/// </summary>
		public static object[] GetCustomAttributes(MemberInfo member, Type attributeType, bool inherit)
		{
			var key = new AttributeKey { member = member, attributeType = attributeType, inherit = inherit };
			object[] attributes;
			lock (mAttributes)
			{
				if (mAttributes.TryGetValue(key, out attributes))
					return attributes;
			}

			attributes = member.GetCustomAttributes(attributeType, inherit);

			lock (mAttributes)
			{
				mAttributes[key] = attributes;
			}
			return attributes;
		}
	}
}
