/*
 * Extension methods on ITemplateInstanceBase that run a template instance's network data
 * lifecycle. They load the instance and its sub-data from the server, save or flush dirty state
 * through update requests, delete server data and unregister the instance, and record system logs.
 * Sub-data lives in a name-keyed dictionary and a parallel list in insertion order, and most loops
 * walk the list and skip null entries. An id change goes through _ChangedInstanceId, which
 * unregisters the instance under the old id and re-registers it under the new one. AddSystemLog
 * marks the instance dirty with a delay, so its logs go out with a later save or flush.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Network = NorneFen.Network;
using UnityEngine;
using Reflection = NorneFen.Reflection;

namespace NorneFen {
    public static class TemplateInstanceExtension {
        // debug info
        public static string DebugInfo ( this ITemplateInstanceBase templateInstance ) {
            // With an empty instanceId the text names the templateId instead and leaves out the
            // network status.
            if ( templateInstance.instanceId == Guid.Empty ) {
                return "Template (" + templateInstance.templateName + " (" + templateInstance.templateId.ToString() + "))";
            }
            // For an instance not registered with a manager this yields "TI (Name (id), NotAdded)"
            // followed by the status text.
            return "TI (" + templateInstance.templateName +
                " (" + templateInstance.instanceId.ToString() + ")" + ( templateInstance.addedToManager ? ")" : ", NotAdded)" ) +
                templateInstance.networkDataStatus.debugInfo;
        }

        // clear
        public static void ClearNetworkData ( this ITemplateInstanceBase templateInstance ) {
            // Logs are cleared before the container is destroyed, and each non-null sub-data
            // container is destroyed after it.
            if ( templateInstance.systemLogs != null ) {
                templateInstance.systemLogs.ClearLogs();
            }
            templateInstance.DestroyNetworkDataContainer();
            // The list is null until AddSubData first runs, so an instance with no sub-data stops
            // here.
            if ( templateInstance.subDataList == null ) return;
            for ( int i = 0; i < templateInstance.subDataList.Count; ++i ) {
                var subData = templateInstance.subDataList[ i ];
                if ( subData == null ) continue;
                subData.DestroyNetworkDataContainer();
            }
        }

        // 로딩 중인지 확인
        public static bool IsLoadingSubData ( this ITemplateInstanceBase templateInstance ) {
            // Returns true at the first sub-data that is loading either its own data or linked
            // data.
            if ( templateInstance.subDataList == null ) return false;
            for ( int i = 0; i < templateInstance.subDataList.Count; ++i ) {
                var subData = templateInstance.subDataList[ i ];
                if ( subData == null ) continue;
                if ( subData.IsLoadingNetworkData() || subData.isLoadingLinkedNetworkData ) return true;
            }
            return false;
        }

        // 로딩 중이거나 Flush 중 인지 확인
        public static bool IsLoadingData ( this ITemplateInstanceBase templateInstance ) {
            // AddSystemLog uses this combined check to drop Information logs while any part of the
            // instance is still loading.
            return templateInstance.IsLoadingNetworkData() || templateInstance.IsLoadingSubData();
        }

        // TemplateInstance 정보 확인
        public static ITemplateInstanceBase GetTemplateInstance ( string templateType , Guid instanceId ) {
            // A null type or empty id returns null without logging; only a missing manager is
            // logged.
            if ( templateType == null ) return null;
            if ( instanceId == Guid.Empty ) return null;
            var templateInstanceManager = TemplateGlobalManager.GetTemplateInstanceManager( templateType );
            if ( templateInstanceManager == null ) {
                LogMon.LogError( "TemplateInstanceExtension.GetTemplateInstance() error : can't find TemplateManager (" + templateType + ") !!!" );
                return null;
            }
            // Lookup only; this path never creates an instance.
            return templateInstanceManager._GetInstance( instanceId );
        }

        // TemplateInstance 생성
        public static ITemplateInstanceBase GetOrCreateTemplateInstance ( string templateType , Guid instanceId , Guid templateId ) {
            // Unlike GetTemplateInstance, an empty type string is also rejected here.
            if ( string.IsNullOrEmpty( templateType ) ) return null;
            if ( instanceId == Guid.Empty ) return null;
            var templateInstanceManager = TemplateGlobalManager.GetTemplateInstanceManager( templateType );
            if ( templateInstanceManager == null ) {
                LogMon.LogError( "TemplateInstanceExtension.GetOrCreateTemplateInstance() error : can't find TemplateManager (" + templateType + ") !!!" );
                return null;
            }
            // The manager extension creates the instance only when it is absent and templateId is
            // non-empty.
            return templateInstanceManager.GetOrCreateTemplateInstance( instanceId , templateId );
        }

        // instanceId 변경
        public static void _ChangedInstanceId ( this ITemplateInstanceBase templateInstance , Guid newInstanceId , ref Guid oldInstanceId ) {
            // oldInstanceId is passed by ref and is overwritten only after every check passes, so
            // a rejected change leaves the id untouched.
            if ( newInstanceId == oldInstanceId ) return;
            if ( templateInstance.instanceManager == null ) return;
            // When the manager disallows template ids, an id that already names a template is
            // refused.
            if ( templateInstance.instanceManager.allowTemplateId == false ) {
                if ( templateInstance.instanceManager.templateManager._GetTemplate( newInstanceId ) != null ) {
                    LogMon.LogError( "TemplateInstanceExtension._ChangedInstanceId error : can't set instanceId as templateId (" + newInstanceId.ToString() + ") !!!" );
                    return;
                }
            }
            // An empty new id detaches the instance: it is unregistered but not registered again.
            var newInstanceExists = newInstanceId != Guid.Empty;
            if ( newInstanceExists ) {
                var relayInstance = templateInstance.instanceManager._GetInstance( newInstanceId );
                // Another instance already owns the new id; the change is refused and logged both
                // as an exception and as an error.
                if ( relayInstance != null ) {
                    var message = "TemplateInstanceExtension._ChangedInstanceId() error : can't change instanceID(" + oldInstanceId.ToString() + " -> " + newInstanceId.ToString() + "), existing instanceId !!!";
                    LogMon.LogException( new System.SystemException( message ) );
                    LogMon.LogError( message );
                    return;
                }
            }
            // Membership is read first because RemoveInstance sets addedToManager to false.
            var addedToManager = templateInstance.addedToManager;
            // Removal runs while the old id still keys the manager's dictionary. The object is
            // destroyed only when detaching (empty new id) and its data container is already
            // destroyed.
            if ( addedToManager )
                templateInstance.instanceManager.RemoveInstance( templateInstance , !newInstanceExists && templateInstance.isDestroyedNetworkDataContainer );
            oldInstanceId = newInstanceId;
            // For example, changing A to B on a registered instance removes it under A and adds it
            // under B, while changing A to Empty only removes it.
            if ( newInstanceExists && addedToManager )
                templateInstance.instanceManager.AddInstance( templateInstance );
        }

        // UserId가 달라졌을 때 호출된다. templateInstance.userId와 templateInstance.loginUser 두 변수와 키 값의 일치에 주의해서 사용할 것.
        public static void ChangedUserId ( this ITemplateInstanceBase templateInstance ) {
        }

        // 제거됐는지 확인
        public static bool IsDestroyedTemplateInstance ( this ITemplateInstanceBase templateInstance ) {
            // Only checks registration with a manager, so an instance that was never added also
            // counts as destroyed.
            return !templateInstance.addedToManager;
        }

        // Network Data 저장
        public static bool SaveNetworkData ( this ITemplateInstanceBase templateInstance , bool force = false ) {
            // Stays false unless the user changed, force is set, or the status says it is time to
            // save; only then is a request sent.
            var isDataChanged = false;
            // 로그인 되지 않은 상태
            if ( templateInstance.userId == Guid.Empty || templateInstance.loginUser == null || templateInstance.loginUser.saveNetworkData == false ) {
                // Without a user id or a saving login user, the flags are reset and the dirty
                // entry is dropped, so the instance is not left queued.
                LogMon.LogWarning( "TemplateInstanceExtension.SaveNetworkData() warning : TemplateInstance (" + templateInstance.debugInfo + "), UserId is empty " );
                templateInstance.networkDataStatus.ClearNetworkFlags(); // 가짜로 바꾼 로그인 정보를 원복 한다
                templateInstance.RemoveFromDirty();
                return false;
            }

            if ( templateInstance.networkDataStatus.isSavingData ) return false; // 저장 중이면, dirty 상태를 유지해야 한다
            // A save requested during a load is refused and discards flags and dirty state in the
            // same way.
            if ( templateInstance.IsLoadingNetworkData() ) {
                LogMon.LogError( "TemplateInstanceExtension.SaveNetworkData() error : TemplateInstance (" + templateInstance.debugInfo + ") is LoadingNetworkData !!!" );
                templateInstance.networkDataStatus.ClearNetworkFlags(); // 가짜로 바꾼 로그인 정보를 원복 한다
                templateInstance.RemoveFromDirty();
                return false;
            }

            // 확인하면, 서버에 데이터를 생성해야한다
            if ( templateInstance.serverUserId != templateInstance.userId ) {
                // The first save under a new user id always sends, because the server copy belongs
                // to the previous user.
                templateInstance.serverUserId = templateInstance.userId;
                isDataChanged = true;
            }

            // For example, with force false, the same user and isTimeToSave false, nothing is
            // sent, false is returned and the dirty state is kept.
            if ( force ) {
                isDataChanged = true;
            } else if ( templateInstance.networkDataStatus.isTimeToSave ) {
                isDataChanged = true;
            }

            // 서버로 보내서, 서버에 저장
            if ( isDataChanged ) Network.UpdateTInstanceRequest.Send( templateInstance );

            // Tells the caller whether an update request was sent, not whether the server stored
            // it.
            return isDataChanged;
        }

        // Network Data 저장
        public static void FlushNetworkData ( this ITemplateInstanceBase templateInstance ) {
            // UserId가 Empty면 저장하지 않음
            if ( templateInstance.userId == Guid.Empty || templateInstance.loginUser == null || templateInstance.loginUser.saveNetworkData == false ) {
                // Flushing without a user or with saving disabled does nothing and leaves dirty
                // state as it is.
                return;
            }

            // TemplateInstance에 저장
            if ( templateInstance.IsDirty() ) {
                // Flags are cleared on both sides of the send, so the flush request carries only
                // "Flush" and "SystemLog" and leaves no flags behind.
                templateInstance.networkDataStatus.ClearNetworkFlags();
                templateInstance.networkDataStatus.AddNetworkFlags( "Flush" , "SystemLog" );
                Network.UpdateTInstanceRequest.Send( templateInstance , true );
                templateInstance.networkDataStatus.ClearNetworkFlags();
            }

            // NetworkData에 저장
            if ( templateInstance.subDataList != null ) {
                for ( int i = 0; i < templateInstance.subDataList.Count; ++i ) {
                    var subData = templateInstance.subDataList[ i ];
                    if ( subData == null ) continue;
                    // Sub-data whose owner is missing or has an empty id is skipped.
                    if ( subData.templateInstance == null || subData.templateInstance.instanceId == Guid.Empty ) continue;
                    // Only dirty sub-data is sent; each one goes out as its own request.
                    if ( subData.IsDirty() ) {
                        Network.UpdateTISubDataRequest.Send( subData , true );
                    }
                }
            }
        }

        // Network Data 로딩
        public static bool LoadNetworkData ( this ITemplateInstanceBase templateInstance , params Action<Network.RequestPacket , Network.ResponsePacket>[] onResponses ) {
            // Null or an empty id fails with a logged error before any request is made.
            if ( templateInstance == null ) {
                LogMon.LogError( "TemplateInstanceExtension.LoadNetworkData() error : templateInstance is NULL !!!" );
                return false;
            }
            if ( templateInstance.instanceId == Guid.Empty ) {
                LogMon.LogError( "TemplateInstanceExtension.LoadNetworkData() error : instanceId is Empty !!!" );
                return false;
            }

            // TemplateInstance 요청
            Network.TInstanceRequest.SendByTInstance( templateInstance.instanceManager , templateInstance , onResponses );

            // SubData 요청
            templateInstance.LoadSubData();

            // True only means the requests were issued; the outcome arrives later through
            // onResponses.
            return true;
        }

        /// <summary>
        /// One shared placeholder returned whenever no real log is created, so callers can chain on
        /// the result without a null check.
        /// </summary>
        public static Network.NetworkSystemLog dummyLog = new Network.NetworkSystemLog();
        // TemplateInstance 제거
        public static Network.NetworkSystemLog DeleteNetworkData ( this ITemplateInstanceBase templateInstance , bool remove = true , ITemplateInstanceBase logger = null , Network.NetworkSystemLogLevel logLevel = Network.NetworkSystemLogLevel.None , string shortMessage = "" , string fullMessage = "" , params string[] logValues ) {
            var insertLog = dummyLog;
            // The log is written to a separate logger object if one is given, otherwise to the
            // instance itself.
            if ( logger == null ) logger = templateInstance;
            // A log is recorded only when the logger uses system logs and the level is not None;
            // the entry is tagged with this instance and "Delete".
            if ( logger.useSystemLog && logLevel != Network.NetworkSystemLogLevel.None ) {
                insertLog = logger.AddSystemLog( logLevel , shortMessage , fullMessage , logValues ).AddLogValues( templateInstance , "Delete" );
            }

            // UserId가 Empty면 네트워크에 데이터를 만들지 않은 데이터
            if ( templateInstance.networkDataStatus != null && templateInstance.networkDataStatus.isServerData ) {
                // A read-only or non-saving login user keeps the server data. With any other user,
                // including none, the delete request is sent and local logs, flags and dirty state
                // are reset.
                if ( templateInstance.loginUser != null && ( templateInstance.loginUser.readOnly || templateInstance.loginUser.saveNetworkData == false ) ) { } else {
                    Network.DeleteTInstanceRequest.Send( templateInstance );
                    if ( templateInstance.systemLogs != null ) templateInstance.systemLogs.ClearLogs();
                    templateInstance.networkDataStatus.ClearNetworkFlags();
                    templateInstance.RemoveFromDirty();
                }
            }

            // Unregistration and destruction happen in every case, after any delete request has
            // been sent.
            templateInstance.instanceManager.RemoveInstance( templateInstance , true );

            // The caller receives the logger's new entry, or dummyLog when none was written.
            return insertLog;
        }

        // SubData 삭제
        public static void ClearAllSubData ( this ITemplateInstanceBase templateInstance ) {
            if ( templateInstance.subDataList == null ) return;
            for ( int i = 0; i < templateInstance.subDataList.Count; ++i ) {
                var subData = templateInstance.subDataList[ i ];
                subData.ClearSubData();
            }
        }

        // SubData Dirty 설정
        public static void MakeDirtySubData ( this ITemplateInstanceBase templateInstance, float delay = 0f ) {
            if ( templateInstance.subDataList == null ) return;
            for ( int i = 0; i < templateInstance.subDataList.Count; ++i ) {
                var subData = templateInstance.subDataList[ i ];
                // The same delay is passed to every sub-data.
                subData.MakeDirty( delay );
            }
        }

        // SubData 추가
        public static void AddSubData ( this ITemplateInstanceBase templateInstance , ITemplateInstanceSubData subData ) {
            // The dictionary and the list are created together, so either both exist or neither
            // does.
            if ( templateInstance.subDataDict == null ) {
                templateInstance.subDataDict = new Dictionary<string , ITemplateInstanceSubData>();
                templateInstance.subDataList = new List<ITemplateInstanceSubData>();
            }

            // Sub-data names must be unique per instance; a duplicate is logged and not added.
            if ( templateInstance.subDataDict.ContainsKey( subData.subDataName ) ) {
                LogMon.LogError( "Character.AddSubData() error : already added sub data(" + subData.subDataName + ") !!!" );
                return;
            }

            templateInstance.subDataDict.Add( subData.subDataName , subData );
            templateInstance.subDataList.Add( subData );

            // Sub-data added while the instance is loading or already holds server data starts its
            // own load at once; otherwise it loads through a later LoadSubData.
            if ( templateInstance.IsLoadingNetworkData() || templateInstance.networkDataStatus.isServerData ) {
                subData.LoadNetworkData();
            }
        }

        // SubData들을 서버로 부터 데이터를 로딩한다.
        public static void LoadSubData ( this ITemplateInstanceBase templateInstance ) {
            if ( templateInstance.subDataList == null ) return;
            for ( int i = 0; i < templateInstance.subDataList.Count; ++i ) {
                var subData = templateInstance.subDataList[ i ];
                if ( subData == null ) continue;
                // Each sub-data issues its own load; no ordering between them is enforced here.
                subData.LoadNetworkData();
            }
        }

        // 시스템 로그를 남기느냐
        public static bool UseSystemLog ( this ITemplateInstanceBase templateInstance ) {
            // True when the login user either saves network data or forces saving.
            return templateInstance.loginUser != null && ( templateInstance.loginUser.saveNetworkData || templateInstance.loginUser.forceSaveNetworkData );
        }

        // 시스템 로그 추가
        public const int SYSTEM_LOG_DIRTY_DELAY = 60;
        /// <summary>
        /// Once this many logs are pending, a new log marks the instance dirty with no delay
        /// instead of SYSTEM_LOG_DIRTY_DELAY.
        /// </summary>
        public const int SYSTEM_LOG_FLUSH_COUNT = 5;
        public static Network.NetworkSystemLog AddSystemLog ( this ITemplateInstanceBase templateInstance , Network.NetworkSystemLogLevel logLevel , string shortMessage , string fullMessage = null , params string[] logValues ) {
            // No logs are recorded while the app quits or restarts.
            if ( AppManager.isQuitting || AppManager.isRestarting ) return dummyLog;
            // Any level greater than the global template-instance threshold is dropped.
            if ( LogManager.templateInstanceSystemLogLevel < logLevel ) return dummyLog;

            // 정보성 로그 (접속 로그가 연속으로 남는 것을 무시한다)
            if ( logLevel == Network.NetworkSystemLogLevel.Information && templateInstance.IsLoadingData() ) return dummyLog;

            // An unregistered instance only gets a warning naming the message; nothing is stored.
            if ( templateInstance.addedToManager == false ) {
                var delMessage = "TemplateInstance.AddSystemLog() warning : TI (" + templateInstance.debugInfo + ") is already remove from manager !!!\n" +
                    shortMessage + "/" + ( string.IsNullOrEmpty( fullMessage ) ? string.Empty : fullMessage );
                LogMon.LogWarning( delMessage );
                return dummyLog;
            }
            if ( templateInstance.systemLogs == null ) return dummyLog;
            var systemLog = templateInstance.systemLogs.AddLog( logLevel , shortMessage , fullMessage , logValues );
            if ( systemLog == null ) return dummyLog;
            // For example, with 4 logs pending the dirty delay is 60, and with 5 or more it is 0,
            // so the logs are sent with the next save.
            templateInstance.MakeDirty( templateInstance.systemLogs.logCount >= SYSTEM_LOG_FLUSH_COUNT ? 0 : SYSTEM_LOG_DIRTY_DELAY , false , "SystemLog" );
            return systemLog;
        }

        // subData의 백업을 SystemLog에 시행한다
        static StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Each sub-data that opts in sends its own Information log. The log id is its list index,
        /// its name is "Backup.SubData." plus the sub-data name, and its values come from the
        /// sub-data and its branch name.
        /// </summary>
        public static void BackupSubDataWithSystemLog ( this ITemplateInstanceBase templateInstance ) {
            if ( templateInstance.subDataList == null ) return;
            for ( int i = 0; i < templateInstance.subDataList.Count; ++i ) {
                var subData = templateInstance.subDataList[ i ]; ;
                if ( subData == null ) continue;
                if ( subData.backupWithSystemLog == false ) continue;
                var systemLog = Network.NetworkSystemLog.NewLog();
                systemLog.id = i;
                systemLog.level = Network.NetworkSystemLogLevel.Information;
                systemLog.name = "Backup.SubData." + subData.subDataName;
                systemLog.desc = string.Empty;
                systemLog.AddLogValues( subData , subData.GetNetworkBranchName() );
                systemLog.time = Clock.UtcNow;
                Network.SystemLogRequest.Send( templateInstance.instanceId , systemLog );
                // A new log is taken per sub-data and disposed right after its request is sent.
                systemLog.Dispose();
            }
        }

    }
}
