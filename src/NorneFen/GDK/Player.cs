/*
 * Networked player that owns a set of characters and a timer collection, and links itself to a
 * login user. Characters are indexed by instance id in a dictionary kept alongside an ordered
 * list. AddCharacter, RemoveCharacter and ClearCharacters update both together, and the networked
 * id list is built from them and written back into them. Setting userId looks up the login user,
 * which in turn sets the cached id and playerName. ProcessSetupPlayer requests the player's
 * network data, waits for it and for every character's data, then enables the timers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using ResponsePacket = NorneFen.Network.ResponsePacket;

namespace NorneFen.GDK
{
    [AddComponentMenu("NorneFen/NorneFen.GDK.Player")]
    [NetworkDataContainerBranch("Player")]
    public class Player : TemplateAndInstance<Player>, ITimerSetter, IRoomMember
    {
        /// <summary>
        /// Byte keys for the networked properties below.
        /// </summary>
        public enum NetworkData
        {
            CharacterIdList = 21,
            Timers = 22
        }

        private LoginUser mLoginUser;

        /// <summary>
        /// Players do not accept individual timers; each call only logs an error.
        /// </summary>
        public virtual void SetTimer(Timer timer) { LogMon.LogError("Character.SetTimer() error : can't set timer Timer (" + timer.timerName + ") !!!"); }
        public RoomBase room { get; set; }

        public virtual void OnJoinRoom(RoomBase room) { }
		public virtual void OnLeaveRoom(RoomBase room) { }

        public override LoginUser loginUser { get { return this.mLoginUser; } }

        System.Guid mUserId;
        public override System.Guid userId
        {
            get
            {
                // Reads the login user's id, not mUserId, so it is Empty while no login user is
                // set.
                return (this.loginUser == null ? System.Guid.Empty : this.loginUser.userId);
            }

            set
            {
                // An unchanged id stops here. Otherwise the user is fetched from LoginManager when
                // one exists, and SetLoginUser then rewrites mUserId from that user.
                if(!this.CheckUpdateData(null, ref this.mUserId, value))
                {
                    return;
                }

                if(LoginManager.instance)
                {
                    this.SetLoginUser(LoginManager.instance.GetUser(this.mUserId));
                }
            }
        }

        string mPlayerName;
        [DataObservable] public string playerName { get { return this.mPlayerName; } set { this.CheckUpdateData("playerName", ref this.mPlayerName, value); } }

		List<Character> mCharacterList = new List<Character>();
		public List<Character> characterList { get { return this.mCharacterList; } }

        Dictionary<System.Guid, Character> mCharacterDict = new Dictionary<System.Guid, Character>();
        
        [NetworkData((byte)NetworkData.CharacterIdList, false)]
        public GuidList[] characterIdList
        {
            get
            {
                // Null character slots are skipped, and each entry pairs the instance id with the
                // template id.
                List<GuidList> idList = new List<GuidList>();

                for(int i = 0; i < this.characterList.Count; ++i)
                {
                    if(!this.characterList[i])
                    {
                        continue;
                    }

                    idList.Add(new GuidList(this.characterList[i].instanceId, this.characterList[i].templateId));
                }
                
                return idList.ToArray();
            }

            set
            {
                // Replaces the whole set: both collections are emptied first, then each id pair is
                // resolved in order.
                this.mCharacterDict.Clear();
                this.mCharacterList.Clear();

                for(int i = 0; i < value.Length; ++i)
                {
                    GuidList characterId = value[i];
                    // guid1 is the instance id and guid2 the template id, matching the getter.
                    Character character = CharacterManager.instance.GetInstance(characterId.guid1);
                    
                    if(!character)
                    {
                        // A missing instance is created from template guid2 with instance id
                        // guid1; if creation fails, it is logged and skipped.
                        character = CharacterManager.instance.CreateInstance(characterId.guid2, characterId.guid1);
                        
                        if(!character)
                        {
                            LogMon.LogError("Player.set_characterIdList error : RequestNetworkInstance() failed !!!");
                            continue;
                        }
                    }
                    
                    // For duplicate instance ids, only the first entry is kept.
                    if(this.mCharacterDict.ContainsKey(characterId.guid1))
                    {
                        LogMon.LogWarning("Player.set_characterIdList warning : GUID(" + characterId.guid1 + ") is already added !!!");
                        continue;
                    }
                    
                    // Adds with loadData set, so each character loads its network data unless it
                    // is already server data or is already loading.
                    this.AddCharacter(character, true, false);
                }
            }
        }
        
        private Timers _timers = new Timers();
        [NetworkData((byte)NetworkData.Timers, true)][DataObservable]
        public Timers timers
        {
            get
            {
                return this._timers;
            }
            
            set
            {
                Timers oldValue = this._timers;
                
                // Listeners on the new collection are notified only when the value actually
                // changed and is not null.
                if(this.CheckUpdateData("timers", ref this._timers, value) && this._timers != null)
                {
                    this._timers.onChangedTimers.Invoke(value);
                }
            }
        }

        [DataObservable]
        public bool isLoadingCharacters
        {
            get
            {
                // True while any non-null character is still loading its network data;
                // ProcessSetupPlayer waits on this.
                for(int i = 0; i < this.characterList.Count; ++i)
                {
                    Character character = this.characterList[i];

                    if(!character)
                    {
                        continue;
                    }
                    
                    if(character.IsLoadingNetworkData())
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        private Character mCurrentCharacter = null;
        [DataObservable]
        public Character currentCharacter { get { return this.mCurrentCharacter; } }

        protected virtual void OnReceivePlayerData(NorneFen.Network.RequestPacket request, ResponsePacket response)
        {
        }

        protected virtual void OnChangeLoginUser(LoginUser oldUser)
        {
        }
        
        protected virtual void OnAddCharacter(Character character)
        {
        }
        
        protected virtual void OnRemoveCharacter(Character character)
        {
        }

        protected virtual void Awake()
        {
            // Links the timers back to this player.
            this.timers.templateInstance = this;
        }

        protected virtual void Start()
        {
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.timers.Clear();
        }

        protected virtual void LateUpdate()
        {
        }
        
        /// <summary>
        /// Reused buffer for the debug list of character ids.
        /// </summary>
        private StringBuilder sb = new StringBuilder();

        public void SetLoginUser(LoginUser loginUser)
        {
            LoginUser oldValue = this.mLoginUser;

            // An unchanged user returns early, leaving the id, the name and OnChangeLoginUser
            // untouched.
            if(!this.CheckUpdateData(null, ref this.mLoginUser, loginUser))
            {
                return;
            }

            // A null user resets the id to Empty and the name to an empty string.
            this.mUserId = this.loginUser == null ? System.Guid.Empty : this.loginUser.userId;
            this.playerName = this.loginUser == null ? string.Empty : this.loginUser.userName;

            this.OnChangeLoginUser(oldValue);
        }

        public virtual IEnumerator ProcessSetupPlayer()
        {
            // Requests this player's data by idPair; OnReceivePlayerData receives the response.
            PlayerManager.instance.GetOrRequestNetworkInstance(this.idPair, true, true, this.OnReceivePlayerData);

            // Waits one frame at a time, first for the player's own data, then for the characters'
            // data.
            while(this.IsLoadingData())
            {
                yield return null;
            }
            
            while(this.isLoadingCharacters)
            {
                yield return null;
            }
            
            // Timers are enabled only after all the data has arrived.
            this.timers.timerValid = true;

            if(AppManager.debugMode)
            {
                this.sb.Length = 0;
                string list = string.Empty;

                for(int i = 0; i < this.characterList.Count; ++i)
                {
                    Character character = this.characterList[i];

                    if(!character)
                    {
                        continue;
                    }

                    // Each id goes on its own line, so an empty result means there are no non-null
                    // characters.
                    this.sb.Append("\n" + character.instanceId);
                }

                list = this.sb.ToString();

                if(String.IsNullOrEmpty(list))
                {
                    LogMon.Log("Player.ProcessSetupPlayer() : loaded with no characters");
                }
                else
                {
                    LogMon.Log("Player.ProcessSetupPlayer() : loaded with characters" + list);
                }
            }
        }
        
        public void AddCharacter(Character character, bool loadData = false, bool createNew = false)
        {
            // An instance id that is already present does nothing: no parenting, callbacks or
            // dirty marking.
            if(this.mCharacterDict.ContainsKey(character.instanceId))
            {
                return;
            }
            
            // A character with no parent is placed under the player's transform; one that already
            // has a parent keeps it.
            if(!character.transform.parent)
            {
                character.transform.SetParent(this.transform);
            }
            
            this.mCharacterDict.Add(character.instanceId, character);
            this.mCharacterList.Add(character);

            character.player = this;
            
            this.OnAddCharacter(character);
            
            if(loadData) // 캐릭터 로드
            {
                // Network data is loaded only when it is not server data yet and no load is
                // running.
                if(!character.networkDataStatus.isServerData &&
                    !character.IsLoadingData())
                {
                    character.LoadNetworkData();
                }
            }
            else if(createNew) // 캐릭터 생성
            {
                // A new character marks both the player and the character dirty with -1; an
                // existing one marks only the player, with 0.
                this.MakeDirty(-1);
                character.MakeDirty(-1);
            }
            else // 기존 캐릭터로 설정
            {
                this.MakeDirty(0);
            }
        }
        
        public void RemoveCharacter(Character character)
        {
            // An unknown character returns early, with no callbacks or dirty marking.
            if(!this.mCharacterDict.Remove(character.instanceId))
            {
                return;
            }
            
            this.mCharacterList.Remove(character);
            
            // Clears the back-reference only if it still points to this player.
            if(character.player == this)
            {
                character.player = null;
            }
            
            this.OnRemoveCharacter(character);
            
            this.MakeDirty(0);
        }
        
        public Character GetCharacter(System.Guid instanceId)
        {
            Character character;
            
            if(!this.mCharacterDict.TryGetValue(instanceId, out character))
            {
                return null;
            }

            return character;
        }

        public Character GetCharacterByTemplate(System.Guid templateId)
        {
            // Linear search that returns the first match in list order, or null.
            for(int i = 0; i < this.characterList.Count; ++i)
            {
                Character character = this.characterList[i];

                if(character.templateId == templateId)
                {
                    return character;
                }
            }
            
            return null;
        }

        public Character SelectCharacter(System.Guid instanceId)
        {
            Character character = this.GetCharacter(instanceId);

            if(!character)
            {
                return null;
            }

            // Only characters in this player's dictionary can be selected; a miss leaves the
            // current character unchanged.
            this.mCurrentCharacter = character;

            return character;
        }
        
        List<Character> mTempCharacterList = new List<Character>();
        public void ClearCharacters(bool destroy)
        {
        	// Iterates over a copy, so the loop does not depend on characterList staying unchanged
        	// during the calls below.
        	this.mTempCharacterList.Clear();

        	for(int i = 0; i < this.characterList.Count; ++i)
        	{
        		this.mTempCharacterList.Add(this.characterList[i]);
        	}
            
            for(int i = 0; i < this.mTempCharacterList.Count; ++i)
            {
            	Character character = this.mTempCharacterList[i];

                if(character.player == this)
                {
                	character.player = null;
                }

                if(destroy)
                {
                    // With destroy set, each character is also removed from CharacterManager.
                    CharacterManager.instance.RemoveInstance(character, true);
                }
            }
            
            // Unlike RemoveCharacter, no OnRemoveCharacter callbacks or dirty marking happen here.
            this.mCharacterDict.Clear();
            this.mCharacterList.Clear();
        }
    }
}
