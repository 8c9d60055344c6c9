/*
 * Serializable references to character templates by Guid, each with a display name and a count,
 * plus a list that merges references per template. CharacterReferer stores the Guid as the string
 * templateId and resolves the Character through CharacterManager on read. CharacterRefererList
 * keeps characterList, which is serialized, and characterDict, a Guid index over the same objects,
 * in step. Adds and removes touch both collections, entries come from and go back to
 * ObjectPoolManager, and OnDeserialized rebuilds the dictionary from the list after JSON loading.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace NorneFen.GDK
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class CharacterReferer : IDataContainer
    {
        [Template(typeof(Character))]
        public string templateId;

        [DataObservable, JSONData, Newtonsoft.Json.JsonProperty]
        public string displayName;
        
        [JSONData, DataObservable, Newtonsoft.Json.JsonProperty]
        public int characterCount;

        [JSONData, Newtonsoft.Json.JsonProperty]
        public Guid templateGuid
        {
            // An empty templateId maps to Guid.Empty; any other value must parse as a Guid or the
            // Guid constructor throws.
            get
            { return string.IsNullOrEmpty(templateId) ? Guid.Empty : new Guid(templateId); }
            // Guid.Empty is stored as an empty string, matching the getter's mapping.
            set
            { templateId = value == Guid.Empty ? string.Empty : value.ToString(); }
        }

        Character mCharacter;

        [DataObservable]
        public Character character
        {
            get
            {
                // Fetches the template when none is cached, or when the cached one's templateId no
                // longer matches templateGuid, for example after templateId is changed or CopyFrom
                // runs.
                if (!mCharacter && templateGuid != Guid.Empty)
                    mCharacter = CharacterManager.instance.GetTemplate(templateGuid);
                else if (!mCharacter || mCharacter.templateId != templateGuid)
                    mCharacter = CharacterManager.instance.GetTemplate(templateGuid);

                return mCharacter;
            }
        }

        [DataObservable]
        public bool isValid { get { return character; } }

        public CharacterReferer()
        {
        }

        public CharacterReferer(Character character)
        {
            templateGuid = character.templateId;
            displayName = character.displayName;
            characterCount = 0;
        }

        public CharacterReferer(Guid templateId, string displayName)
        {
            templateGuid = templateId;
            this.displayName = displayName;
            characterCount = 0;
        }

        public void CopyFrom(CharacterReferer source)
        {
            // A null source resets every field to empty or zero; the cached character is kept
            // until the getter sees that the Guid differs.
            templateId = source != null ? source.templateId : string.Empty;
            displayName = source != null ? source.displayName : string.Empty;
            characterCount = source != null ? source.characterCount : 0;
        }

        public void Clear()
        {
            templateGuid = Guid.Empty;
            displayName = string.Empty;
            characterCount = 0;
            mCharacter = null;
        }
    }

    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class CharacterRefererList
    {
        [JsonProperty]
        public List<CharacterReferer> characterList = new List<CharacterReferer>();

        public Dictionary<Guid, CharacterReferer> characterDict = new Dictionary<Guid, CharacterReferer>();

        public CharacterRefererList()
        {
        }

        /// <summary>
        /// On finalization any entries still held are returned to the pool.
        /// </summary>
        ~CharacterRefererList()
        {
            Clear();
        }

        public void AddCharacter(Guid templateId, string displayName, int characterCount = 0)
        {
            CharacterReferer characterInfo;

            // An existing entry only accumulates the count and keeps the displayName from its
            // first add; for example, adding the same Guid with counts 2 and then 3 leaves one
            // entry with characterCount 5.
            if (!characterDict.TryGetValue(templateId, out characterInfo))
            {
                characterInfo = ObjectPoolManager.New<CharacterReferer>();

                characterInfo.templateGuid = templateId;
                characterInfo.displayName = displayName;

                characterDict.Add(templateId, characterInfo);
                characterList.Add(characterInfo);
            }

            characterInfo.characterCount += characterCount;
        }

        public void AddCharacters(CharacterRefererList characters)
        {
            // Merges another list entry by entry, summing counts for templates already present.
            for (int i = 0; i < characters.characterList.Count; i++)
            {
                AddCharacter(characters.characterList[i].templateGuid, characters.characterList[i].displayName, characters.characterList[i].characterCount);
            }
        }

        public void RemoveCharacter(Guid templateId)
        {
            CharacterReferer characterRef;

            if (!characterDict.TryGetValue(templateId, out characterRef))
                return;

            characterDict.Remove(templateId);

            characterList.Remove(characterRef);

            // The removed referer goes back to the pool, so callers must not keep using it.
            ObjectPoolManager.Return(characterRef);
        }

        public void Clear()
        {
            for (int i = 0; i < characterList.Count; i++)
            {
                ObjectPoolManager.Return(characterList[i]);
            }

            characterList.Clear();
            characterDict.Clear();
        }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            // Only characterList is serialized, so the index is rebuilt here; a Guid that appears
            // twice in the list makes Dictionary.Add throw.
            characterDict.Clear();

            for (int i = 0; i < characterList.Count; i++)
            {
                characterDict.Add(characterList[i].templateGuid, characterList[i]);
            }
        }
    }
}
