/*
 * Keeps the live set of characters and ties each one to the shared CharacterEventHandler. The
 * indexer creates a missing character on demand through the factory. Every path that adds a
 * character runs AddEvent, which replays saved bonuses and subscribes the handlers, and removal
 * unsubscribes them. Reset must be called before Add, Remove or the indexer, since those use dict
 * without a null check; only ContainsKey tolerates a null dict.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using MessagePack;
using MessagePack.Resolvers;
using Fenratro.Data.Converter;
using Fenratro.Resource;
using Fenratro.Utility;
using Newtonsoft.Json.Linq;

namespace Fenratro.Data
{
    public class CharacterManager
    {
        public CharacterFactory Factory { get; private set; }
        
        private CharacterEventHandler eventHandler;
        private IDictionary<string, Character> dict;
        
        /// <summary>
        /// Reading an unknown id builds it from its template. Factory or initialization errors are
        /// rethrown with the id and the inner exception's text.
        /// </summary>
        public Character this[string index]
        {
            get
            {
                if (!dict.ContainsKey(index))
                {
                    try
                    {
                        Character character = Factory.Create(index);
                        Add(index, character);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception($"建立角色的過程中發生錯誤 ID = {index} , 其他資訊: {ex}");
                    }
                }
                return dict[index];
            }
            // Assigning replaces any existing entry, removing its handlers first; assigning null
            // only removes the entry.
            set
            {
                if (dict.ContainsKey(index) && dict[index] != null)
                {
                    Remove(index);
                }
                if (value != null)
                {
                    Add(index, value);
                }
            }
        }

        public CharacterManager(CharacterFactory factory, CharacterEventHandler eventHandler)
        {
            Factory = factory;
            this.eventHandler = eventHandler;
        }

        [Sample]
        public void Reset(IDictionary<string, Character> dict)
        {
            // Handlers are detached from the old set before switching, so characters from a
            // previous set no longer call back. Every character in the new set then goes through
            // AddEvent, including OnInitial.
            if (this.dict != null)
            {
                foreach (var character in this.dict)
                {
                    RemoveEvent(character.Value);
                }
            }

            this.dict = dict;

            foreach (var character in this.dict)
            {
                AddEvent(character.Value);
            }
        }

        public bool ContainsKey(string id)
        {
            if (dict == null)
                return false;

            return dict.ContainsKey(id);
        }

        /// <summary>
        /// An existing id is removed first, so the replaced character loses its handlers. Key
        /// comparison follows the passed dictionary, which is case-insensitive for a
        /// CharacterDictionary.
        /// </summary>
        public void Add(string id, Character character)
        {
            if (dict.ContainsKey(id))
            {
                Remove(id);
            }

            AddEvent(character);

            dict.Add(id, character);
        }

        private void AddEvent(Character character)
        {
            // Initialization runs before the handlers are subscribed.
            eventHandler.OnInitial(character);

            character.NeigongChange += eventHandler.NeigongChangeDelegate;
            character.SkillLearned += eventHandler.SkillLearnedDelegate;
            character.NicknameChange += eventHandler.NicknameChangeDelegate;
            character.NpcDataChange += eventHandler.NpcDataChangeDelegate;
            character.IconCreate += eventHandler.IconCreateDelegate;
            character.ExpGain += eventHandler.ExpGainDelegate;
        }

        public bool Remove(string id)
        {
            if (!dict.ContainsKey(id))
                return false;

            RemoveEvent(dict[id]);

            return dict.Remove(id);
        }

        private void RemoveEvent(Character character)
        {
            character.NeigongChange -= eventHandler.NeigongChangeDelegate;
            character.SkillLearned -= eventHandler.SkillLearnedDelegate;
            character.NicknameChange -= eventHandler.NicknameChangeDelegate;
            character.NpcDataChange -= eventHandler.NpcDataChangeDelegate;
            character.IconCreate -= eventHandler.IconCreateDelegate;
            character.ExpGain -= eventHandler.ExpGainDelegate;
        }
    }
}
