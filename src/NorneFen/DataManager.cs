/*
 * Builds a reflection model of every type that implements IDataContainer, uses it to read and
 * write member values by dotted paths such as "stats.hp", and tells registered IDataObserver
 * instances when those values change. GetDataClass creates a DataClass on first request through
 * SetupDataClass. DataClass.Setup collects the type's own fields and properties as DataItem
 * entries, with SubClass entries for nested containers, then merges in base classes and
 * IDataContainer interfaces. Each registration is stored on every DataItem along its path, so a
 * change reported for any segment reaches the observer. An UpdateData call either notifies at once
 * or queues into a pending list, which LateUpdate flushes while no pause key is held. The manager
 * also keeps container replacements, named data converters, and network items grouped by packet
 * type and op.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

using UnityEngine;

using NorneFen.Reflection;

namespace NorneFen
{
	// ========================================

	public class DataManager : ManagerBase<DataManager>
	{
		/// <summary>
		/// Only members declared on the type itself are returned. Setup adds NonPublic to these
		/// flags. Inherited members therefore arrive only through SetupParentClass, which merges
		/// the base type's own DataClass.
		/// </summary>
		public static BindingFlags defaultBindingFlags = (BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);

		// ======================================== 

		public class DataClass
		{
			/// <summary>
			/// The type this DataClass describes. Setup assigns it first, and IsDerivedFrom, the
			/// recursion guards and every error message rely on it.
			/// </summary>
			public Type															dataType;
			/// <summary>
			/// True only while Setup is running; it is set at the start and cleared at the end.
			/// </summary>
			public bool															isSettingUp;

			/// <summary>
			/// Looked up only for types that implement INetworkDataContainer or IPacketData. When
			/// it is non-null, isNetworkClass is true and SetupDataClass files the class under its
			/// packet type and op.
			/// </summary>
			public NetworkDataContainerAttribute								networkData;
			/// <summary>
			/// When both attributes are present, the branch name is registered for the packet
			/// type/op pair during Setup.
			/// </summary>
			public NetworkDataContainerBranchAttribute							networkBranch;

			/// <summary>
			/// Built lazily. The first read of this, observableItemList, dataItemNames or
			/// observableItemNames runs MakeItemNames(), which fills all four together. Keys are
			/// dotted paths such as "stats.hp". Each value is the DataItems chain from this class's
			/// member down to the leaf member.
			/// </summary>
			public Dictionary<string, DataItems>								observableItems { get { if(mObservableItems == null) MakeItemNames(); return mObservableItems; } }
			private Dictionary<string, DataItems>								mObservableItems;
			[NonSerialized]
			private List<DataItems>												mObservableItemList;
			/// <summary>
			/// Holds the same DataItems objects as observableItems, in build order; UpdateData
			/// walks it for whole-container updates.
			/// </summary>
			public List<DataItems>												observableItemList { get { if(mObservableItemList == null) MakeItemNames(); return mObservableItemList; } }

			/// <summary>
			/// Holds direct members only, meaning the type's own members plus those merged from its
			/// bases and interfaces, keyed by plain member name. The dictionary and
			/// pureDataItemList are kept in step, and the list fixes the order in which names are
			/// built.
			/// </summary>
			public Dictionary<string, DataItem>									pureDataItems = new Dictionary<string, DataItem>();
			/// <summary>
			/// The observable subset of the pure items. It is filled at the end of Setup, after the
			/// parent items have been merged.
			/// </summary>
			public Dictionary<string, DataItem>									pureObservableItems = new Dictionary<string, DataItem>();
			public List<DataItem>												pureDataItemList = new List<DataItem>();
			public List<DataItem>												pureObservableItemList = new List<DataItem>();

			/// <summary>
			/// Keyed by the NetworkDataAttribute parameterCode. When a second, different item
			/// arrives with the same code, the code logs an error and leaves that item out of both
			/// collections.
			/// </summary>
			public List<DataItem>												networkDataItemList = new List<DataItem>();
			public Dictionary<byte, DataItem>									networkDataItemDict = new Dictionary<byte, DataItem>();

			public bool															isNetworkClass { get { return (networkData != null); } }

			private string[]													mDataItemNames;
			/// <summary>
			/// Every reachable member path, observable or not, e.g. "gold", "stats", "stats.hp".
			/// </summary>
			public string[]														dataItemNames { get { if(mDataItemNames == null) MakeItemNames(); return mDataItemNames; } }
			private string[]													mObservableItemNames;
			/// <summary>
			/// Observable paths only. A nested path appears only when both the SubClass member and
			/// the nested member are observable.
			/// </summary>
			public string[]														observableItemNames { get { if(mObservableItemNames == null) MakeItemNames(); return mObservableItemNames; } }

			private string[]													mDataItemPathes;
			/// <summary>
			/// The same names with '/' in place of '.', so "stats.hp" becomes "stats/hp". The array
			/// is computed once and cached.
			/// </summary>
			public string[]														dataItemPathes { get { if(mDataItemPathes == null) mDataItemPathes = MakePath(dataItemNames); return mDataItemPathes; } }
			private string[]													mObservableItemPathes;
			public string[]														observableItemPathes { get { if(mObservableItemPathes == null) mObservableItemPathes = MakePath(observableItemNames); return mObservableItemPathes; } }

			// ========================================

			public static bool ContainsType(List<Type> types, Type type)
			{
				// Returns true when the list holds the type itself or one of its subclasses.
				// MakeItemNames uses the list as a stack of the types on the current path, so a
				// nested class of a type already being expanded is not expanded again.
				for(int i = 0; i < types.Count; ++i)
				{
					Type checkType = types[i];
					if(checkType == type) return true;
					if(checkType.IsSubclassOf(type)) return true;
					if(type.IsSubclassOf(type)) return true;
				}
				return false;
			}

			public bool IsDerivedFrom(Type type)
			{
				// IsAssignableFrom also covers interfaces that dataType implements, not only base
				// classes.
				return (type == dataType || dataType.IsSubclassOf(type) || type.IsAssignableFrom(dataType));
			}

			/// <summary>
			/// Both enumerables yield boxed KeyValuePair&lt;string, DataItem&gt; entries and walk
			/// into nested classes depth first (see DataItemEnumerator.MoveNext).
			/// </summary>
			public IEnumerable GetEnumerable(bool onlyObservable)
			{
				if(onlyObservable) return new ObservableItemEnumerable(this);
				return new DataItemEnumerable(this);
			}

			/// <summary>
			/// Recursive name builder for nested classes. It returns names relative to this class.
			/// When dataItems is given, it also returns the DataItems chains for those names, with
			/// the caller's item still to be prepended.
			/// </summary>
			private string[] MakeItemNames(bool onlyObservable, List<Type> exceptions, Dictionary<string, DataItems> dataItems, int depth)
			{
				// The top-level MakeItemNames() starts nested calls at depth 2, and each level
				// adds 1. With maxDepth 3, a third level is listed but a fourth call (depth 4)
				// returns empty, so paths stop at three segments like "a.b.c".
				if(depth > ManagerBase<DataManager>.instance.maxDepth) return (new string[0]);

				List<string> itemNames = new List<string>();
				// The type is pushed for the duration of this call and removed again before
				// returning. Sibling members of the same type can therefore still each be
				// expanded.
				exceptions.Add(dataType);
				// The caller may pass the same dictionary twice, once for all items and once for
				// observable ones. Clearing here leaves only the last call's entries.
				if(dataItems != null) dataItems.Clear();
				List<DataItem> itemList = (onlyObservable) ? pureObservableItemList : pureDataItemList;
				for(int i = 0; i < itemList.Count; ++i)
				{
					DataItem item = itemList[i];
					string itemName = string.Intern(item.dataName);
					itemNames.Add(itemName);
					// Each chain starts as just the leaf item. Outer items are prepended on the
					// way back up through RS_Insert.
					if(dataItems != null) dataItems.Add(itemName, new DataItems(item));

					SubClass sub = item as SubClass;
					if(sub != null && !ContainsType(exceptions, sub.dataClass.dataType))
					{
						// When the caller wants names only, no sub-dictionary is created, which
						// saves building chains.
						Dictionary<string, DataItems> subItems = (dataItems == null) ? null : (new Dictionary<string, DataItems>());
						string[] subNames = sub.dataClass.MakeItemNames(onlyObservable, exceptions, subItems, (depth + 1));
						for(int j = 0; j < subNames.Length; ++j) itemNames.Add(string.Intern(itemName + "." + subNames[j]));

						if(dataItems != null)
						{
							foreach(KeyValuePair<string, DataItems> keyPair in subItems)
							{
								// RS_Insert puts the current item in front and rewrites the chain
								// name. For example, chain [hp] named "hp" under item "stats"
								// becomes [stats, hp] named "stats.hp", and the dictionary key
								// becomes "stats.hp" too.
								dataItems.Add(string.Intern(itemName + "." + keyPair.Key), keyPair.Value.RS_Insert(item));
							}
						}
					}
				}

				exceptions.Remove(dataType);
				return itemNames.ToArray();
			}

			/// <summary>
			/// Fills the two name arrays and the observable maps in one pass over the direct
			/// members. Every member goes into the data names. Observable members also get a
			/// one-item chain in the observable maps. For an observable SubClass, its observable
			/// nested chains are added with this item in front.
			/// </summary>
			private void MakeItemNames()
			{
				mObservableItems = new Dictionary<string, DataItems>();
				mObservableItemList = new List<DataItems>();

				List<string>													observableItemNameList = new List<string>();
				List<string>													dataItemNameList = new List<string>();
				List<Type>														exceptions = new List<Type>();
				exceptions.Add(dataType);

				for(int i = 0; i < pureDataItemList.Count; ++i)
				{
					DataItem item = pureDataItemList[i];
					string itemName = string.Intern(item.dataName);
					// Remains null unless the item is observable, which is why the observable
					// branch creates the chain.
					DataItems itemNodeList = null;

					dataItemNameList.Add(itemName);
					if(item.observable)
					{
						if(itemNodeList == null) itemNodeList = new DataItems(item);
						observableItemNameList.Add(itemName);
						mObservableItems.Add(itemName, itemNodeList);
						mObservableItemList.Add(itemNodeList);
					}

					SubClass sub = item as SubClass;
					if(sub != null && !ContainsType(exceptions, sub.dataClass.dataType))
					{
						Dictionary<string, DataItems> subItems = new Dictionary<string, DataItems>();
						// Lists all nested names. The subItems filled here are replaced by the
						// observable call below when the member is observable, and are not used
						// otherwise.
						string[] subNames = sub.dataClass.MakeItemNames(false, exceptions, subItems, 2);
						for(int j = 0; j < subNames.Length; ++j) dataItemNameList.Add(string.Intern(itemName + "." + subNames[j]));
						if(sub.observable)
						{
							// The second call clears subItems first (see the Clear in the
							// recursive overload). Only observable nested chains therefore reach
							// mObservableItems.
							subNames = sub.dataClass.MakeItemNames(true, exceptions, subItems, 2);
							for(int j = 0; j < subNames.Length; ++j) observableItemNameList.Add(string.Intern(itemName + "." + subNames[j]));

							foreach(KeyValuePair<string, DataItems> keyPair in subItems)
							{
								DataItems subItemNodeList = keyPair.Value.RS_Insert(item);
								mObservableItems.Add(string.Intern(itemName + "." + keyPair.Key), subItemNodeList);
								mObservableItemList.Add(subItemNodeList);
							}
						}
					}
				}

				// Undoes the push of the root type, so the list ends empty again.
				exceptions.Remove(dataType);

				mObservableItemNames = observableItemNameList.ToArray();
				mDataItemNames = dataItemNameList.ToArray();
			}

			/// <summary>
			/// Builds paths by replacing every '.' with '/' and interning the result, e.g. "a.b.c"
			/// becomes "a/b/c".
			/// </summary>
			private string[] MakePath(string[] names)
			{
				string[] pathes = new string[names.Length];
				for(int i = 0; i < names.Length; ++i) pathes[i] = string.Intern(names[i].Replace(".", "/"));
				return pathes;
			}

			/// <summary>
			/// The order of steps matters. Own fields and properties come first, then the
			/// SetupCustomData hook, then base classes and interfaces. SetupParentClass adds only
			/// names that are not present yet, so own members take priority over inherited ones.
			/// Only after that are nested classes resolved and the observable lists built.
			/// </summary>
			public void Setup(Type classType)
			{
				dataType = classType;
				isSettingUp = true;

				// Setup Network
				if(typeof(INetworkDataContainer).IsAssignableFrom(dataType) ||
					typeof(NorneFen.Network.IPacketData).IsAssignableFrom(dataType))
				{
					// Looks up the container attributes on the class being set up.
					networkData = NetworkDataContainerAttribute.GetAttribute(classType);
					networkBranch = NetworkDataContainerBranchAttribute.GetAttribute(classType);

					if(networkData != null && networkBranch != null)
					{
						// Records the branch name for this packet type/op pair.
						NetworkDataContainerAttribute.AddBranchName(networkData.packetType, networkData.packetOp, networkBranch.branchName);
					}
				}
				
				// Setup Fields
				FieldInfo[] fields = classType.GetFields(defaultBindingFlags | BindingFlags.NonPublic);
				// Each declared field, public or not, is offered to AddDataItem, which may drop it
				// (see the play-mode and read-only checks there).
				for(int i = 0; i < fields.Length; ++i)
				{
					AddDataItem(string.Intern(fields[i].Name), fields[i], null);
				}

				// Setup Properties
				PropertyInfo[] properties = classType.GetProperties(defaultBindingFlags | BindingFlags.NonPublic);
				foreach(PropertyInfo propertyInfo in properties)
				{
					// Properties without a readable getter are skipped, and indexers are skipped
					// because their getters take parameters.
					if(!propertyInfo.CanRead || propertyInfo.GetGetMethod() == null) continue;
					if(propertyInfo.GetGetMethod().GetParameters().Length > 0) continue;
					AddDataItem(string.Intern(propertyInfo.Name), null, propertyInfo);
				}

				// Runs after the own members are collected, so a static SetupCustomData hook
				// receiving this DataClass can adjust or add items before the parents are merged.
				SetupCustomDataClass();

				// Climbs the base class chain for as long as each base still implements
				// IDataContainer. Each base's DataClass comes from GetDataClass, which sets it up
				// first if needed, and is then merged in.
				Type baseType = classType.BaseType;
				List<Type> baseTypeList = new List<Type>();
				while(baseType != null && baseType.GetInterface("IDataContainer") != null)
				{
					if(baseTypeList.Contains(baseType)) continue;
					baseTypeList.Add(baseType);

					SetupParentClass(baseType);

					baseType = baseType.BaseType;
				}
				// Interfaces are merged as well when they themselves extend IDataContainer. The
				// list stops an interface already handled from being merged twice.
				Type[] interfaces = classType.GetInterfaces();
				foreach(Type interfaceType in interfaces)
				{
					if(interfaceType.GetInterface("IDataContainer") != null)
					{
						if(baseTypeList.Contains(interfaceType)) continue;

						baseTypeList.Add(interfaceType);

						SetupParentClass(interfaceType);
					}
				}

				// Resolves nested classes after merging, so inherited SubClass items are covered
				// too. SetupDataClass registers a DataClass before calling Setup, so a member
				// whose type is this class, or one still being set up, gets that existing instance
				// instead of recursing forever.
				for(int i = 0; i < pureDataItemList.Count; ++i)
				{
					DataItem dataItem = pureDataItemList[i];
					string keyName = string.Intern(dataItem.dataName);

					// SubClass
					SubClass dataSub = dataItem as SubClass;
					if(dataSub != null)
					{
						dataSub.dataClass = instance.GetDataClass(dataSub.dataType);
					}

					// Observable
					if(dataItem.observable)
					{
						pureObservableItems.Add(string.Intern(keyName), dataItem);
						pureObservableItemList.Add(dataItem);
					}
				}

				isSettingUp = false;
			}

			/// <summary>
			/// Forces the lazy path maps to be built. SetupDataClasses calls it only after every
			/// class exists, so that each SubClass already has its dataClass.
			/// </summary>
			public void TouchClassItems()
			{
				if(mObservableItems == null) MakeItemNames();
			}

			/// <summary>
			/// Copies the parent's DataItem instances by reference, so merged items keep the parent
			/// as parentClass. For a name that already exists, the flags are combined: the existing
			/// item becomes observable if the parent's is, and takes the parent's network data if
			/// it has none of its own.
			/// </summary>
			private void SetupParentClass(Type parentType)
			{
				DataClass parentClass = instance.GetDataClass(parentType);
				
				// Setup DataItems
				for(int i = 0; i < parentClass.pureDataItemList.Count; ++i)
				{
					DataItem dataItem = parentClass.pureDataItemList[i];
					string keyName = string.Intern(dataItem.dataName);

					// dataItem
					DataItem exist = null;
					if(!pureDataItems.TryGetValue(keyName, out exist))
					{
						pureDataItems.Add(keyName, dataItem);
						pureDataItemList.Add(dataItem);
					}
					else
					{
						if(dataItem.observable) exist.observable = true;
						if(dataItem.isNetworkData && !exist.isNetworkData) exist.networkData = dataItem.networkData;
					}
				}

				for(int i = 0; i < parentClass.networkDataItemList.Count; ++i)
				{
					DataItem dataItem = parentClass.networkDataItemList[i];

					DataItem existItem = null;
					// Reaching the same parent item through two routes, such as a base class and
					// an interface, is allowed. Only a different item with the same code is
					// logged.
					if(networkDataItemDict.TryGetValue(dataItem.networkData.parameterCode, out existItem))
					{
						if(existItem != dataItem)
						{
							LogMon.LogError("DataClass.SetupParentClass() error : trying to add network item (" + dataItem.networkData.parameterCode + ", " + dataItem.parentClass.dataType + "." + dataItem.dataName + ") is already added (" + dataItem.networkData.parameterCode + ", " + existItem.parentClass.dataType + "." + existItem.dataName + ") !!!");
						}
					}
					else
					{
						networkDataItemDict.Add(dataItem.networkData.parameterCode, dataItem);
						networkDataItemList.Add(dataItem);
					}
				}
			}

			private void SetupCustomDataClass()
			{
				// GetMethod(string) finds a public method by that name. It is invoked with no
				// target, so it has to be static and take this DataClass as its single argument.
				MethodInfo method = dataType.GetMethod("SetupCustomData");
				if(method != null) method.Invoke(null, new object[] { this });
			}

			/// <summary>
			/// Members whose type implements IDataContainer become SubClass items. Their dataClass
			/// is filled in at the end of Setup.
			/// </summary>
			private DataItem NewDataItem(Type dataType)
			{
				DataItem dataItem = null;
				if(typeof(IDataContainer).IsAssignableFrom(dataType))
				{
					dataItem = new SubClass();
				}
				else
				{
					dataItem = new DataItem();
				}
				return dataItem;
			}
			
			/// <summary>
			/// Turns one field or property into a DataItem. Pass exactly one of fieldInfo or
			/// propertyInfo; with both null, the property branch dereferences null. The member is
			/// recorded along with its observable, network and JSON markings.
			/// </summary>
			public void AddDataItem(string dataName, FieldInfo fieldInfo, PropertyInfo propertyInfo)
			{
				Type itemType = null;
				object[] customAttribs = null;
				object[] networkAttribs = null;
				object[] jsonAttribs = null;

				object[] jsonPropertyAttribs = null;

				dataName = string.Intern(dataName);

				if(fieldInfo != null)
				{
					itemType = fieldInfo.FieldType;
				    customAttribs = CacheUtil.GetCustomAttributes(fieldInfo, typeof(DataObservableAttribute), true);
				    networkAttribs = CacheUtil.GetCustomAttributes(fieldInfo, typeof(NetworkDataAttribute), true);
				    jsonAttribs = CacheUtil.GetCustomAttributes(fieldInfo, typeof(JSONDataAttribute), true);
					jsonPropertyAttribs = CacheUtil.GetCustomAttributes(fieldInfo, typeof(Newtonsoft.Json.JsonPropertyAttribute), true);
				}
				else
				{
					itemType = propertyInfo.PropertyType;
				    customAttribs = CacheUtil.GetCustomAttributes(propertyInfo, typeof(DataObservableAttribute), true);
				    networkAttribs = CacheUtil.GetCustomAttributes(propertyInfo, typeof(NetworkDataAttribute), true);
				    jsonAttribs = CacheUtil.GetCustomAttributes(propertyInfo, typeof(JSONDataAttribute), true);
					jsonPropertyAttribs = CacheUtil.GetCustomAttributes(propertyInfo, typeof(Newtonsoft.Json.JsonPropertyAttribute), true);
				}
				
				// Only the presence of DataObservableAttribute matters for observable. For the
				// network and JSON attributes, only the first instance found is used.
				bool observable = (customAttribs.Length > 0);
				NetworkDataAttribute networkData = (networkAttribs.Length > 0) ? networkAttribs[0] as NetworkDataAttribute : null;
				JSONDataAttribute jsonData = (jsonAttribs.Length > 0) ? jsonAttribs[0] as JSONDataAttribute : null;

				Newtonsoft.Json.JsonPropertyAttribute jsonProperty = (jsonPropertyAttribs.Length > 0) ? jsonPropertyAttribs[0] as Newtonsoft.Json.JsonPropertyAttribute : null;

				bool isDataContainer = typeof(IDataContainer).IsAssignableFrom(itemType);
				bool isNeedNetwork = (networkData != null);
				bool isNeedJson = (jsonData != null);
				bool isNeedJsonProperty = (jsonProperty != null);
				
				// 플레이모드인 경우
				if(Application.isPlaying 
					&& !observable && !isNeedNetwork && !isNeedJson && !isNeedJsonProperty)
				{
					return;
				}

				// 읽기전용 프로퍼티인 경우는 무시
				// : 업데이트할 대상이 아니므로...
				if(isDataContainer == false && !isNeedJson && !isNeedJsonProperty
					&& propertyInfo != null && propertyInfo.CanWrite == false && !observable && !isNeedNetwork)
				{
					return;
				}

				// add data item
				DataItem dataItm = null;
				// A name can already exist here when SetupCustomData or a later call adds a member
				// under the same name.
				if(pureDataItems.TryGetValue(dataName, out dataItm))
				{
					// 이미 상속받았던 항목을 재정의하려는 경우 무시한다.
					if(dataItm.parentClass.dataType.IsInterface)
					{
						return;
					}

					// The old item is swapped for a fresh one in the same list slot, so build
					// order is kept. Nothing from the old item, such as tokenId, carries over.
					DataItem oldValue = dataItm;
					DataItem newValue = NewDataItem(itemType);
					pureDataItems[dataName] = newValue;
					pureDataItemList[pureDataItemList.IndexOf(oldValue)] = newValue;
					dataItm = newValue;
				}
				else
				{
					dataItm = NewDataItem(itemType);
					pureDataItems.Add(dataName, dataItm);
					pureDataItemList.Add(dataItm);
				}				
				// Every descriptive field is overwritten, including for a reused slot.
				dataItm.dataName = dataName;
				dataItm.dataType = itemType;
				dataItm.observable = observable;
				dataItm.networkData = networkData;
				dataItm.jsonData = jsonData;
				dataItm.jsonProperty = jsonProperty;
				dataItm.parentClass = this;
				// fieldInfo is assigned after propertyInfo. Both setters update memberInfo only
				// for a non-null value, so memberInfo ends up as whichever member was given.
				dataItm.fieldInfo = fieldInfo;
				dataItm.propertyInfo = propertyInfo;

				// Only marked items enter the network lists. On a duplicate code the item still
				// stays in pureDataItems and is logged.
				if(isNeedNetwork)
				{
					if(networkDataItemDict.ContainsKey(networkData.parameterCode))
					{
						LogMon.LogError("DataClass.AddDataItem() error : adding (" + dataItm.dataName + ") to data class (" + dataType + ") - duplicated parameter code (" + networkData.parameterCode + "," + networkDataItemDict[networkData.parameterCode].dataName + ") !!!");
					}
					else
					{
						networkDataItemList.Add(dataItm);
						networkDataItemDict.Add(networkData.parameterCode, dataItm);
					}
				}
			}

			/// <summary>
			/// Looks only in the observable path map, so a non-observable name logs an error and
			/// returns null. The chain walk returns null when any middle container is null.
			/// </summary>
			public object GetDataValue(IDataContainer dataContainer, string dataName)
			{
				DataItems dataNodeList = null;
				if(!observableItems.TryGetValue(dataName, out dataNodeList))
				{
					LogMon.LogError("DataClass.GetDataValue() error : can't find dataName(" + dataName + ") in dataClass(" + dataType + ") !!!");
					return null;
				}
				return dataNodeList.GetValue(ref dataContainer);
			}

			/// <summary>
			/// Same lookup as GetDataValue. The write happens only on the leaf owner reached
			/// through the chain (see DataItems.SetValue).
			/// </summary>
			public void SetDataValue(IDataContainer dataContainer, string dataName, object dataValue)
			{
				DataItems dataNodeList = null;
				if(!observableItems.TryGetValue(dataName, out dataNodeList))
				{
					LogMon.LogError("DataClass.SetDataValue() error : can't find dataName(" + dataName + ") in dataClass(" + dataType + ") !!!");
					return;
				}
				dataNodeList.SetValue(dataContainer, dataValue);
			}
		};

		// ======================================== 

		public class DataItem
		{
			/// <summary>
			/// Assigned by SetupDataClass from the running maxTokenId counter, starting at 1, for
			/// each DataClass that lists this item.
			/// </summary>
			public int															tokenId;
			public bool															observable;
			public JSONDataAttribute											jsonData;
			public Newtonsoft.Json.JsonPropertyAttribute						jsonProperty;

			public NetworkDataAttribute											networkData;

			public string														dataName;

			/// <summary>
			/// The DataClass whose Setup created the item. Items merged from a base class or
			/// interface keep that parent here.
			/// </summary>
			public DataClass													parentClass;
			public Type															dataType;
			/// <summary>
			/// Written only through the propertyInfo and fieldInfo setters, and never set back to
			/// null.
			/// </summary>
			public MemberInfo													memberInfo;

			private PropertyInfo												mPropertyInfo;
			public PropertyInfo													propertyInfo
			{
				get
				{
					return mPropertyInfo;
				}
				set
				{
					// Any exception is logged with the member and then thrown again to the caller.
					try
					{
						mPropertyInfo = value;
						if(mPropertyInfo != null) memberInfo = mPropertyInfo;
					}
					catch(Exception err)
					{
						LogMon.LogError(err.ToString());
						LogMon.LogError("DataItem.set_propertyInfo error : property (" + mPropertyInfo + ") !!!");
						throw err;
					}
				}
			}
			private FieldInfo													mFieldInfo;
			public FieldInfo													fieldInfo
			{
				get
				{
					return mFieldInfo;
				}
				set
				{
					try
					{
						mFieldInfo = value;
						if(mFieldInfo != null) memberInfo = mFieldInfo;
					}
					catch(Exception err)
					{
						LogMon.LogError(err.ToString());
						LogMon.LogError("DataItem.set_fieldInfo error : field (" + mFieldInfo + ") !!!");
						throw err;
					}
				}
			}

			/// <summary>
			/// True when either JSON marking is present.
			/// </summary>
			public bool isJson { get { return (jsonData != null || jsonProperty != null); } }
			public bool isNetworkData { get { return (networkData != null); } }

			// ======================================== 
			
			public virtual object GetValue(IDataContainer container)
			{
				if(container == null) return null;
				if(propertyInfo != null) return propertyInfo.GetValue(container, null);
				else if(fieldInfo != null) return fieldInfo.GetValue(container);
				return null;
			}
			/// <summary>
			/// Values whose runtime type is neither dataType nor assignable to it are converted
			/// with Converter.Convert first; a failed conversion throws. For example, an int given
			/// for a float member goes through the converter. Null is passed on unconverted. The
			/// method returns false only for a null container.
			/// </summary>
			public virtual bool SetValue(IDataContainer container, object value)
			{
				if(container == null) return false;

				if(value != null)
				{
					Type type = value.GetType();
					if(type != dataType && !type.IsSubclassOf(dataType) && !dataType.IsAssignableFrom(type))
					{
						if(!NorneFen.Util.Converter.Convert(value, dataType, ref value))
						{
							// Not Convertable !!!
							throw (new Exception("Can't Convert Data (" + type + "->" + dataType + ") !!!"));
						}
					}
				}

				// With neither member set, nothing is written but the method still returns true.
				if(propertyInfo != null) propertyInfo.SetValue(container, value, null);
				else if(fieldInfo != null) fieldInfo.SetValue(container, value);
				return true;
			}
		};

		// ======================================== 

		public class DataItems	: List<DataItem>
		{
			public string														itemName = string.Empty;

			// Constructor

			public DataItems()
			{
			}

			public DataItems(DataItem dataItem)
			{
				this.Add(dataItem);
			}

			// Property

			public DataItem pureDataItem { get { return (this.Count > 0) ? (this[this.Count - 1]) : null; } }

			// Factory

			public static DataItems MakeDataItems(DataClass dataClass, string dataName)
			{
				// Resolves a dotted name segment by segment against pureDataItems, switching to
				// the nested class after each SubClass. For example, "stats.hp" finds "stats" in
				// this class and then "hp" in the class of stats. Returns null and logs on the
				// first missing segment.
				DataItems dataItems = new DataItems();

				string[] names = dataName.Split('.');
				for(int i = 0; i < names.Length; ++i)
				{
					DataItem dataItem = null;
					if(!dataClass.pureDataItems.TryGetValue(names[i], out dataItem))
					{
						LogMon.LogError("DataItems.MakeDataItems() error : can't find DataItem (" + names[i] + ") in DataClass (" + dataClass.dataType + ") !!!");
						return null;
					}
					dataItems.Add(dataItem);

					SubClass subClass = dataItem as SubClass;
					if(subClass != null) dataClass = subClass.dataClass;
				}
				return dataItems;
			}

			// public method

			public IDataContainer GetPureContainer(IDataContainer container)
			{
				// Follows every item except the leaf and returns the container that owns the leaf.
				// The result is null as soon as a step gives null or a value that is not an
				// IDataContainer.
				for(int i = 0; i < (this.Count - 1); ++i)
				{
					if(container == null) return null;
					container = this[i].GetValue(container) as IDataContainer;
				}
				return container;
			}

			/// <summary>
			/// Returns the container on which the given item is read along this path. For chain
			/// [stats, hp], passing stats gives rootContainer and passing hp gives the stats value.
			/// An item not on the path also gives the leaf's owner.
			/// </summary>
			public IDataContainer FindDataContainer(IDataContainer rootContainer, DataItem dataItem)
			{
				IDataContainer container = rootContainer;

				for(int i = 0; i < (this.Count - 1); ++i)
				{
					if(container == null) return null;
					if(this[i] == dataItem) return container;
					container = this[i].GetValue(container) as IDataContainer;
				}
				return container;
			}
			
			/// <summary>
			/// On return, container holds the leaf's owner, so callers learn where the value was
			/// read. It is left null if the walk stopped early.
			/// </summary>
			public object GetValue(ref IDataContainer container)
			{
				object subContainer = null;

				for(int i = 0; i < (this.Count - 1); ++i)
				{
					if(container == null) return null;
					subContainer = this[i].GetValue(container);
					container = subContainer as IDataContainer;
				}
				return pureDataItem.GetValue(container);
			}

			/// <summary>
			/// Only the leaf is written. Intermediate containers are just read to reach it.
			/// </summary>
			public bool SetValue(IDataContainer container, object value)
			{
				object subContainer = null;

				for(int i = 0; i < (this.Count - 1); ++i)
				{
					if(container == null) return false;
					subContainer = this[i].GetValue(container);
					container = subContainer as IDataContainer;
				}
				return pureDataItem.SetValue(container, value);
			}

			/// <summary>
			/// Hides List.Add so that itemName stays in step. Add(stats) followed by Add(hp) gives
			/// "stats.hp". Calls made through a List&lt;DataItem&gt; reference skip this update.
			/// </summary>
			public new void Add(DataItem dataItem)
			{
				base.Add(dataItem);
				if(this.Count == 1) itemName = string.Intern(dataItem.dataName);
				else itemName = string.Intern((new StringBuilder(itemName).Append(".").Append(dataItem.dataName)).ToString());
			}

			/// <summary>
			/// Prepends instead of appending. Inserting stats in front of [hp] gives "stats.hp".
			/// </summary>
			public new void Insert(DataItem dataItem)
			{
				base.Insert(0, dataItem);
				if(this.Count == 1) itemName = string.Intern(dataItem.dataName);
				else itemName = string.Intern((new StringBuilder(dataItem.dataName).Append(".").Append(itemName)).ToString());
			}

			/// <summary>
			/// Return this, so a chain can be built and stored in one expression.
			/// </summary>
			public DataItems RS_Add(DataItem dataItem)
			{
				this.Add(dataItem);
				return this;
			}

			public DataItems RS_Insert(DataItem dataItem)
			{
				this.Insert(dataItem);
				return this;
			}
		};

		// ======================================== 

		public class SubClass : DataItem
		{
			/// <summary>
			/// Filled at the end of DataClass.Setup through GetDataClass of the member's type.
			/// </summary>
			public DataClass	dataClass;
		};

		// ======================================== 

		public class DataItemEnumerator : System.Collections.IEnumerator
		{
			/// <summary>
			/// Walks a DataClass and its nested classes in pre-order, keeping one dictionary
			/// enumerator per nesting level on a stack.
			/// </summary>
			DataClass													mDataClass;
			bool														mObservable;

			Stack<System.Collections.IEnumerator>						mStack = new Stack<System.Collections.IEnumerator>();
			/// <summary>
			/// These hold the types of the nested classes entered so far. A type already on the
			/// current path is not entered again. The root type is not recorded, so a member of the
			/// root's own type is entered once.
			/// </summary>
			Stack<Type>													mExceptionStack = new Stack<Type>();
			HashSet<Type>												mExceptions = new HashSet<Type>();
			// The sub-class just returned, entered by the next MoveNext.
			SubClass													mSubClass;

			public DataItemEnumerator(DataClass dataClass, bool observable)
			{
				mDataClass = dataClass;
				mObservable = observable;

				mStack.Clear();
				mStack.Push((mObservable) ? mDataClass.pureObservableItems.GetEnumerator() : mDataClass.pureDataItems.GetEnumerator());
			}

			public string																fullName
			{
				get
				{
					string fullName = string.Empty;
					// Stack enumeration runs from the top. With the root level on "stats" and the
					// inner level on "hp", the result is "stats.hp".
					foreach(IEnumerator enumerator in mStack)
					{
						if(enumerator.Current == null) return (string.Empty);
						// The innermost level comes first, so each name goes in front.
						if(!string.IsNullOrEmpty(fullName)) fullName = "." + fullName;
						fullName = ((KeyValuePair<string, DataItem>)enumerator.Current).Value.dataName + fullName;
					}
					return (fullName);
				}
			}
			public string																fullPath
			{
				get
				{
					string fullPath = string.Empty;
					foreach(IEnumerator enumerator in mStack)
					{
						if(enumerator.Current == null) return (string.Empty);
						// The innermost level comes first, so each name goes in front.
						if(!string.IsNullOrEmpty(fullPath)) fullPath = "/" + fullPath;
						// Same as fullName but joined with '/', e.g. "stats/hp".
						fullPath = ((KeyValuePair<string, DataItem>)enumerator.Current).Value.dataName + fullPath;
					}
					return (fullPath);
				}
			}
			/// <summary>
			/// A boxed KeyValuePair&lt;string, DataItem&gt; from the innermost level, or null once
			/// the stack is empty.
			/// </summary>
			public object																Current
			{
				get
				{
					if(mStack.Count == 0) return null;
					return mStack.Peek().Current;
				}
			}
			public DataItem																dataItem
			{
				get
				{
					return ((KeyValuePair<string, DataItem>)this.Current).Value;
				}
			}
			
			/// <summary>
			/// Descent is deferred. When the previous step returned a SubClass, this call first
			/// pushes its enumerator, so a sub-class is yielded before its members. For a root
			/// holding {stats{hp, mp}, gold}, the order is stats, hp, mp, gold.
			/// </summary>
			public bool																	MoveNext()
			{
				if(mStack.Count == 0) return false;

				SubClass subClass = mSubClass;
				mSubClass = null;
				// Ignore for same type to avoid duplicated type
				if(subClass != null && !mExceptions.Contains(subClass.dataClass.dataType))
				{
					mStack.Push((mObservable) ? subClass.dataClass.pureObservableItems.GetEnumerator() : subClass.dataClass.pureDataItems.GetEnumerator());
					mExceptionStack.Push(subClass.dataClass.dataType);
					mExceptions.Add(subClass.dataClass.dataType);
				}

				IEnumerator enumerator = mStack.Peek();
				if(enumerator.MoveNext())
				{
					mSubClass = ((KeyValuePair<string, DataItem>)enumerator.Current).Value as SubClass;
					return true;
				}
				else if(mStack.Count == 1) return false;

				// An exhausted inner level is popped and its type released, then the parent level
				// continues. mSubClass is null here, so the recursive call does not push again.
				mStack.Pop();
				Type dataType = mExceptionStack.Pop();
				mExceptions.Remove(dataType);
				return MoveNext();
			}
			public void																	Reset()
			{
				// After Reset the stack is empty, so MoveNext returns false until a new enumerator
				// is made.
				mStack.Clear();
			}
		};

		// ======================================== 
		
		public class DataItemEnumerable : System.Collections.IEnumerable
		{
			private DataClass															mDataClass;
			
			public DataItemEnumerable(DataClass dataClass)
			{
				mDataClass = dataClass;
			}
			
			public System.Collections.IEnumerator GetEnumerator()
			{
				// Each GetEnumerator call starts a fresh walk over all pure items.
				return (new DataItemEnumerator(mDataClass, false));
			}
		};

		// ======================================== 

		public class ObservableItemEnumerable : System.Collections.IEnumerable
		{
			private DataClass															mDataClass;
			
			public ObservableItemEnumerable(DataClass dataClass)
			{
				mDataClass = dataClass;
			}
			
			public System.Collections.IEnumerator GetEnumerator()
			{
				// Same walk, limited at every level to the observable items.
				return (new DataItemEnumerator(mDataClass, true));
			}
		};

		// ========================================

		public bool																		updateDataImmediate = false;

		/// <summary>
		/// Limits how deep MakeItemNames expands nested classes; see the depth check there.
		/// </summary>
		public int																		maxDepth = 3;
		public bool																		setupClassesOnAwake = true;

		[NonSerialized]
		public int																		maxTokenId = 0;
		/// <summary>
		/// Chooses how GetDataItem and GetPureDataItem resolve names. When true, they use the
		/// prebuilt observable path map, so only observable paths resolve. When false, they walk
		/// pureDataItems one segment at a time, so any reachable member resolves.
		/// </summary>
		public bool																		useToken = true;

		/// <summary>
		/// One queued update. A null dataName means the whole container. hasValue tells a given
		/// value, which may itself be null, apart from re-reading the stored value.
		/// </summary>
		private struct PendingData
		{
			public PendingData(IDataContainer dataContainer, string dataName)
			{
				this.dataContainer = dataContainer;
				this.dataName = dataName;
				this.hasValue = false;
				this.dataValue = null;
			}

			public bool																	hasValue;
			public object																dataValue;

			public IDataContainer														dataContainer;
			public string																dataName;
		};
		/// <summary>
		/// Type-to-class cache. SetupDataClass writes it before running Setup, so recursive lookups
		/// during setup find the class being built.
		/// </summary>
		protected Dictionary<Type, DataClass>											mDataClasses = new Dictionary<Type, DataClass>();
		protected List<DataClass>														mDataClassList = new List<DataClass>();
		public List<DataClass>															dataClassList { get { return(mDataClassList); } }
		/// <summary>
		/// Maps token ids to items.
		/// </summary>
		protected Dictionary<int, DataItem>												mDataItems = new Dictionary<int, DataItem>();

		// ========================================

		[EditorButton("ClearForEditor", "", "", false, 0.0f, true, true)]
		public bool																		clearForEditor;

		/// <summary>
		/// For each DataItem, the registrations whose paths pass through it. A registration on
		/// "stats.hp" is listed under both stats and hp.
		/// </summary>
		protected Dictionary<DataItem, DataObserving>									mDataObserving = new Dictionary<DataItem, DataObserving>();
		/// <summary>
		/// The same registrations grouped per observer, used to unregister them.
		/// </summary>
		protected Dictionary<IDataObserver, DataObserverInfo>							mDataObservers = new Dictionary<IDataObserver, DataObserverInfo>();

		/// <summary>
		/// Maps a registered container to the container actually read in its place. The lookup is a
		/// single level and is not followed further.
		/// </summary>
		protected Dictionary<IDataContainer, IDataContainer>							mReplacements = new Dictionary<IDataContainer, IDataContainer>();

		// ========================================

		public class DataObservingItem
		{
			/// <summary>
			/// One registration. The same instance is shared by the DataObserving list of every
			/// item in its path and by the observer's DataObserverInfo.
			/// </summary>
			public IDataObserver														observer;
			public IDataContainer														container;
			public DataItems															dataItems;
			public string																dataName;

			public static DataObservingItem New()
			{
				// Pooled objects are reused, so every field is reset after taking one from the
				// pool.
				DataObservingItem observingItem = ObjectPoolManager.New<DataObservingItem>(int.MaxValue);
				observingItem.observer = null;
				observingItem.container = null;
				observingItem.dataItems = null;
				observingItem.dataName = null;
				return observingItem;
			}
			/// <summary>
			/// Returns the object to the pool. Callers remove it from the observing lists first, as
			/// UnregisterObserver does through RemoveItem.
			/// </summary>
			public void Dispose()
			{
				observer = null;
				container = null;
				dataItems = null;
				dataName = null;
				ObjectPoolManager.Return(this);
			}

			public object GetValue(out IDataContainer pureContainer)
			{
				// pureContainer ends as the owner of the leaf value.
				pureContainer = container;
				return dataItems.GetValue(ref pureContainer);
			}

			public override string ToString()
			{
				// Component observers are shown with their hierarchy path. Others are shown in red
				// rich text with their ToString.
				Component com = observer as Component;
				if(com)
				{
					return (string.Format("{0} : {1}", dataName, com.transform.GetHierarchyPath()));
				}
				return (string.Format("<color=#ff1111>{0} : {1}</color>", dataName, (observer == null) ? "null" : observer.ToString()));
			}

			/// <summary>
			/// Takes this registration out of the DataObserving entry of every item on its path. A
			/// missing entry is logged and the loop continues.
			/// </summary>
			public void RemoveItem(Dictionary<DataItem, DataObserving> observingDict, IDataObserver dataObserver)
			{
				for(int j = 0; j < dataItems.Count; ++j)
				{
					DataItem dataItem = dataItems[j];
					DataObserving dataObserving = null;
					if(!observingDict.TryGetValue(dataItem, out dataObserving))
					{
						LogMon.LogError("DataObservingItem.RemoveItem() error : cant' find observing data (" + UnityUtil.GetObjectDisplay(dataObserver) + ") !!!", dataObserver as Component);
					}
					else
					{
						dataObserving.RemoveItem(this);
					}
				}
			}
		};

		public class DataObserving
		{
			public DataItem																dataItem;
			public List<DataObservingItem>												items = new List<DataObservingItem>();

			public static DataObserving New()
			{
				DataObserving observing = ObjectPoolManager.New<DataObserving>(int.MaxValue);
				observing.dataItem = null;
				observing.items.Clear();
				return observing;
			}
			public void Dispose()
			{
				// Pooled registrations shared with DataObserverInfo are returned here as well.
				for(int i = 0; i < items.Count; ++i)
				{
					if(items[i] != null) ObjectPoolManager.Return(items[i]);
				}
				dataItem = null;
				items.Clear();

				ObjectPoolManager.Return(this);
			}

			/// <summary>
			/// Besides removing the given registration, this also drops entries whose container or
			/// observer is null and returns them to the pool. Returns true only if the given
			/// registration was found.
			/// </summary>
			public bool RemoveItem(DataObservingItem observingItem)
			{
				bool removed = false;
				for(int j = 0; j < items.Count; ++j)
				{
					DataObservingItem item = items[j];
					if(item.container == null || item.observer == null)
					{
						ObjectPoolManager.Return(item);
						items.RemoveAt(j--);
						continue;
					}
					else if(item == observingItem)
					{
						removed = true;
						items.RemoveAt(j--);
					}
				}
				return removed;
			}
		};

		public class DataObserverInfo
		{
			public IDataObserver														observer;
			public List<DataObservingItem>												items = new List<DataObservingItem>();

			public static DataObserverInfo New()
			{
				DataObserverInfo observerInfo = ObjectPoolManager.New<DataObserverInfo>(int.MaxValue);
				observerInfo.observer = null;
				observerInfo.items.Clear();
				return observerInfo;
			}
			public void Dispose()
			{
				for(int i = 0; i < items.Count; ++i)
				{
					if(items[i] != null) ObjectPoolManager.Return(items[i]);
				}
				observer = null;
				items.Clear();

				ObjectPoolManager.Return(this);
			}
		};
		
		/// <summary>
		/// Disposes all observer bookkeeping and empties the class, observing, replacement and
		/// network caches, so the next GetDataClass builds classes again.
		/// </summary>
		public void																		ClearForEditor()
		{
			foreach(KeyValuePair<IDataObserver, DataObserverInfo> keyPair in mDataObservers)
			{
				keyPair.Value.Dispose();
			}
			foreach(KeyValuePair<DataItem, DataObserving> keyPair in mDataObserving)
			{
				keyPair.Value.Dispose();
			}
			mDataClasses.Clear();
			mDataClassList.Clear();
			mDataObserving.Clear();
			mDataObservers.Clear();
			mReplacements.Clear();
			mNetworkClasses.Clear();
		}

		[EditorButton("RefreshStatistics", "", "", false, 0.0f, true, true)]
		public bool																		refreshStatistics;

		/// <summary>
		/// Reading observableItems builds the lazy path maps of every class it counts. The total is
		/// the number of observable paths.
		/// </summary>
		public void RefreshStatistics()
		{
			int totalCnt = 0;
			for(int i = 0; i < dataClassList.Count; ++i)
			{
				totalCnt += dataClassList[i].observableItems.Count;
			}

			StringBuilder													builder = new StringBuilder();
			builder.Append("DataManager.RefreshStatistics() : \n");
			builder.Append("DataClass : ").Append(dataClassList.Count).Append("\n");
			builder.Append("DataItems : ").Append(totalCnt);

			LogMon.Log(builder.ToString(), null);
		}

		// ========================================

		public bool																		pauseUpdateData { get { return (mPauseUpdateDataKeys.Count > 0); } }
		private HashSet<string>															mPauseUpdateDataKeys = new HashSet<string>();

		private List<PendingData>														mPendingDataList = new List<PendingData>();
		private HashSet<IDataContainer>													mOpenedDataContainers = new HashSet<IDataContainer>();

		[EditorButton("TogglePauseUpdate", "", "", false, 0.0f, true, true)]
		public bool																		togglePauseUpdate;
		public void TogglePauseUpdate()
		{
			// Resuming with an empty key clears every key, so the toggle fully unpauses.
			if(pauseUpdateData) ResumeUpdateData(string.Empty);
			else PauseUpdateData("TestPause");
		}

		public override void															OnPostAwake()
		{
			base.OnPostAwake();

			// Builds every container class in the assembly when the manager wakes, unless that is
			// turned off.
			if(setupClassesOnAwake) SetupAllDataClasses();
		}

		/// <summary>
		/// Flushes the queue once per frame when not paused. A null name updates the whole
		/// container, a stored value is sent as given, and otherwise the current value is read.
		/// Every call passes immediate, and because Count is read on each pass, entries added while
		/// flushing are handled in this same loop before Clear.
		/// </summary>
		protected virtual void															LateUpdate()
		{
			if(!pauseUpdateData && mPendingDataList.Count > 0)
			{
				for(int i = 0; i < mPendingDataList.Count; ++i)
				{
					if(mPendingDataList[i].dataContainer == null) continue;
					if(mPendingDataList[i].dataName == null) UpdateData(mPendingDataList[i].dataContainer, true);
					else if(mPendingDataList[i].hasValue) UpdateData(mPendingDataList[i].dataContainer.DataClass(), mPendingDataList[i].dataContainer, mPendingDataList[i].dataName, mPendingDataList[i].dataValue, true);
					else UpdateData(mPendingDataList[i].dataContainer.DataClass(), mPendingDataList[i].dataContainer, mPendingDataList[i].dataName, true);
				}
				mPendingDataList.Clear();
			}
		}

		public void																		PauseUpdateData(string pauseKey)
		{
			// Empty or null keys are ignored.
			if(string.IsNullOrEmpty(pauseKey)) return;
			if(!mPauseUpdateDataKeys.Contains(pauseKey)) mPauseUpdateDataKeys.Add(pauseKey);
		}
		public void																		ResumeUpdateData(string pauseKey)
		{
			// An empty or null key clears all keys; any other key removes just that one.
			if(string.IsNullOrEmpty(pauseKey)) mPauseUpdateDataKeys.Clear();
			else mPauseUpdateDataKeys.Remove(pauseKey);
		}

		public DataClass																GetDataClass(IDataContainer container)
		{
			// Uses the runtime type, so a subclass instance gets its own DataClass.
			return GetDataClass(container.GetType());
		}
		public DataClass																GetDataClass(Type containerType)
		{
			// Creates and caches the class on first request. A null type gives null.
			if(containerType == null) return null;

			DataClass dataClass = null;
			if(!mDataClasses.TryGetValue(containerType, out dataClass))
			{
				dataClass = SetupDataClass(containerType);
			}
			return dataClass;
		}
		public object																	GetDataValue(IDataContainer container, string dataName)
		{
			DataItem dataItem;
			return GetDataValue(ref container, dataName, out dataItem);
		}
		/// <summary>
		/// On return, container holds the owner of the leaf, after any replacement. The result is
		/// null when the path does not resolve or a middle value is null.
		/// </summary>
		public object																	GetDataValue(ref IDataContainer container, string dataName, out DataItem dataItem)
		{
			dataItem = null;
			if(container == null) return null;

			if(!GetDataItem(container.DataClass(), dataName, ref container, out dataItem) || container == null) return null;
			return dataItem.GetValue(container);
		}

		public bool																		GetDataItem(DataClass dataClass, string dataName, ref IDataContainer container, out DataItem dataItem)
		{
			// The replacement is applied before the path is walked.
			container = GetReplacedDataContainer(container);

			if(useToken)
			{
				DataItems dataItems = null;
				bool result = dataClass.observableItems.TryGetValue(dataName, out dataItems);
				if(result)
				{
					// Token mode: a single lookup of the full dotted path in the observable map,
					// then a walk to the leaf's owner.
					dataItem = dataItems.pureDataItem;
					container = dataItems.GetPureContainer(container);
				}
				else
				{
					dataItem = null;
				}
				return result;
			}
			else
			{
				// Non-token mode splits at the first '.'. "stats.hp" looks up "stats", reads its
				// value as the container, and recurses with "hp". Each level of recursion applies
				// the replacement again.
				int index = dataName.IndexOf(".");
				if(index == -1)
				{
					if(!dataClass.pureDataItems.TryGetValue(dataName, out dataItem)) return false;
					return true;
				}

				string subName = dataName.Substring(0, index);
				dataName = dataName.Substring(index + 1);
				if(!dataClass.pureDataItems.TryGetValue(subName, out dataItem))
				{
					LogMon.LogError("DataManager.GetDataItem() error : can't find subclass (" + subName + ") in DataClass (" + dataClass.dataType + ") !!!", container as UnityEngine.Object);
					return false;
				}
				SubClass subClass = dataItem as SubClass;
				if(subClass == null)
				{
					LogMon.LogError("DataManager.GetDataItem() error : DataItem (" + subName + ") in DataClass (" + dataClass.dataType + ") is not SubClass !!!", container as UnityEngine.Object);
					return false;
				}

				container = subClass.GetValue(container) as IDataContainer;
				return GetDataItem(subClass.dataClass, dataName, ref container, out dataItem);
			}
		}

		/// <summary>
		/// The same name resolution as GetDataItem, but without containers, so it needs only the
		/// class. Failures are not logged.
		/// </summary>
		public bool																		GetPureDataItem(DataClass dataClass, string dataName, ref DataItem dataItem)
		{
			if(useToken)
			{
				DataItems dataItems = null;
				bool result = dataClass.observableItems.TryGetValue(dataName, out dataItems);
				dataItem = (result) ? dataItems.pureDataItem : null;
				return result;
			}
			else
			{
				int index = dataName.IndexOf(".");
				if(index == -1)
				{
					if(!dataClass.pureDataItems.TryGetValue(dataName, out dataItem)) return false;
					return true;
				}

				string subName = dataName.Substring(0, index);
				dataName = dataName.Substring(index + 1);
				if(!dataClass.pureDataItems.TryGetValue(subName, out dataItem)) return false;
				SubClass subClass = dataItem as SubClass;
				if(subClass == null) return false;

				return GetPureDataItem(subClass.dataClass, dataName, ref dataItem);
			}
		}

		// ========================================

		public void																		SetupAllDataClasses()
		{
			// Only the assembly containing this code is scanned.
			SetupDataClasses(Assembly.GetExecutingAssembly());
		}

		private void																	SetupDataClasses(Assembly assembly)
		{
			Type[] types = assembly.GetTypes();
			List<DataClass> dataClassList = new List<DataClass>();
			for(int i = 0; i < types.Length; ++i)
			{
				Type type = types[i];
				if(typeof(IDataContainer).IsAssignableFrom(type))
				{
					// Generic container types are skipped.
					if(!type.IsGenericType)
					{
						// Setup DataClass
						DataClass dataClass = GetDataClass(type);
						if(dataClass != null)
						{
							dataClassList.Add(dataClass);
						}
					}
				}
			}

			// The path maps are built only after all classes exist, so that nested classes are
			// already linked.
			for(int i = 0; i < dataClassList.Count; ++i)
			{
				dataClassList[i].TouchClassItems();
			}
		}

		public DataClass																SetupDataClass(Type classType)
		{
			DataClass dataClass = new DataClass();
			// The class is stored before Setup runs (see mDataClasses). Calling this again for a
			// known type replaces the cached class, but the list still gains another entry.
			if(mDataClasses.ContainsKey(classType)) mDataClasses[classType] = dataClass;
			else mDataClasses.Add(classType, dataClass);
			mDataClassList.Add(dataClass);
			dataClass.Setup(classType);

			// Token
			foreach(KeyValuePair<string, DataItem> keyPair in dataClass.pureDataItems)
			{
				mDataItems.Add(++maxTokenId, keyPair.Value);
				keyPair.Value.tokenId = maxTokenId;
			}
			
			// Network
			if(dataClass.isNetworkClass)
			{
				SetupNetworkClass(dataClass);
			}

			return dataClass;
		}

		public DataObserving															CheckDataObserving(DataClass dataClass, string dataName)
		{
			return (CheckDataObserving(dataClass, dataName, false));
		}
		/// <summary>
		/// Resolves the name to its leaf DataItem and logs if it is missing. With autoAdd, a
		/// pooled, empty DataObserving entry is created when none exists yet.
		/// </summary>
		public DataObserving															CheckDataObserving(DataClass dataClass, string dataName, bool autoAdd)
		{
			DataItem dataItem = null;
			if(!GetPureDataItem(dataClass, dataName, ref dataItem))
			{
				LogMon.LogError("DataManager.CheckDataObserving() error : data '" + dataName + "' doesn't exist in container '" + dataClass.dataType + "' !!!");
				return null;
			}

			return CheckDataObserving(dataItem, autoAdd);
		}
		public DataObserving															CheckDataObserving(DataItem dataItem, bool autoAdd)
		{
			DataObserving dataObserving = null;
			if(!mDataObserving.TryGetValue(dataItem, out dataObserving))
			{
				if(!autoAdd) return null;
				dataObserving = DataObserving.New();
				dataObserving.dataItem = dataItem;
				mDataObserving.Add(dataItem, dataObserving);
			}
			return dataObserving;
		}

		/// <summary>
		/// Pushes fresh values to every registration on a member, across all containers. Each
		/// registration re-reads through its own container and name, so each observer gets the
		/// value of its own container. Entries with a null container or observer are removed from
		/// the list.
		/// </summary>
		public void																		RefreshData(Type containerType, string dataName)
		{
			DataClass dataClass = GetDataClass(containerType);
			if(dataClass == null)
			{
				LogMon.LogError("DataManager.RefreshData() error : class '" + containerType + "' is not IDataContainer !!!");
				return;
			}
			DataItem dataItem = null;
			if(!GetPureDataItem(dataClass, dataName, ref dataItem))
			{
				LogMon.LogError("DataManager.RefreshData() error : can't find '" + dataName + "' in class '" + containerType + "' !!!");
				return;
			}

			DataObserving dataObserving = CheckDataObserving(dataItem, false);
			if(dataObserving == null) return;

			for(int j = 0; j < dataObserving.items.Count; ++j)
			{
				DataObservingItem observingItem = dataObserving.items[j];
				if(observingItem.container == null || observingItem.observer == null)
				{
					dataObserving.items.RemoveAt(j--);
					continue;
				}

				IDataContainer container = observingItem.container;

				object dataValue = GetDataValue(container, observingItem.dataName);
				observingItem.observer.OnUpdateData(observingItem.container, observingItem.dataName, dataValue, (dataValue == null) ? null : dataValue.GetType());
			}
		}

		public void																		UpdateData(IDataContainer container, bool immediate = false)
		{
			if(container == null) return;
			UpdateData(container.DataClass(), container, immediate);
		}
		/// <summary>
		/// Queued as a whole-container entry unless it is immediate and not paused. Otherwise, for
		/// each observable path whose leaf has observers, the value is read through the chain and
		/// passed on with the leaf's owner, so only registrations reaching that owner are notified.
		/// </summary>
		public void																		UpdateData(DataClass dataClass, IDataContainer container, bool immediate = false)
		{
			immediate = immediate || updateDataImmediate;

			if(pauseUpdateData || !immediate)
			{
				AddPendingUpdateData(container, null);
				return;
			}

			for(int i = 0; i < dataClass.observableItemList.Count; ++i)
			{
				DataItems dataItems = dataClass.observableItemList[i];
				DataItem item = dataItems.pureDataItem;
				DataObserving dataObserving = CheckDataObserving(item, false);
				if(dataObserving == null) continue;

				IDataContainer pureContainer = container;
				object dataValue = dataItems.GetValue(ref pureContainer);
				_UpdateData(dataClass, pureContainer, dataObserving, dataValue);
			}
		}
		public void																		UpdateData(DataClass dataClass, IDataContainer container, string dataName, bool immediate = false)
		{
			_UpdateData(dataClass, container, dataName, immediate);
		}
		/// <summary>
		/// Resolves the observers first and returns quietly if there are none, before reading the
		/// current value.
		/// </summary>
		private void																	_UpdateData(DataClass dataClass, IDataContainer container, string dataName, bool immediate = false)
		{
			immediate = immediate || updateDataImmediate;

			if(pauseUpdateData || !immediate)
			{
				AddPendingUpdateData(container, dataName);
				return;
			}
			DataObserving dataObserving = CheckDataObserving(dataClass, dataName);
			if(dataObserving == null) return;

			object dataValue = GetDataValue(container, dataName);
			_UpdateData(dataClass, container, dataName, dataValue);
		}
		/// <summary>
		/// Delivers a value given by the caller instead of the stored one; it is queued with that
		/// value when deferred.
		/// </summary>
		public void																		UpdateData(DataClass dataClass, IDataContainer container, string dataName, object dataValue, bool immediate = false)
		{
			immediate = immediate || updateDataImmediate;

			if(pauseUpdateData || !immediate)
			{
				AddPendingUpdateData(container, dataName, true, dataValue);
				return;
			}

			_UpdateData(dataClass, container, dataName, dataValue);
		}
		/// <summary>
		/// Finds the leaf's owning container, which is what registrations are matched against, and
		/// then the observers of the leaf item.
		/// </summary>
		private void																	_UpdateData(DataClass dataClass, IDataContainer container, string dataName, object dataValue)
		{
			IDataContainer pureContainer = container;
			DataItem dataItem;
			if(!GetDataItem(dataClass, dataName, ref pureContainer, out dataItem))
			{
				LogMon.LogError("DataManager.UpdateData() error : can't find DataItem (" + dataName + "), DataClass (" + dataClass.dataType + "), pureContainer (" + pureContainer.GetObjectDisplay() + ") !!!", container as UnityEngine.Object);
				return;
			}

			DataObserving dataObserving = CheckDataObserving(dataClass, dataName);
			if(dataObserving == null) return;

			_UpdateData(dataClass, pureContainer, dataObserving, dataValue);
		}

		/// <summary>
		/// Each registration's own root, after replacement, is walked to where the changed item is
		/// read, and it matches only if that equals the changed container. When the registration's
		/// leaf is the changed item, the value is passed as is. Otherwise an intermediate member
		/// changed, and the full path is re-read. With an observer on "stats.hp", reassigning stats
		/// gives FindDataContainer(root, stats) == root, so root.stats.hp is read again.
		/// </summary>
		private void																	_UpdateData(DataClass dataClass, IDataContainer container, DataObserving dataObserving, object dataValue)
		{
			for(int j = 0; j < dataObserving.items.Count; ++j)
			{
				DataObservingItem observingItem = dataObserving.items[j];
				if(observingItem.container == null || observingItem.observer == null)
				{
					ObjectPoolManager.Return(observingItem);
					dataObserving.items.RemoveAt(j--);
					continue;
				}

				IDataContainer ownerContainer = GetReplacedDataContainer(observingItem.container);
				IDataContainer itemContainer = observingItem.dataItems.FindDataContainer(ownerContainer, dataObserving.dataItem);

				bool match = false;
				if(itemContainer != null && itemContainer == container)
				{
					match = true;
				}

				if(match)
				{
					if(observingItem.dataItems.pureDataItem == dataObserving.dataItem)
					{
						observingItem.observer.OnUpdateData(ownerContainer, observingItem.dataName, dataValue, (dataValue == null) ? null : dataValue.GetType());
					}
					else
					{
						IDataContainer container2 = ownerContainer;
						object dataValue2 = observingItem.dataItems.GetValue(ref container2);
						observingItem.observer.OnUpdateData(ownerContainer, observingItem.dataName, dataValue2, (dataValue2 == null) ? null : dataValue2.GetType());
					}
				}
			}
		}

		public void																		UpdateData(DataClass dataClass, IDataContainer container, string dataName, double fromValue, double toValue, float delay, float duration)
		{
			// Animates a numeric value from fromValue to toValue over duration seconds, after
			// waiting delay seconds.
			StartCoroutine(ProcessUpdateData(dataClass, container, dataName, fromValue, toValue, delay, duration));
		}
		private IEnumerator																ProcessUpdateData(DataClass dataClass, IDataContainer container, string dataName, double fromValue, double toValue, float delay, float duration)
		{
			if(delay != 0.0f) yield return UnityUtil.WaitForSeconds(delay);
			while(pauseUpdateData) yield return null;

			// The rate per second. For 0 to 10 over 2 seconds, it is 5 per second, and each frame
			// adds 5 × deltaTime.
			double gap = (toValue - fromValue) / (double)duration;
			double dataValue = fromValue;
			// These calls are not immediate, so unless updateDataImmediate is set, each value is
			// queued, and the pending entry keeps only the latest value for the name. Values are
			// sent as boxed doubles.
			UpdateData(dataClass, container, dataName, fromValue);
			while(duration > 0.0f)
			{
				yield return null;
				dataValue += gap * Time.deltaTime;
				UpdateData(dataClass, container, dataName, dataValue);
				duration -= Time.deltaTime;
			}
			// The last value sent is exactly toValue, whatever drift the per-frame steps gave.
			// With duration 0, the loop is skipped and only fromValue and toValue are sent.
			UpdateData(dataClass, container, dataName, toValue);
		}
		
		public void																		VerifyContainers(IDataContainer container, string dataName)
		{
		}

		// ======================================== 
		// Observer
		// ======================================== 

		public bool																		RegisterObserver(IDataContainer container, string dataName, IDataObserver dataObserver)
		{
			if(container == null) return false;

			DataObservingItem observingItem = DataObservingItem.New();
			observingItem.container = container;
			observingItem.dataName = dataName;
			observingItem.observer = dataObserver;
			if(!container.DataClass().observableItems.TryGetValue(dataName, out observingItem.dataItems))
			{
				observingItem.Dispose();
				LogMon.LogError("DataItems.RegisterObserver() error : can't find DataItem (" + dataName + ") in DataClass (" + container.DataClass().dataType + "), Observer (" + UnityUtil.GetObjectDisplay(dataObserver) + ") !!!", dataObserver as UnityEngine.Object);
				return false;
			}

			for(int j = 0; j < observingItem.dataItems.Count; ++j)
			{
				DataItem dataItem = observingItem.dataItems[j];

				DataObserving dataObserving = CheckDataObserving(dataItem, true);
				dataObserving.items.Add(observingItem);
			}

			// add to observer
			DataObserverInfo observerInfo;
			if(!mDataObservers.TryGetValue(dataObserver, out observerInfo))
			{
				observerInfo = DataObserverInfo.New();
				observerInfo.observer = dataObserver;
				mDataObservers.Add(dataObserver, observerInfo);
			}
			observerInfo.items.Add(observingItem);

			object value = GetDataValue(container, dataName);
			dataObserver.OnUpdateData(container, dataName, value, observingItem.dataItems.pureDataItem.dataType);
			return true;
		}

		/// <summary>
		/// With container or dataName null, every registration of the observer is removed.
		/// Otherwise only exact matches are removed. The observer's info is disposed once it holds
		/// nothing.
		/// </summary>
		public void																		UnregisterObserver(IDataContainer container, string dataName, IDataObserver dataObserver)
		{
			DataObserverInfo observerInfo;
			if(!mDataObservers.TryGetValue(dataObserver, out observerInfo)) return;

			for(int j = 0; j < observerInfo.items.Count; ++j)
			{
				DataObservingItem observingItem = observerInfo.items[j];
				if(container != null && dataName != null)
				{
					if(observingItem.container != container || observingItem.dataName != dataName || observingItem.observer != dataObserver)
					{
						continue;
					}
				}

				observingItem.RemoveItem(mDataObserving, dataObserver);

				observingItem.Dispose();
				observerInfo.items.RemoveAt(j--);
			}

			if(observerInfo.items.Count == 0)
			{
				observerInfo.Dispose();
				mDataObservers.Remove(dataObserver);
			}
		}

		public void																		UnregisterObserver(IDataObserver dataObserver)
		{
			UnregisterObserver(null, null, dataObserver);
		}

		public IDataContainer															GetReplacedDataContainer(IDataContainer container)
		{
			IDataContainer replace;
			// A container without an entry, or a null one, is returned unchanged.
			if(container != null && mReplacements.TryGetValue(container, out replace)) return (replace);
			return (container);
		}

        public void                                                                     ReplaceDataContainer(IDataContainer origin, IDataContainer replace)
        {
			// Registering again for the same origin overwrites the earlier replacement.
			if(mReplacements.ContainsKey(origin)) mReplacements[origin] = replace;
			else mReplacements.Add(origin, replace);
        }

		// ========================================

		private void																	AddPendingUpdateData(IDataContainer dataContainer, string dataName, bool hasValue = false, object dataValue = null)
		{
			// Keeps one queue entry per container/name pair, with the latest value given, or with
			// none when the stored value is to be read. An existing whole-container entry (null
			// name) already covers any single name queued without a value, so nothing is added.
			// With containers A and B, queuing (A,"hp") then (A,"hp") then (B,null) leaves two
			// entries.
			for(int i = 0; i < mPendingDataList.Count; ++i)
			{
				if(mPendingDataList[i].dataContainer != dataContainer) continue;
				if(mPendingDataList[i].dataName != null) if(!mPendingDataList[i].dataName.Equals(dataName, StringComparison.Ordinal)) continue;
				// A value given is delivered as is, so a whole-container entry does not absorb it.
				if(mPendingDataList[i].dataName == null && hasValue) continue;
				// A value queued before for the same name gives way to the latest, or to the stored
				// value when none is given.
				PendingData pending = mPendingDataList[i];
				pending.hasValue = hasValue;
				pending.dataValue = dataValue;
				mPendingDataList[i] = pending;
				return;
			}
			PendingData newPending = new PendingData(dataContainer, dataName);
			newPending.hasValue = hasValue;
			newPending.dataValue = dataValue;
			mPendingDataList.Add(newPending);
		}
		
		// ======================================== 
		// Admin
		// ======================================== 
		
		public override bool															hasAdminContent { get { return (true); } }
		
		/// <summary>
		/// Draws counts, the held pause keys and a pause toggle. Turning the toggle off resumes
		/// with null, which clears every key.
		/// </summary>
		public override void															OnDrawAdmin()
		{
			base.OnDrawAdmin();

			UnityGUI.Label("DataClass Count : ", mDataClasses.Count.ToString());
			UnityGUI.Label("Observer Count : ", mDataObservers.Count.ToString());
			UnityGUI.Label("Observing DataItem Count : ", mDataObserving.Count.ToString());

			UnityGUI.Label("====== Puase Key ======", string.Empty);
			foreach(string pauseKey in mPauseUpdateDataKeys)
			{
				UnityGUI.Label(pauseKey, string.Empty);
			}

			bool pauseUpdate = UnityGUI.Toggle("Pause UpdateData", pauseUpdateData);
			if(pauseUpdate != pauseUpdateData)
			{
				if(!pauseUpdate) ResumeUpdateData(null);
				else PauseUpdateData("Admin");
			}
		}

		// ======================================== 
		// Data Converte
		// ======================================== 

		public List<DataConverter>														dataConverterList = new List<DataConverter>();

		private Dictionary<string, DataConverter>										mDataConverterDict;
		
		protected Dictionary<string, DataConverter>										dataConverterDict
		{
			get
			{
				// Built once from dataConverterList on first use, so later changes to the list are
				// not seen. Dictionary.Add throws on a duplicate converterName.
				if(mDataConverterDict == null)
				{
					mDataConverterDict = new Dictionary<string, DataConverter>();
					for(int i = 0; i < dataConverterList.Count; ++i)
					{
						mDataConverterDict.Add(dataConverterList[i].converterName, dataConverterList[i]);
					}
				}
				return mDataConverterDict;
			}
		}
		
		public static List<DataConverter>												GetDataConverters()
		{
			// Gives null when no manager instance exists.
			return (instance ? instance.dataConverterList : null);
		}
		public DataConverter															GetDataConverter(string converterName)
		{
			DataConverter instance;
			// Returns null for an unknown name.
			if(!dataConverterDict.TryGetValue(converterName, out instance)) return null;
			return instance;
		}

		// ======================================== 
		// Network
		// ======================================== 

		private void																	SetupNetworkClass(DataClass dataClass)
		{
			Dictionary<int, List<DataClass>> packetOpDict;
			if(!mNetworkClasses.TryGetValue(dataClass.networkData.packetType, out packetOpDict))
			{
				packetOpDict = new Dictionary<int, List<DataClass>>();
				mNetworkClasses.Add(dataClass.networkData.packetType, packetOpDict);
			}

			List<DataClass> dataClassList;
			if(!packetOpDict.TryGetValue(dataClass.networkData.packetOp, out dataClassList))
			{
				dataClassList = new List<DataClass>();
				packetOpDict.Add(dataClass.networkData.packetOp, dataClassList);
			}
			dataClassList.Add(dataClass);
		}

		/// <summary>
		/// Returns null when either level has no entry.
		/// </summary>
		private List<DataClass>															GetNetworkClasses(byte packetType, int packetOp)
		{
			Dictionary<int, List<DataClass>> packetOpDict;
			if(!mNetworkClasses.TryGetValue(packetType, out packetOpDict))
			{
				return (null);
			}

			List<DataClass> dataClassList;
			if(!packetOpDict.TryGetValue(packetOp, out dataClassList))
			{
				return (null);
			}
			return (dataClassList);
		}

		private Dictionary<byte, Dictionary<int, List<DataClass>>>						mNetworkClasses = new Dictionary<byte, Dictionary<int, List<DataClass>>>();

		/// <summary>
		/// Keeps one attribute per type/op pair, the first one met, and returns them sorted by
		/// packet type and then by packet op.
		/// </summary>
		public List<NetworkDataContainerAttribute>										GetAllNetworkDataContainerAttribute()
		{
			List<NetworkDataContainerAttribute> attrs = new List<NetworkDataContainerAttribute>();
			foreach(KeyValuePair<byte, Dictionary<int, List<DataClass>>> typeKeyPair in mNetworkClasses)
			{
				foreach(KeyValuePair<int, List<DataClass>> opKeyPair in typeKeyPair.Value)
				{
					foreach(DataClass dataClass in opKeyPair.Value)
					{
						NetworkDataContainerAttribute attr = dataClass.networkData;
						NetworkDataContainerAttribute exist = null;
						for(int i = 0; i < attrs.Count; ++i)
						{
							if(attrs[i].packetType == attr.packetType && attrs[i].packetOp == attr.packetOp)
							{
								exist = attrs[i];
								break;
							}
						}
						if(exist == null) attrs.Add(attr);
					}
				}
			}
			attrs.Sort(CompareNetworkClassAttribute);
			return (attrs);
		}

		private int																		CompareNetworkClassAttribute(NetworkDataContainerAttribute a1, NetworkDataContainerAttribute a2)
		{
			if(a1.packetType != a2.packetType) return (a1.packetType - a2.packetType);
			return (a1.packetOp - a2.packetOp);
		}

		/// <summary>
		/// Gathers the network items of classes registered for this pair whose type can be assigned
		/// to T. An item whose declaring class names a different branch is skipped; items from
		/// classes without a branch are always kept. The result is sorted by ascending
		/// parameterCode.
		/// </summary>
		public List<DataItem>															GetNetworkClassItems<T>(byte packetType, int packetOp, string branchName) where T : IDataContainer
		{
			List<DataItem> dataItems = new List<DataItem>();

			List<DataClass> dataClasses = GetNetworkClasses(packetType, packetOp);
			if(dataClasses == null)
			{
				return (dataItems);
			}

			for(int i = 0; i < dataClasses.Count; ++i)
			{
				DataClass dataClass = dataClasses[i];
				if(!typeof(T).IsAssignableFrom(dataClass.dataType)) continue;

				foreach(KeyValuePair<string, DataItem> keyPair in dataClass.pureDataItems)
				{
					if(!keyPair.Value.isNetworkData)
					{
						continue;
					}

					if(keyPair.Value.parentClass.networkBranch != null && keyPair.Value.parentClass.networkBranch.branchName != branchName)
					{
						continue;
					}

					DataItem already = null;
					for(int j = 0; j < dataItems.Count; ++j)
					{
						if(dataItems[j].networkData.parameterCode == keyPair.Value.networkData.parameterCode)
						{
							already = dataItems[j];
							break;
						}
					}
					// The same code under the same name counts once. A different name with the
					// same code is logged and still added.
					if(already != null)
					{
						if(already.dataName != keyPair.Key)
						{
							LogMon.LogError("DataManager.GetNetworkClassItems() error : Type (" + typeof(T) + ") packet (" + packetType + ", " + packetOp + ") have duplicated network data (" + keyPair.Value.networkData.parameterCode + ") !!!");
							dataItems.Add(keyPair.Value);
						}
					}
					else
					{
						dataItems.Add(keyPair.Value);
					}
				}
			}

			dataItems.Sort(CompareNetworkData);

			return (dataItems);
		}

		/// <summary>
		/// Orders items by ascending parameterCode.
		/// </summary>
		private int																		CompareNetworkData(DataItem i1, DataItem i2)
		{
			return (i1.networkData.parameterCode - i2.networkData.parameterCode);
		}
	}
}
