/*
 * Tags a class or interface with a packet type and packet op, and keeps a static registry of
 * branch names grouped under each type and op pair. AddBranchName builds the nested dictionaries
 * on demand and GetBranchNames reads them back. GetAttribute finds the tag on a type or, failing
 * that, on one of its interfaces.
 */
using System;
using System.Collections.Generic;
using NorneFen.Reflection;

namespace NorneFen
{
    [AttributeUsage (AttributeTargets.Class | AttributeTargets.Interface)]
    public class NetworkDataContainerAttribute : Attribute
    {
        public readonly byte packetType;
        public readonly byte packetOp;

        /// <summary>
        /// Registry keyed by packet type and then by packet op, shared by all callers; each list
        /// holds a branch name at most once.
        /// </summary>
        public static Dictionary<byte, Dictionary<byte, List<string>>> branches = new Dictionary<byte, Dictionary<byte, List<string>>>();

        /// <summary>
        /// A packet type given alone means packet op 0.
        /// </summary>
        public NetworkDataContainerAttribute(byte packetType) : this(packetType, 0)
        {
        }

        public NetworkDataContainerAttribute(byte packetType, byte packetOp)
        {
            this.packetType = packetType;
            this.packetOp = packetOp;
        }

        public static void AddBranchName(byte packetType, byte packetOp, string branchName)
        {
            Dictionary<byte, List<string>> dic;
            if (!branches.TryGetValue(packetType, out dic))
            {
                dic = new Dictionary<byte, List<string>>();
                branches.Add (packetType, dic);
            }

            List<string> list;
            if (!dic.TryGetValue(packetOp, out list))
            {
                list = new List<string>();
                dic.Add(packetOp, list);
            }

            if (!list.Contains(branchName))
            {
                list.Add(branchName);
            }
        }

        public static List<string> GetBranchNames(byte packetType, byte packetOp)
        {
            Dictionary<byte, List<string>> dic;
            if (!branches.TryGetValue(packetType, out dic))
            {
                // A missing pair yields a fresh empty list that is not stored, so adding to it
                // registers nothing. A found list is the stored one, so changing it changes the
                // registry.
                return new List<string> ();
            }

            List<string> list;
            if (!dic.TryGetValue(packetOp, out list))
            {
                return new List<string> ();
            }

            return list;
        }

        public static NetworkDataContainerAttribute GetAttribute(Type type)
        {
            object[] attrs = CacheUtil.GetCustomAttributes(type, typeof(NetworkDataContainerAttribute), true);
            // The type's own attribute wins. Interfaces are checked only when the type has none,
            // and the first tagged interface decides.
            if (attrs.Length > 0)
            {
                return attrs[0] as NetworkDataContainerAttribute;
            }

            Type[] interfaces = type.GetInterfaces ();
            for (int i = 0; i < interfaces.Length; i++)
            {
                attrs = CacheUtil.GetCustomAttributes(interfaces[i], typeof(NetworkDataContainerAttribute), true);
                if (attrs.Length > 0)
                {
                    return attrs[0] as NetworkDataContainerAttribute;
                }
            }

            return null;
        }
    }
}
