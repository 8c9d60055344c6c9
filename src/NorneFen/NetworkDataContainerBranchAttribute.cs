/*
 * Tags a class or interface with a branch name, and finds that tag on a type by checking the type
 * first and then each of its interfaces, returning the first one found or null.
 */
using System;
using NorneFen.Reflection;

namespace NorneFen
{
    [AttributeUsage (AttributeTargets.Class | AttributeTargets.Interface)]
    public class NetworkDataContainerBranchAttribute : Attribute
    {
        public readonly string branchName;

        public NetworkDataContainerBranchAttribute(string branchName)
        {
            this.branchName = branchName;
        }

        public static NetworkDataContainerBranchAttribute GetAttribute(Type type)
        {
            object[] attrs = CacheUtil.GetCustomAttributes(type, typeof(NetworkDataContainerBranchAttribute), true);
            if (attrs.Length > 0)
            {
                return attrs[0] as NetworkDataContainerBranchAttribute;
            }

            // Interfaces are scanned in the order GetInterfaces returns them, so with several
            // tagged interfaces the first in that order decides.
            Type[] interfaces = type.GetInterfaces ();
            for (int i = 0; i < interfaces.Length; i++)
            {
                attrs = CacheUtil.GetCustomAttributes(interfaces[i], typeof(NetworkDataContainerBranchAttribute), true);
                if (attrs.Length > 0)
                {
                    return attrs[0] as NetworkDataContainerBranchAttribute;
                }
            }

            return null;
        }
    }
}
