/*
 * Extension methods on ITemplateInstanceManagerBase for finding network branch attributes, getting
 * or creating instances, getting or requesting them from the server, saving every instance, and
 * drawing an admin list. A server request looks the instance up by id and creates it from its
 * template if it is absent. It then sends TInstanceRequest with OnResponseNetworkInstance plus any
 * caller callback and, if asked, loads the sub-data.
 */
using System;
using System.Collections.Generic;
using Network = NorneFen.Network;
using UnityEngine;
using Reflection = NorneFen.Reflection;

namespace NorneFen {
    public static class TemplateInstanceManagerExtension {
        /// <summary>
        /// While true, CreateInstance and RemoveInstance skip their debug logs even with debug
        /// enabled.
        /// </summary>
        public static bool ignoreLog = true;

        public static void CheckNetworkDataManager ( this ITemplateInstanceManagerBase manager ) {
            // Each result is cast with as, so the list holds the
            // NetworkDataContainerBranchAttribute values found on the instance type.
            manager.networkBranches = new List<object>( Reflection.CacheUtil.GetCustomAttributes( manager.instanceType , typeof( NetworkDataContainerBranchAttribute ) , true ) )
                .ConvertAll( x => x as NetworkDataContainerBranchAttribute );
        }

        // TemplateInstance 생성
        public static ITemplateInstanceBase GetOrCreateTemplateInstance ( this ITemplateInstanceManagerBase manager , Guid instanceId , Guid templateId ) {
            if ( instanceId == Guid.Empty ) return null;
            ITemplateInstanceBase templateInstance = manager._GetInstance( instanceId );
            if ( templateInstance == null ) {
                // Creating a missing instance needs a template id; without one the call fails with
                // a logged error.
                if ( templateId == Guid.Empty ) {
                    LogMon.LogError( "TemplateInstanceManagerExtension.GetOrCreateTemplateInstance() error : can't CreateInstance() - TemplateId is empty!!!" );
                    return null;
                }

                templateInstance = manager._CreateInstance( templateId , instanceId );
                if ( templateInstance == null ) {
                    LogMon.LogError( "TemplateInstanceManagerExtension.GetOrCreateTemplateInstance() error : can't Create Instance " +
                        "TemplateId(" + templateId.ToString() + "), " +
                        "InstanceId(" + instanceId.ToString() + "), " +
                        "TemplateType(" + manager.instanceType.Name + ") !!!" );
                    return null;
                }
            }
            return templateInstance;
        }

        // 서버로 부터 TemplateInstance 로딩
        public static ITemplateInstanceBase GetOrRequestNetworkInstance ( this ITemplateInstanceManagerBase manager , GuidList idPair , bool forceRequest = false , bool loadSubData = true , Action<Network.RequestPacket , Network.ResponsePacket> onResponse = null ) {
            // The pair holds the instance id in guid1 and the template id in guid2, which are
            // swapped into the argument order below.
            return GetOrRequestNetworkInstance( manager , idPair.guid2 , idPair.guid1 , forceRequest , loadSubData , onResponse );
        }
        public static ITemplateInstanceBase GetOrRequestNetworkInstance ( this ITemplateInstanceManagerBase manager , Guid templateId , Guid instanceId , bool forceRequest = false , bool loadSubData = true , Action<Network.RequestPacket , Network.ResponsePacket> onResponse = null ) {
            // Unlike GetOrCreateTemplateInstance, empty ids are not checked here.
            var templateInstance = manager._GetInstance( instanceId );
            if ( templateInstance == null ) {
                templateInstance = manager._CreateInstance( templateId , instanceId );
                if ( templateInstance == null ) {
                    LogMon.LogError( "TemplateInstanceExtenxion.RequestNetworkInstance() error : CreateInstance() TID(" + templateId.ToString() + "), IID(" + instanceId.ToString() + ") failed !!!" );
                    return null;
                }
            } else {
                // An instance that already holds server data is returned without a request unless
                // forceRequest is set.
                if ( templateInstance.networkDataStatus.isServerData && !forceRequest ) {
                    return templateInstance;
                }
            }
            // (3) 이 시점에서 templateInstance는 0이 아닌 값이다
            if ( onResponse != null ) {
                // The caller's callback is passed after OnResponseNetworkInstance only when one is
                // given.
                Network.TInstanceRequest.SendByTInstance( manager , templateInstance , OnResponseNetworkInstance , onResponse );
            } else {
                Network.TInstanceRequest.SendByTInstance( manager , templateInstance , OnResponseNetworkInstance );
            }
            if ( loadSubData ) templateInstance.LoadSubData(); // 서브데이터도 로딩
            return templateInstance;
        }

        // TemplateInstance 요청 반응
        public static void OnResponseNetworkInstance ( Network.RequestPacket request , Network.ResponsePacket response ) {
            // On a non-OK error code the response is ignored; on success only the presence of an
            // instance is checked.
            var tiresponse = response.packetData as Network.TInstanceResponse;
            // 실패
            if ( response.errorCode != Network.NetworkErrorCode.OK ) {
                return;
            }

            var templateInstance = tiresponse.templateInstance;
            if ( templateInstance == null ) return;
        }

        // 데이터 저장
        public static void SaveNetworkData ( this ITemplateInstanceManagerBase manager ) {
            // Types without a branch attribute are never saved.
            if ( manager.networkBranch == null ) return;
            // 각각 저장
            List<ITemplateInstanceBase> instList = manager.allInstances;
            for ( int i = 0; i < instList.Count; ++i ) {
                ITemplateInstanceBase inst = instList[ i ];
                // Each instance's own SaveNetworkData decides whether anything is sent.
                inst.SaveNetworkData();
            }
        }

        // admin content 표시
        static HashSet<object> mAdminSelected = new HashSet<object>();
        /// <summary>
        /// One expanded instance shared by the admin views of all managers.
        /// </summary>
        static ITemplateInstanceBase mAdminTInstance;
        public static void DrawAdmin ( this ITemplateInstanceManagerBase manager ) {
            List<ITemplateInstanceBase> templateInstances = manager.allInstances;
            for ( int i = 0; i < templateInstances.Count; ++i ) {
                var templateInstance = templateInstances[ i ];
                UnityGUI.BeginHorizontal();

                // Clicking an instance's button expands it, and clicking the expanded one again
                // collapses it.
                if ( UnityGUI.Button( templateInstance.debugInfo ) ) {
                    if ( mAdminTInstance == templateInstance ) {
                        mAdminTInstance = null;
                    } else {
                        mAdminTInstance = templateInstance;
                    }
                }

                UnityGUI.EndHorizontal();
                if ( mAdminTInstance == templateInstance ) {
                    mAdminTInstance.DrawAdmin( mAdminSelected , true , true , true , true );
                }
            }
        }
    }
}
