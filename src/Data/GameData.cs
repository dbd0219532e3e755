using System;
using System.Collections.Generic;
using System.Linq;
using Artemis;
using Fenratro.Battle;
using Fenratro.Features;
using Fenratro.Features.Wearing;
using Fenratro.FSM.Player;
using Fenratro.Utility;
using RootMotion.FinalIK;
using MessagePack;
using UnityEngine;

namespace Fenratro.Data
{
    /// <summary>
    /// The state of one game, what a save holds: the characters, the player's place, time,
    /// inventory, quests, party, flags, unlocked teleporters and nicknames, and the NPCs' and event
    /// boxes' saved state. A new game starts from GameConfig's defaults.
    /// </summary>
    [MessagePackObject(true)]
    public class GameData
    {
        public CharacterDictionary Character { get; set; } = new CharacterDictionary();

        /// <summary>
        /// The player character's bag.
        /// </summary>
        [IgnoreMember]
        public Inventory PlayerInventory => Game.Character[GameConfig.PlayerTag].Inventory;

        public Vector3 PlayerPostioion { get; set; } = GameConfig.PlayerPosition;

        public float PlayerDirection { get; set; }

        public string PlayerAreaId { get; set; } = string.Empty;

        public string PlayerAnimationMapping { get; set; } = string.Empty;

        public DateTime GameWorldTime { get; set; } = GameConfig.DefaultWorldTime;

        public int DaysFromBeginning { get; set; } = 1;

        /// <summary>
        /// Time played in the world, counted by the boot while the game is in InGame.
        /// </summary>
        public TimeSpan TotalTime { get; set; }

        public GameDifficulty Difficulty { get; set; } = GameDifficulty.Normal;

        public EventBasedList<TimeToken> TimeTokens { get; set; } = new EventBasedList<TimeToken>();

        /// <summary>
        /// The blackboard's entries, restored into Game.Blackboard when a game loads.
        /// </summary>
        public Dictionary<string, object> Flag { get; set; } = new Dictionary<string, object>();

        public QuestData Quest { get; set; } = new QuestData();

        public HearsayData Hearsay { get; set; } = new HearsayData();

        public List<string> Teammates { get; set; } = new List<string>();

        public List<string> AvailableTeleporters { get; set; } = new List<string>();

        public List<string> AvailableNicknames { get; set; } = new List<string>();

        public List<string> RumorDontRepearing { get; set; } = new List<string>();

        public Dictionary<Area, int> AreaFriendly { get; set; } = new Dictionary<Area, int>();

        public Dictionary<string, List<string>> DisabledAchievementFlags { get; set; } = new Dictionary<string, List<string>>();

