/*
 * Defines the abstract room: a template instance with a name, a capacity, member ids and string
 * options, each tagged with a NetworkData key from the enum below. Member storage and the join,
 * leave, relay and owner actions are left to subclasses. The memberIds property converts members
 * to and from GuidList pairs, so a received id list resolves into member instances that are added
 * through _AddMember.
 */
using System;
using System.Collections.Generic;

namespace NorneFen.GDK
{
    [UnityEngine.AddComponentMenu("NorneFen/NorneFen.GDK.Room")]
    [NetworkDataContainerBranch("Room")]
    public abstract class RoomBase : TemplateAndInstance<RoomBase>
    {
        /// <summary>
        /// The numbers are cast to byte for the NetworkData attributes below, so each must stay
        /// distinct and fit in 0 to 255.
        /// </summary>
        public enum NetworkData : int
        {
            RoomName = 21,
            Capacity = 22,
            Members = 23,
            Options = 24,
        }

        /// <summary>
        /// A room has no login user; this always returns null.
        /// </summary>
        public override LoginUser loginUser { get { return null; } }

        public abstract Type memberType { get; }
        public abstract string memberTemplateType { get; }

        #region NetworkData

        [NetworkData((byte)NetworkData.RoomName)]
        [DataObservable]
        public string roomName
        {
            get { return mRoomName; }
            set { this.CheckUpdateData("roomName", ref mRoomName, value); }
        }
        private string mRoomName;

        [DataObservable]
        [NetworkData((byte)NetworkData.Capacity)]
        public int capacity
        {
            get { return _capacity; }
            set { this.CheckUpdateData("capacity", ref _capacity, value); }
        }
        [UnityEngine.SerializeField]
        private int _capacity;

        [NetworkData((byte)NetworkData.Members)]
        public GuidList[] memberIds
        {
            get { return _GetMemberIds(); }
            // The setter only adds: with RoomGeneric's _AddMember, members already in the room are
            // turned away by its duplicate check and no join hooks run. Current members missing
            // from the value are not removed. force skips the capacity check.
            set
            {
                for (int i = 0; i < value.Length; ++i)
                {
                    var memberIdPair = value[i];
                    var member = TemplateInstanceExtension.GetOrCreateTemplateInstance(memberTemplateType, memberIdPair.guid1, memberIdPair.guid2) as IRoomMember;
                    if (member == null)
                    {
                        LogMon.LogError("RoomBase.set_memberIds error : can't get member !!!");
                    }
                    else
                    {
                        _AddMember(member, true);
                    }
                }
            }
        }
        protected abstract GuidList[] _GetMemberIds();

        [NetworkData((byte)NetworkData.Options)]
        public Dictionary<string, string> optionDict = new Dictionary<string, string>();

        #endregion NetworkData

        #region member action

        protected abstract bool _AddMember(IRoomMember member, bool force = false);
        public abstract bool _JoinMember(IRoomMember member);
        public abstract bool _LeaveMember(IRoomMember member);

        public abstract void _RelayRoom(Guid senderMemberId, byte[] data, int dataType);
        public abstract void _OwnerMember(Guid memberId);

        #endregion member action

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
        }
    }
}
