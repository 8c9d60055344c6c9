using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorneFen {
    public abstract class TemplateInstanceManager<T , I> : TemplateManager<T> , ITemplateInstanceManagerBase where T : Component , ITemplate<T> where I : class , ITemplateInstance<T> {
        Dictionary<System.Guid , I> mInstanceDict = new Dictionary<System.Guid , I>();
        HashSet<I> mInstanceSet = new HashSet<I>();
        List<ITemplateInstanceBase> mInstanceList = new List<ITemplateInstanceBase>();
        List<System.Guid> mInstanceIds = new List<System.Guid>();

        /// <summary>
        /// Casts the base singleton; this is null when the registered TemplateManager&lt;T&gt; is
        /// not an instance manager of this exact type.
        /// </summary>
        public static TemplateInstanceManager<T , I> instance { get { return TemplateManager<T>.instance as TemplateInstanceManager<T , I>; } }
        public override bool hasAdminContent { get { return true; } }
        public List<NetworkDataContainerBranchAttribute> networkBranches { get; set; }
        /// <summary>
        /// The first read fills networkBranches through reflection; the result is the first branch
        /// attribute, or null when the type has none.
        /// </summary>
        public NetworkDataContainerBranchAttribute networkBranch { get { if ( networkBranches == null ) this.CheckNetworkDataManager(); return networkBranches.Count == 0 ? null : networkBranches[ 0 ]; } }
        public ITemplateManager templateManager { get { return this; } }
        public virtual Type instanceType { get { return typeof( I ); } }
        [SerializeField]
        bool _allowTemplateId;
        /// <summary>
        /// When false, _ChangedInstanceId refuses any new id already used by a template.
        /// </summary>
        public virtual bool allowTemplateId { get { return _allowTemplateId; } }
        /// <summary>
        /// Both properties return the live lists, so callers see every later add and remove.
        /// </summary>
        public List<System.Guid> allInstanceIds { get { return mInstanceIds; } }
        public List<ITemplateInstanceBase> allInstances { get { return mInstanceList; } }

        /// <summary>
        /// The default destroys the whole GameObject; overrides can handle it another way, such as
        /// pooling.
        /// </summary>
        protected virtual void _DestroyInstance ( I inst ) {
            if ( inst.gameObject ) {
                GameObject.Destroy( inst.gameObject );
            }
        }
        protected abstract I _CreateInstance ( T template );

        protected virtual void OnCreateInstance ( I inst ) { }
        protected virtual void OnRemoveInstance ( I inst ) { }

        protected override void OnDestroy () {
            base.OnDestroy();
        }

        // instance 정보 확인
        public ITemplateInstanceBase _GetInstance ( System.Guid instanceId ) {
            // Lookup only; an unknown id returns null.
            return GetInstance( instanceId );
        }
        public I GetInstance ( System.Guid instanceId ) {
            I value;
            if ( mInstanceDict.TryGetValue( instanceId , out value ) ) {
                return value;
            }
            return null;
        }

        // instance 추가
        public bool AddInstance ( ITemplateInstanceBase inst ) {
            return _AddInstance( inst as I );
        }
        /// <summary>
        /// Rejects null (including a failed cast from AddInstance), an empty id, an id already
        /// taken, and the same object under another id.
        /// </summary>
        public bool _AddInstance ( I inst ) {
            if ( inst == null || inst.instanceId == Guid.Empty ) {
                LogMon.LogError( "TemplateManager._AddInstance() error : object or id is null !!!" );
                return false;
            }

            if ( mInstanceDict.ContainsKey( inst.instanceId ) ) {
                LogMon.LogError( "TemplateManager._AddInstance() error : same id already added '" + inst.instanceId + "' !!!" );
                return false;
            }

            if ( mInstanceSet.Contains( inst ) ) {
                LogMon.LogError( "TemplateManager._AddInstance() error : same instance already added '" + inst.instanceId + "' !!!" );
                return false;
            }

            mInstanceDict.Add( inst.instanceId , inst );
            mInstanceSet.Add( inst );
            mInstanceList.Add( inst );
            mInstanceIds.Add( inst.instanceId );
            inst.addedToManager = true;

            var component = inst as Component;
            // Only components without a parent are moved under this manager's transform.
            if ( component && !component.transform.parent )
                component.transform.SetParent( this.transform );

            return true;
        }

        // instance 생성
        public ITemplateInstanceBase _CreateInstance ( Guid templateId , Guid instanceId ) {
            return CreateInstance( templateId , instanceId );
        }
        /// <summary>
        /// Returns null when the template is unknown or the id is already registered; an existing
        /// instance is never returned.
        /// </summary>
        public virtual I CreateInstance ( Guid templateId , Guid instanceId ) {
            T template = GetTemplate( templateId );
            if ( !template ) return null;
            if ( mInstanceDict.ContainsKey( instanceId ) ) {
                LogMon.LogWarning( "TemplateManager.CreateInstance() warning : same id already added '" + instanceId.ToString() + "' !!!" );
                return null;
            }
            if ( debug && !TemplateInstanceManagerExtension.ignoreLog )
                LogMon.Log( "<color=#00ffff>TemplateInstanceManager.CreateInstance() : " + template.templateName + "," + instanceId + "</color>" );
            var inst = _CreateInstance( template );
            // A freshly created instance should carry no logs; if it does, an error is logged and
            // creation continues.
            if ( inst.systemLogs != null && inst.systemLogs.logCount > 0 )
                LogMon.LogError( "TemplateManager.CreateInstance() error : SystemLog (" + inst.systemLogs.logCount + ") is not Empty !!!" + inst.systemLogs.debugInfo );
            inst.instanceId = instanceId;
            inst.template = template;
            // Registration writes the same four collections as _AddInstance.
            if ( !mInstanceDict.ContainsKey( instanceId ) ) mInstanceDict.Add( instanceId , inst );
            if ( !mInstanceSet.Contains( inst ) ) {
                mInstanceSet.Add( inst );
                mInstanceList.Add( inst );
                mInstanceIds.Add( inst.instanceId );
            }
            inst.addedToManager = true;
            // The subclass hook runs before the instance's own callback, and both run after
            // registration.
            OnCreateInstance( inst );
            inst.OnCreatedInstance();

            var component = inst as Component;
            if ( component && !component.transform.parent )
                component.transform.SetParent( this.transform );

            return inst;
        }
        /// <summary>
        /// Needs a defaultPrefab; otherwise null.
        /// </summary>
        public virtual I CreateDefaultInstance ( Guid instanceId ) {
            if ( !defaultPrefab ) return null;
            return CreateInstance( defaultPrefab.templateId , instanceId );
        }

        // instance 제거
        public void RemoveInstance ( I inst ) {
            RemoveInstance( inst , true , 0f );
        }
        public void RemoveInstance ( I inst , bool destroy ) {
            RemoveInstance( inst , destroy , 0 );
        }
        public void RemoveInstance ( I inst , bool destroy , float delay ) {
            if ( inst == null || inst.instanceId == Guid.Empty ) return;

            // An id that is not registered stops here, so nothing is cleared or destroyed.
            if ( mInstanceDict.Remove( inst.instanceId ) == false ) return;
            if ( debug && !TemplateInstanceManagerExtension.ignoreLog )
                LogMon.Log( "<color=#00ffff>TemplateInstanceManager.RemoveInstance() : instance (" + inst.templateName + "," + inst.instanceId + ")</color>" );
            mInstanceSet.Remove( inst );
            mInstanceList.Remove( inst );
            mInstanceIds.Remove( inst.instanceId );
            // Network data is cleared while addedToManager is still true, then the flag drops and
            // the hooks run.
            inst.ClearNetworkData();
            inst.addedToManager = false;
            OnRemoveInstance( inst );
            inst.OnRemovedInstance();

            if ( AppManager.isRestarting ) {
                delay = 0.0f; // 재시작 하는 경우에는 네트워크 감시를 없애기 위해 삭제를 미루지 말아야 한다.
            }

            // The id is emptied after the hooks, so OnRemoveInstance and OnRemovedInstance still
            // see the old id.
            inst.instanceId = Guid.Empty;
            if ( inst.gameObject && destroy ) {
                // A delay is used only when this manager is active and enabled to run the
                // coroutine; for example, a delay of 2 on a disabled manager destroys at once.
                if ( delay > 0.0f && this.isActiveAndEnabled ) {
                    StartCoroutine( ProcessDestroy( inst , delay ) );
                } else {
                    Destroy( inst );
                }
            }
        }

        IEnumerator ProcessDestroy ( I inst , float delay ) {
            // A zero delay skips the wait and destroys on the first coroutine step.
            if ( delay > 0.0f ) {
                yield return UnityUtil.WaitForSeconds( delay , false );
            }
            Destroy( inst );
        }

        void Destroy ( I inst ) {
            // Skips an instance whose GameObject Unity has already destroyed.
            if ( inst == null || !inst.gameObject ) return;
            // 어플리케이션 종료 중인 경우 모든 캐시를 지우면서 trasform-parenet 순환참조가 발생 할 수 있다. 캐시를 지우면서 제거하면 문제 없음.
            if ( AppManager.isQuitting ) {
                ObjectCacheManager.WillDestroy( inst.gameObject );
                GameObject.Destroy( inst.gameObject );
            } else {
                _DestroyInstance( inst );
            }
        }

        // instance 제거
        public void RemoveInstance ( ITemplateInstanceBase inst , bool destroy ) {
            RemoveInstance( inst as I , destroy );
        }

        /// <summary>
        /// Snapshot list, because RemoveInstance edits mInstanceList during the loop.
        /// </summary>
        List<I> mTempInstances = new List<I>();
        // instance 모두 제거
        public void ClearInstance () {
            ClearInstance( true );
        }
        public void ClearInstance ( bool destroy ) {
            mTempInstances.Clear();
            I inst;
            foreach ( var item in mInstanceList ) {
                inst = item as I;
                if ( inst != null ) mTempInstances.Add( inst );
            }
            foreach ( var item in mTempInstances ) {
                // Each removal goes through RemoveInstance, so hooks, network clearing and
                // delay-free destruction apply to every instance.
                RemoveInstance( item , destroy );
            }
            mTempInstances.Clear();
            if ( mInstanceDict.Count != 0 ) LogMon.LogError( "TemplateManager.ClearInstance() error : instances exist yet (" + mInstanceDict.Count + ") !!!" );
        }

        // inspector view
        public override void OnDrawAdmin () {
            this.DrawAdmin();
        }
    }
}
