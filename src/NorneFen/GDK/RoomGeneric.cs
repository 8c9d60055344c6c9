/*
 * Implements the room for one member type T, keeping members in a list. JoinMember and LeaveMember
 * are the checked paths: they update the list, then call the room's hook followed by the member's
 * OnJoinRoom or OnLeaveRoom. The underscore-prefixed overrides cast an IRoomMember to T and
 * forward to them. Relay and owner events go straight to overridable hooks.
 */
using System;
using System.Collections.Generic;

namespace NorneFen.GDK
{
    public class RoomGeneric<T> : RoomBase where T : class, IRoomMember
    {
        public List<T> memberList = new List<T>();

        /// <summary>
        /// Static in a generic class, so one cached branch name is shared by all rooms with the
        /// same T.
        /// </summary>
        private static string mMemberTemplateType;
        private List<GuidList> mGuidList = new List<GuidList>();

        public override Type memberType { get { return typeof(T); } }
        public override string memberTemplateType
        {
            get
            {
                // A failed lookup is not cached, so the error is logged again on each read, and
                // the memberIds setter then passes null as the template type.
                if (mMemberTemplateType == null)
                {
                    var dataClass = ManagerBase<DataManager>.instance.GetDataClass(memberType);
                    if (dataClass.networkBranch == null)
                    {
                        LogMon.LogError("RoomBase.get_memberTemplateType error : memberType(" + memberType + ") is not a network branch type !!!");
                        return null;
                    }
                    mMemberTemplateType = dataClass.networkBranch.branchName;
                }
                return mMemberTemplateType;
            }
        }

        public int memberCount { get { return memberList.Count; } }

        /// <summary>
        /// Refills one reusable list, skipping null entries, and returns a new array built from it.
        /// </summary>
        protected override GuidList[] _GetMemberIds()
        {
            mGuidList.Clear();
            for (int i = 0; i < memberList.Count; ++i)
            {
                if (memberList[i] == null)
                {
                    continue;
                }
                mGuidList.Add(memberList[i].idPair);
            }
            return mGuidList.ToArray();
        }

        #region AddMember

        /// <summary>
        /// Rejects, with a warning and false, a member that is not a T (including null) and one
        /// already in the list, and applies the capacity check unless force is set. Only the list
        /// changes; no hooks run.
        /// </summary>
        protected override bool _AddMember(IRoomMember _member, bool force = false)
        {
            var member = _member as T;
            if (member == null)
            {
                LogMon.LogWarning("RoomGeneric._AddMember() warning : member (" + (_member != null ? _member.debugInfo : "null") + ") is not member type (" + memberType + ") for room (" + debugInfo + ") !!!", this);
                return false;
            }
            if (memberList.Contains(member))
            {
                LogMon.LogWarning("RoomGeneric._AddMember() warning : member (" + member.debugInfo + ") is already added to room (" + debugInfo + ") !!!", this);
                return false;
            }
            if (!force && memberList.Count > capacity)
            {
                LogMon.LogWarning("RoomGeneric.AddMember() warning : room (" + debugInfo + ") is full !!!", this);
                return false;
            }
            memberList.Add(member);
            return true;
        }

        #endregion AddMember

        public override void _OwnerMember(Guid memberId)
        {
            OnOwnerMember(memberId);
        }

        public override void _RelayRoom(Guid senderMemberId, byte[] data, int dataType)
        {
            OnRelayRoom(senderMemberId, data, dataType);
        }

        #region OnEvents

        protected virtual void OnJoinMember(T member) { }
        protected virtual void OnLeaveMember(T member) { }

        protected virtual void OnOwnerMember(Guid memberId) { }
        protected virtual void OnRelayRoom(Guid senderMemberId, byte[] data, int dataType) { }

        #endregion OnEvents

        #region member action

        public bool IsMember(T member) { return memberList.Contains(member); }
        /// <summary>
        /// A member that is not a T arrives as null and is refused by _AddMember.
        /// </summary>
        public override bool _JoinMember(IRoomMember member) { return JoinMember(member as T); }
        public bool JoinMember(T member)
        {
            // Returns false once the count reaches capacity, e.g. capacity 4 with 4 members,
            // before _AddMember is tried.
            if (memberCount >= capacity)
            {
                return false;
            }
            if (!_AddMember(member))
            {
                return false;
            }
            // The member is already in memberList when both hooks run; the room's hook goes first.
            OnJoinMember(member);
            member.OnJoinRoom(this);
            return true;
        }

        public override bool _LeaveMember(IRoomMember member) { return LeaveMember(member as T); }
        public bool LeaveMember(T member)
        {
            if (!IsMember(member))
            {
                return false;
            }
            // Removed before the hooks, so IsMember is false inside OnLeaveMember and OnLeaveRoom.
            memberList.Remove(member);
            OnLeaveMember(member);
            member.OnLeaveRoom(this);
            return true;
        }

        #endregion member action
    }
}
