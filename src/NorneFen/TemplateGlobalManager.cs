/*
 * Keeps one shared registry of template managers and their templates, so any code can find a
 * manager by network branch name or data type, a template by id, or an instance through its
 * branch. AddTemplateManager fills five collections in one pass and RemoveTemplateManager clears
 * the same entries, so the set, list and dictionaries stay in step only when both go through these
 * two methods. Type lookups try an exact key first, then scan for a base or derived type. The Find
 * methods go further and scan every loaded Manager object Unity knows of, whether registered or
 * not.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen
{
    public static class TemplateGlobalManager
    {
        //===================================
        // Dictionaries.
        //-----------------------------------
        private static Dictionary<Guid, ITemplateBase> mTemplateDict = new Dictionary<Guid, ITemplateBase>();
        /// <summary>
        /// Maps branch name to manager; only managers whose instance manager has a network branch
        /// appear here.
        /// </summary>
        private static Dictionary<string, ITemplateManager> mTemplateManagerDictBranch = new Dictionary<string, ITemplateManager>();
        /// <summary>
        /// Maps exact data type to manager; GetTemplateManager(Type) checks this before any scan.
        /// </summary>
        private static Dictionary<Type, ITemplateManager> mTemplateManagerDictType = new Dictionary<Type, ITemplateManager>();

        //===================================
        // List<>s
        //-----------------------------------
        private static HashSet<ITemplateManager> mTemplateManagerSet = new HashSet<ITemplateManager>();
        /// <summary>
        /// Keeps registration order; the fallback scan in GetTemplateManager(Type) walks it in this
        /// order, so earlier managers win.
        /// </summary>
        private static List<ITemplateManager> mTemplateManagerList = new List<ITemplateManager>();
        /// <summary>
        /// Holds the instance managers that had a network branch when their manager was added.
        /// </summary>
        private static List<ITemplateInstanceManagerBase> mNetworkInstanceManagerList = new List<ITemplateInstanceManagerBase>();
        /// <summary>
        /// Returns the live list rather than a copy, so callers see later registrations.
        /// </summary>
        public static List<ITemplateManager> templateManagerList
        {
            get { return mTemplateManagerList; }
        }
        public static List<ITemplateInstanceManagerBase> networkInstanceManagerList
        {
            get { return mNetworkInstanceManagerList; }
        }

        //===================================
        // Arrays.
        //-----------------------------------
        public static ITemplateManager[] allTemplateManagers
        {
            // ToArray gives a snapshot that later Add and Remove calls leave unchanged.
            get { return mTemplateManagerList.ToArray(); }
        }

        //===================================
        // Template.
        //-----------------------------------
        public static void AddTemplateManager(ITemplateManager manager)
        {
            // A repeat call for an already registered manager returns here, so registering twice
            // has no effect.
            if (mTemplateManagerSet.Contains(manager) == true) return;
            //-------------------------------
            mTemplateManagerSet.Add(manager);
            // Dictionary.Add throws if another manager already registered this data type; the
            // branch-name Add below throws the same way on a reused name.
            mTemplateManagerDictType.Add(manager.templateDataType, manager);
            mTemplateManagerList.Add(manager);
            var networkBranch = (manager.instanceManager == null) ? null : manager.instanceManager.networkBranch;
            if(networkBranch != null)
            {
                // Stamps the branch name onto the manager as it is registered.
                manager.networkBranchName = networkBranch.branchName;
                mTemplateManagerDictBranch.Add(networkBranch.branchName, manager);
            }
            if (manager.instanceManager != null && manager.instanceManager.networkBranch != null)
            {
                mNetworkInstanceManagerList.Add(manager.instanceManager);
            }
            // Null slots are skipped. On a duplicate id the earlier template stays and the new one
            // is only logged; e.g. if manager A added id X and manager B also holds X,
            // GetTemplate(X) keeps returning A's template.
            foreach (var template in manager.templateList)
            {
                if (template == null) continue;
                ITemplateBase oldTemp;
                if (mTemplateDict.TryGetValue(template.templateId, out oldTemp) == true)
                {
                    LogMon.LogError("TemplateGlobalManager.AddTemplateManager() error : Manager (" + manager.templateType + "), duplicate template, old (" + oldTemp.templateName + "), new (" + template.templateName + ") !!!");
                    continue;
                }
                mTemplateDict.Add(template.templateId, template);
            }
        }

        //===================================
        // Remove Template.
        //-----------------------------------
        public static void RemoveTemplateManager(ITemplateManager manager)
        {
            // Remove doubles as the membership test: for a manager that was never registered it
            // returns false, and nothing else is touched.
            if (mTemplateManagerSet.Remove(manager) == false) return;
            //-------------------------------
            mTemplateManagerDictType.Remove(manager.templateDataType);
            mTemplateManagerList.Remove(manager);
            var networkBranch = (manager.instanceManager == null) ? null : manager.instanceManager.networkBranch;
            if (networkBranch != null)
            {
                mTemplateManagerDictBranch.Remove(networkBranch.branchName);
            }
            if (manager.instanceManager != null)
            {
                // List.Remove just returns false when this instance manager was never listed, so
                // managers without a branch pass through without effect.
                mNetworkInstanceManagerList.Remove(manager.instanceManager);
            }
            // The manager's templates leave the id lookup with it; an id that another manager's
            // template holds stays.
            foreach (var template in manager.templateList)
            {
                ITemplateBase registered;
                if (template != null && mTemplateDict.TryGetValue(template.templateId, out registered) && registered == template)
                    mTemplateDict.Remove(template.templateId);
            }
        }

        //===================================
        // Find.
        //-----------------------------------
        public static ITemplateInstanceManagerBase GetTemplateInstanceManager(string branchName)
        {
            // Resolves through the branch dictionary, so only registered managers with a network
            // branch are found.
            var templateManager = GetTemplateManager(branchName);
            return (templateManager == null) ? null : templateManager.instanceManager;
        }
        public static ITemplateManager GetTemplateManager(string branchName)
        {
            // Dictionary lookups throw on a null key, so null is answered with null first.
            if (branchName == null) return null;
            ITemplateManager result;
            if (mTemplateManagerDictBranch.TryGetValue(branchName, out result) == true)
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Searches only the global id map; a template kept out of it as a duplicate is reachable
        /// only through the two-argument overload.
        /// </summary>
        public static ITemplateBase GetTemplate(Guid templateId)
        {
            ITemplateBase template;
            if (mTemplateDict.TryGetValue(templateId, out template) == false) return null;
            return template;
        }

        public static ITemplateBase GetTemplate(string branchName, Guid templateId)
        {
            var templateManager = GetTemplateManager(branchName);
            if (templateManager == null) return null;
            // Asks the manager itself, so this also finds templates that were kept out of the
            // global map as duplicates.
            return templateManager._GetTemplate(templateId);
        }

        public static ITemplateInstanceBase GetInstance(string branchName, Guid instanceId)
        {
            // Null when no registered manager has that branch.
            var instanceManager = GetTemplateInstanceManager(branchName);
            if (instanceManager == null) return null;
            return instanceManager._GetInstance(instanceId);
        }

        //===================================
        // Find.
        //-----------------------------------
        public static ITemplateManager GetTemplateManager(Type type)
        {
            if (type == null) return null;
            ITemplateManager result;
            if (mTemplateManagerDictType.TryGetValue(type, out result) == true)
            {
                return result;
            }
            // Fallback when no exact key matches: the first registered manager whose data type is
            // a base or subclass of the asked type wins. IsSubclassOf ignores interfaces, so
            // asking for Sword when only a Weapon manager is registered returns that manager,
            // while asking for an interface type returns null.
            for (int i = 0; i < mTemplateManagerList.Count; ++i)
            {
                result = mTemplateManagerList[i];
                if (type.IsSubclassOf(result.templateDataType) == true) return result;
                if (result.templateDataType.IsSubclassOf(type) == true) return result;
            }
            return null;
        }
        /// <summary>
        /// When the registry can answer, the result holds that one manager; otherwise it holds
        /// every matching loaded manager.
        /// </summary>
        public static List<ITemplateManager> FindTemplateManager(Type type)
        {
            List<ITemplateManager> resultList = new List<ITemplateManager>();
            //-------------------------------
            var templateManager = GetTemplateManager(type);
            if(templateManager != null)
            {
                resultList.Add(templateManager);
                return resultList;
            }

            // Resources.FindObjectsOfTypeAll also returns inactive objects and assets, so managers
            // that were never registered are found here. Objects that don't implement
            // ITemplateManager are skipped.
            UnityEngine.Object[] templateManagerArray = Resources.FindObjectsOfTypeAll(typeof(Manager));
            if (templateManagerArray == null) return resultList;

            for (int i = 0; i < templateManagerArray.Length; ++i)
            {
                // A null type reaches this scan because GetTemplateManager(null) returns null, and
                // then every loaded template manager is added.
                templateManager = templateManagerArray[i] as ITemplateManager;
                if (templateManager == null) continue;
                //-------------------------------
                if (type == null)
                {
                    resultList.Add(templateManager);
                }
                else if (templateManager.templateDataType == type)
                {
                    resultList.Add(templateManager);
                }
                else if (type.IsSubclassOf(templateManager.templateDataType) == true)
                {
                    resultList.Add(templateManager);
                }
                else if (templateManager.templateDataType.IsSubclassOf(type) == true)
                {
                    resultList.Add(templateManager);
                }
            }
            return resultList;
        }
        public static List<ITemplateInstanceManagerBase> FindInstanceManager(Type type)
        {
            List<ITemplateInstanceManagerBase> resultList = new List<ITemplateInstanceManagerBase>();

            // Unlike FindTemplateManager, this never consults the registry; every call scans the
            // loaded Manager objects.
            UnityEngine.Object[] templateManagerArray = Resources.FindObjectsOfTypeAll(typeof(Manager));
            if (templateManagerArray == null) return resultList;

            for (int i = 0; i < templateManagerArray.Length; ++i)
            {
                var templateManager = templateManagerArray[i] as ITemplateManager;
                if (templateManager == null) continue;
                //-------------------------------
                var instanceManager = templateManager.instanceManager;
                // Matching mixes two types: equality is tested against the template data type, but
                // the subclass tests use the instance type.
                if (instanceManager == null) continue;
                //-------------------------------
                if (type == null)
                {
                    resultList.Add(instanceManager);
                }
                else if (templateManager.templateDataType == type)
                {
                    resultList.Add(instanceManager);
                }
                else if (type.IsSubclassOf(instanceManager.instanceType) == true)
                {
                    resultList.Add(instanceManager);
                }
                else if (instanceManager.instanceType.IsSubclassOf(type) == true)
                {
                    resultList.Add(instanceManager);
                }
            }
            return resultList;
        }
    }
}
