/*
 * Ties an item to an NPC character instance, either created fresh from npcTemplate by
 * MakeNPCInstance or looked up through the id pair carried under network key 71. The instance is
 * bound only once, and the NPC is pointed back at this item.
 */
using NorneFen;
using Newtonsoft.Json;

namespace TORRILIO
{
    public class ItemNPC : Item
    {
		// 네트워크 데이터 키 목록
		public enum NetworkData : int
		{
			NpcId =				71,
		}
		
        #region : Field, Property :

        [TemplateAttribute(typeof(NPC))]
        public NPC npcTemplate;

		private NPC mNPCInstance;

		public NPC npcInstance
		{
			get { return mNPCInstance; }
		}

		[NetworkData((byte)NetworkData.NpcId, false, false, false)]
		public GuidList npcId
		{
			get
			{
				// Without an instance, the id reads as GuidList.Empty.
				return (npcInstance != null ? npcInstance.idPair : GuidList.Empty);
			}
			set
			{
				// Setting the current id again does nothing, and a different id is refused once an
				// instance exists.
				if (npcId == value)
					return;

				if (npcInstance != null)
				{
					LogMon.LogError("ItemNPC.set_npcId error : npcInstance already exist !!!");
					return;
				}
				
				this.MakeDirty(0.0f);
				mNPCInstance = CharacterManager.instance.GetOrRequestNetworkInstance(value.guid2, value.guid1, false, true) as NPC;
				if(mNPCInstance != null)
                {
                    // The lookup may return null, in which case the item stays unbound and a later
                    // set can try again.
                    mNPCInstance.npcItem = this;
                }
			}
		}

        #endregion

        #region : Member Function :

        public void MakeNPCInstance()
        {
            if (npcInstance != null)
                return;

            if (npcTemplate == null)
            {
                LogMon.LogError("ItemNPC.MakeNPCInstance() error : npcTemplate is NULL !!!");
                return;
            }

            mNPCInstance = CharacterManager.instance.CreateInstance(npcTemplate.templateId, System.Guid.NewGuid()) as NPC;
            mNPCInstance.npcItem = this;
        }

        #endregion
    }
}