        /// <summary>
        /// NPC id to the hour at which its behaviour is checked again.
        /// </summary>
        public Dictionary<string, int> WaitForBehaviorCheckList { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// Character id to (buff id, turns left, whether it is a food buff of the inner art).
        /// </summary>
        public EventBasedDictionary<string, (string Type, int Time, bool Opposite)> NormalBuffers { get; set; }
            = new EventBasedDictionary<string, (string Type, int Time, bool Opposite)>();

        public Dictionary<string, string[]> SkillShortcut { get; set; } = new Dictionary<string, string[]>();

        public Dictionary<string, string> SkillCounter { get; set; } = new Dictionary<string, string>();

        public float SkillExpDistributionRate { get; set; } = 0.5f;

        public Dictionary<string, List<EntitySaveData>> NpcEntitiesSaveData { get; set; } = new Dictionary<string, List<EntitySaveData>>();

        public Dictionary<string, List<EntitySaveData>> EventCubeEntitiesSaveData { get; set; } = new Dictionary<string, List<EntitySaveData>>();

        public string ModId { get; set; } = string.Empty;

        public string ModName { get; set; } = string.Empty;

        public string ScreenShot { get; set; } = string.Empty;

        public Vector2 ScreenShotSize { get; set; }

        [IgnoreMember]
        public string TrackedQuestID => Quest.TrackedQuestID;

        [IgnoreMember]
        public bool IsPendingSaveGame { get; set; }

        [IgnoreMember]
        public bool IsPendingTalk { get; set; }

        /// <summary>
        /// Talks waiting to be played: (character id, talk id).
        /// </summary>
        [IgnoreMember]
        public Queue<(string, string)> PendingTalkItemId { get; } = new Queue<(string, string)>();

        /// <summary>
        /// The player's character, set when the player's entity is made.
        /// </summary>
        [IgnoreMember]
        public Character Player { get; private set; }

        /// <summary>
        /// Lua scripts that receive the game's events: the achievement and normal-event scripts and
        /// the nicknames' scripts, each by id.
        /// </summary>
        [IgnoreMember]
        private readonly Dictionary<string, BattleBuffer> luaEvents = new Dictionary<string, BattleBuffer>();

        public void AddLuaEvnet(BattleBuffer buffer)
        {
            luaEvents[buffer.Id] = buffer;
        }

        /// <summary>A character's title script; a character without a title (taken off or unknown) has none.</summary>
        public void AddLuaEvnet(string id, NicknameItem nickname)
        {
            if (nickname != null)
            {
                luaEvents[id] = new BattleBuffer(nickname);
            }
        }

        public void RemoveLuaEvnet(string id)
        {
            BattleBuffer buffer;
            if (luaEvents.TryGetValue(id, out buffer))
            {
                luaEvents.Remove(id);
                buffer.Dispose();
            }
        }

        /// <summary>
        /// Sends a game event to every Lua script that handles it.
        /// </summary>
        public void OnEvent(BattleEventType type, params object[] args)
        {
            foreach (var buffer in luaEvents.Values.ToArray())
                buffer[type]?.Invoke(args);
        }

        /// <summary>
        /// A teammate who leaves is no longer in the saved party.
        /// </summary>
        public void TemmateRemove(string entityId)
        {
            Teammates.Remove(entityId);
        }

        /// <summary>
        /// Sets every food buff's remaining time to the value.
        /// </summary>
        public void SetAllNormalBufferValue(int value)
        {
            foreach (var key in NormalBuffers.Keys.ToArray())
            {
                var buffer = NormalBuffers[key];
                NormalBuffers[key] = (buffer.Type, value, buffer.Opposite);
            }
        }

        /// <summary>
        /// Makes the player as the scene's player object held it: the default appearance when the
        /// character has none, the body tagged with the player
        /// tag (collider, rigidbody, animator and IK on its model), the entity's position,
        /// animation and character data, and the player's state machine, which starts parked
        /// until Loading resumes it.
        /// </summary>
        public PlayerStateMachine CreatePlayer(Entity entity, Character character)
        {
            SetPlayer(entity, new CharacterData(character));

            var body = new GameObject(GameConfig.PlayerTag) { tag = GameConfig.PlayerTag };
            // The capsule stands on the body's origin, the feet, as a character's does.
            var capsule = body.AddComponent<CapsuleCollider>();
            capsule.center = Vector3.up * capsule.height * 0.5f;
            body.AddComponent<Rigidbody>();
            body.AddComponent<WaterRipple>();
            body.transform.position = PlayerPostioion;
            body.transform.eulerAngles = new Vector3(0f, PlayerDirection, 0f);
            var model = new GameObject("Model");
            model.transform.SetParent(body.transform, false);
            var animator = model.AddComponent<Animator>();
            animator.runtimeAnimatorController = new AnimatorOverrideController();
            model.AddComponent<GrounderFBBIK>();
            model.AddComponent<FullBodyBipedIK>();

            var position = new PositionComponent { Position = body.transform.position, Forward = body.transform.forward };
            entity.AddComponent(position);
            entity.AddComponent(new PlayerAnimationComponent(animator));

            // The player is dressed by its appearance row, the default one for a new character.
            if (string.IsNullOrEmpty(character.AppearanceID))
            {
                character.AppearanceID = GameConfig.PlayerAppearanceId;
            }
            var avatar = new AvatarComponent(model);
            entity.AddComponent(avatar);
            avatar.Apply(Game.Data.Get<AppearanceItem>(character.AppearanceID));
            avatar.SetCharacterData(character);

            var fsm = PlayerStateMachineBuilder.Build(Game.MainObject);
            fsm.Player = body;
            return fsm;
        }

        /// <summary>
        /// Gives the player's entity its character data and makes that character the player.
        /// </summary>
        public void SetPlayer(Entity entity, CharacterData data)
        {
            entity.AddComponent(data);
            Player = data.Character;
        }
    }
}
