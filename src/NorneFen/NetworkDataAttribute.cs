/*
 * Marks a field or property with a byte parameter code, serialization options and a set of flags,
 * and answers whether the member matches a requested flag or list of flags.
 */
using System;
using System.Collections.Generic;
using NorneFen.Reflection;

namespace NorneFen
{
    [AttributeUsage (AttributeTargets.Field | AttributeTargets.Property)]
    public class NetworkDataAttribute : Attribute
    {
        public readonly byte parameterCode;
        public readonly bool isJson;
        public readonly bool appendCollection;
        public readonly bool allFlags;
        public readonly HashSet<string> flags;

        public NetworkDataAttribute(byte parameterCode, bool isJson = false, bool allFlags = false, bool appendCollection = false, params string[] flags)
        {
            // Repeated flags collapse to one entry in the set.
            this.flags = new HashSet<string> (flags);

            this.parameterCode = parameterCode;
            this.isJson = isJson;
            this.allFlags = allFlags;
            this.appendCollection = appendCollection;
        }

        public bool HasFlag(string flag)
        {
            // An empty flag matches only a member declared with no flags; any other flag must be
            // in the set.
            if (String.IsNullOrEmpty(flag) && flags.Count == 0)
            {
                return true;
            }

            return flags.Contains(flag);
        }

        public bool HasFlag(List<string> flagList)
        {
            // A null or empty request, or a member declared with allFlags, matches anything.
            // Otherwise one matching flag is enough, so flags {a} against the list [b, a] gives
            // true.
            if (flagList == null || flagList.Count == 0)
            {
                return true;
            }

            if (allFlags)
            {
                return true;
            }

            for (int i = 0; i < flagList.Count; i++)
            {
                if (HasFlag(flagList[i]))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
