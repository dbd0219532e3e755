using System;
using System.Collections.Generic;
using Artemis;

namespace Fenratro.Data
{
    /// <summary>
    /// The party: members by entity id, each with its character id.
    /// </summary>
    public interface ITeammate
    {
        /// <summary>
        /// Raised with the entity id of a member who joins.
        /// </summary>
        event Action<string> OnTeammateAddedByEntityId;

        /// <summary>
        /// Raised with the entity id of a member who leaves.
        /// </summary>
        event Action<string> OnTeammateRemovedByEntityId;

        AddTeammateResult AddByEntityID(string entityId);

        bool RemoveByEntityID(string entityId);

        bool RemoveByCharacterID(string characterId);

        /// <summary>
        /// Whether the id is the entity id or the character id of a member.
        /// </summary>
        bool Contains(string id);

        bool ContainsCharacterId(string characterId);

        bool ContainsEntityID(string entityId);

        /// <summary>
        /// The members' entities; null when one of them no longer exists.
        /// </summary>
        IEnumerable<Entity> GetAllEntities();

        /// <summary>
        /// A component of every member; null when one of them lacks it.
        /// </summary>
        IEnumerable<T> GetAllData<T>() where T : class, global::Artemis.Interface.IComponent;

        IEnumerable<string> GetAllEntityId();

        /// <summary>
        /// Queues the talk a member has for the moment (joining, leaving, resting, an area's
        /// friendliness) and plays it shortly after.
        /// </summary>
        void ShowInteractDialog(string characterID, InteractTriggerTime triggerTime, InteractTriggerType triggerType, Area? area = Area.江湖散人);

        /// <summary>
        /// Plays the next queued talk when the world is shown (InGame) and no other one plays.
        /// </summary>
        void StartInteractTalk();
    }
}
