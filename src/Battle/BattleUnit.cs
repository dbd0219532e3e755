using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Artemis;
using Artemis.Interface;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.UI.Battle;
using Fenratro.Utility;
using MoonSharp.Interpreter;
using UniRx.Async;
using UnityEngine;

namespace Fenratro.Battle
{
    /// <summary>
    /// One fighter in a battle, the battle component of its entity. It starts from its
    /// character's values and keeps its own battle values (HP, MP, AP, debuffs and the other
    /// BattleProperty values) until the battle ends.
    /// </summary>
    [MoonSharpUserData]
    public class BattleUnit : IGameComponent, IComponent, IBattleComponent
    {
        /// <summary> AP a unit has at most when its character gives none. </summary>
        public const int DefaultMaxAP = 10;

        /// <summary> A debuff at this value or more is half accumulated. </summary>
        public const int DebuffHalfThreshold = 50;

        /// <summary> A debuff at this value or more is fully accumulated. </summary>
        public const int DebuffAllThreshold = 100;

        private const float DieDuration = 1.5f;

        private readonly IDataProvider data;

        private readonly EnumArray<BattleProperty, int> properties = new EnumArray<BattleProperty, int>();

        private readonly int maxHP;
        private readonly int maxMP;
        private readonly int maxAP;

        #region Identity
        public string Id { get; set; }

        public string Name { get; set; }

        public Character Character { get; private set; }

        public CreatureType CreatureType { get; set; }

        public Party UnitParty { get; set; }

        public Sprite Portrait { get; set; }

        public Inventory Inventory { get; set; }

        public List<Area> Area { get; set; }

        public BattleVoice Voices { get; set; } = new BattleVoice();

        public int Level => Character.Level;
        #endregion

        #region Scene
        /// <summary> The entity this component belongs to, set when it is added. </summary>
        public Entity Owner { get; private set; }

        public GameObject Object { get; set; }

        public Vector3 InitialPosition { get; set; }

        public Vector3 Position => Object ? Object.transform.position : InitialPosition;

        public float HeadHight { get; set; } = 2;

        /// <summary> Radius of the unit's zone of control on the ground. </summary>
        public float Radius => GameConfig.ZoneOfControlRadius;

        public GameObject Projector { get; set; }

        public WgUnitHP WgUnitHP { get; set; }

        public MotivationalAI AI { get; set; }
        #endregion

        #region Values
        /// <summary>
        /// The unit's own battle value; HP, MP and AP stay between 0 and their maximum, debuffs
        /// never go below 0.
        /// </summary>
        public int this[BattleProperty property]
        {
            get => properties[property];
            set
            {
                switch (property)
                {
                    case BattleProperty.HP:
                        value = Mathf.Clamp(value, 0, MaxHP);
                        break;
                    case BattleProperty.MP:
                        value = Mathf.Clamp(value, 0, MaxMP);
                        break;
                    case BattleProperty.AP:
                        value = Mathf.Clamp(value, 0, MaxAP);
                        break;
                    default:
                        if ((int)property >= (int)BattleProperty.Injured)
                        {
                            value = Mathf.Max(0, value);
                        }
                        break;
                }
                properties[property] = value;
            }
        }

        /// <summary> The item the character wears in that slot, or null. </summary>
        public InventoryEx this[EquipType type] => Character.Equip[type];

        public int HP
        {
            get => this[BattleProperty.HP];
            set => this[BattleProperty.HP] = value;
        }

        public int MaxHP => maxHP;

        public int MP
        {
            get => this[BattleProperty.MP];
            set => this[BattleProperty.MP] = value;
        }

        public int MaxMP => maxMP;

        public int AP
        {
            get => this[BattleProperty.AP];
            set => this[BattleProperty.AP] = value;
        }

        public int MaxAP => maxAP;

        /// <summary>
        /// AP gained at the start of each of the unit's turns: 5 plus one per 20 Qinggong, at most
        /// MaxAP.
        /// </summary>
        public int APRecovery => Mathf.Clamp(5 + Qinggong / 20, 1, MaxAP);

        /// <summary> AP spent by waiting. </summary>
        public int WaitingAP => 1;

        /// <summary> AP spent by using an item. </summary>
        public int UseItemAP => GameConfig.UseItemAp;

        /// <summary> Decides the order of action in a turn, highest first. </summary>
        public int Qinggong => Character.Data[CharacterProperty.Qinggong].Value;

        /// <summary> Distance walked for each AP: 1 plus 1 per 100 Qinggong. </summary>
        public float MoveRangePerAP => 1f + Mathf.Max(0, Qinggong) / 100f;

        /// <summary> Distance the unit can walk with the AP it has left. </summary>
        public float MaxMoveRange => AP * MoveRangePerAP;

        /// <summary> Extra reach of every skill, taken from the buffs at the start of each turn. </summary>
        public float SkillRangeAdd { get; set; }

        public int Injured => this[BattleProperty.Injured];

        public int Wounded => this[BattleProperty.Wounded];

        public int Poisoned => this[BattleProperty.Poisoned];

        /// <summary>
        /// The percentage by which poison lowers the unit's attack ("fm_poisoned_damagedown" with
        /// the accumulate level), 0 while the poison is not accumulated.
        /// </summary>
        public float PoisonedFactor
        {
            get
            {
                var accumulate = GetDebufferAccumulate(Poisoned);
                if (accumulate == Accumulate.None)
                {
                    return 0;
                }
                var formula = Data?.Get<FormulaItem>("fm_poisoned_damagedown" + (int)accumulate);
                return formula == null ? 0 : formula.Evaluate(("Poisoned", Poisoned)) * 100;
            }
        }

        public int Sealed => this[BattleProperty.Sealed];

        public int Frozen => this[BattleProperty.Frozen];

        public int Dazed => this[BattleProperty.Dazed];

        public int Sprained => this[BattleProperty.Sprained];

        public int Confused => this[BattleProperty.Confused];

        public int Cramped => this[BattleProperty.Cramped];
        #endregion

        #region State
        public bool IsWaiting { get; set; }

        public bool IsUsingItem { get; set; }

        public bool IsDead { get; private set; }

        /// <summary> True while a skill selector points at the unit. </summary>
        public bool IsFocused { get; private set; }

        public BattleBufferCollection Buffer { get; private set; }

        public List<SkillNodeItem> Skills { get; private set; } = new List<SkillNodeItem>();

        /// <summary> Index into Skills for each shortcut slot, -1 for an empty slot. </summary>
        public List<int> Shortcut { get; private set; } = new List<int>();

        public SkillNodeItem CounterAttackSkill { get; set; }

        public SkillNodeItem CurrentNeiGong { get; set; }
        #endregion

        /// <summary> Raised to show a battle message about the unit. </summary>
        public event Action<BattleUnit, MessageType, string, object[]> PrintMessage;

        /// <summary> Raised when the unit changes how it holds its weapons. </summary>
        public event Action EquipChange;

        private IDataProvider Data => data ?? Game.Data;

        public BattleUnit(Character character) : this(character, null)
        {
        }

        public BattleUnit(Character character, IDataProvider data)
        {
            this.data = data;
            Character = character;
            Id = character.Id;
            Name = character.Name;
            CreatureType = character.CreatureType;
            Inventory = character.Inventory;
            Buffer = new BattleBufferCollection(this);

            // Battle values share their numbers with the character's properties, so every battle
            // value the character has is copied over.
            var members = EnumCacheFor<BattleProperty>.Members;
            for (int i = 0; i < members.Count; i++)
            {
                var number = (int)members[i].value;
                if (Enum.IsDefined(typeof(CharacterProperty), number))
                {
                    properties[members[i].value] = character.Data[(CharacterProperty)number].Value;
                }
            }

            maxHP = Mathf.Max(1, character.Data[CharacterProperty.MaxHP].Value);
            maxMP = Mathf.Max(0, character.Data[CharacterProperty.MaxMP].Value);
            maxAP = properties[BattleProperty.AP] > 0 ? properties[BattleProperty.AP] : DefaultMaxAP;

            HP = character.Data[CharacterProperty.HP].Value;
            MP = character.Data[CharacterProperty.MP].Value;
            // A unit starts its first turn with one turn's worth of AP.
            AP = APRecovery;
        }

        public void OnEnabled(Entity e)
        {
            Owner = e;
        }

        public void OnDisabled(Entity e)
        {
            Owner = null;
        }

        /// <summary>
        /// Runs the event on every buff (in buff order) and then on the AI. A failing script is
        /// logged and the others still run. The unit's turn (BeginUnit) is also a turn of the buffs
        /// without a script.
        /// </summary>
        public void OnEvent(BattleEventType type, params object[] args)
        {
            Buffer.BeginEvent();
            try
            {
                if (type == BattleEventType.BeginUnit)
                {
                    Buffer.OnTurn();
                }
                RunEvent(type, args);
            }
            finally
            {
                Buffer.EndEvent();
            }
        }

        private void RunEvent(BattleEventType type, object[] args)
        {
            var buffers = Buffer.ToArray();
            for (int i = 0; i < buffers.Length; i++)
            {
                var handler = buffers[i][type];
                if (handler == null)
                {
                    continue;
                }
                try
                {
                    handler.Invoke(args);
                }
                catch (ScriptRuntimeException e)
                {
                    Logger.LogError($"{this} {buffers[i].Id} {type} : {e.DecoratedMessage}");
                }
                catch (Exception e)
                {
                    Logger.LogError($"{this} {buffers[i].Id} {type} : {e}");
                }
            }

            if (AI != null)
            {
                try
                {
                    AI.OnEvent(type, args);
                }
                catch (Exception e)
                {
                    Logger.LogError($"{this} AI {type} : {e}");
                }
            }
        }

        /// <summary>
        /// Adds the buff with that id from the buff table (a copy, so its state is the unit's own).
        /// </summary>
        public void AddBuff(string id)
        {
            if (id.IsNullOrEmpty())
            {
                return;
            }
            var item = Data?.Get<BufferItem>(id);
            if (item == null)
            {
                Logger.LogError($"找不到 ID = {id} 的 Buffer");
                return;
            }
            Buffer.Add(item.Clone() as BufferItem);
        }

        public void RemoveBuff(string id)
        {
            Buffer.Remove(id);
        }

        /// <summary>
        /// Whether the two stand on opposing sides. The player, companions and assisting units form
        /// one side, the enemies and punitive units the other; a third party opposes both.
        /// </summary>
        public bool IsEnemy(BattleUnit other)
        {
            if (other == null || other == this || other.UnitParty == UnitParty)
            {
                return false;
            }
            if (UnitParty == Party.Third || other.UnitParty == Party.Third)
            {
                return true;
            }
            return IsPlayerSide(UnitParty) != IsPlayerSide(other.UnitParty);
        }

        internal static bool IsPlayerSide(Party party)
        {
            return party == Party.Player || party == Party.Companion || party == Party.PlayerAssistance;
        }

        /// <summary>
        /// Whether the unit can fight with that kind of damage: its main weapon must deal it, and
        /// bare hands deal only the first kind.
        /// </summary>
        public bool WeaponCheck(HurtType type)
        {
            var weapon = this[EquipType.MajorWeapon];
            if (weapon == null || weapon.Item == null || !HasHurt(weapon))
            {
                return (int)type == 0;
            }
            var (min, max) = weapon.GetHurt(type);
            return max > 0;
        }

        private static bool HasHurt(InventoryEx weapon)
        {
            if (weapon.Hurt == null)
            {
                return false;
            }
            foreach (var hurt in weapon.Hurt)
            {
                if (hurt.Value != 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the weapon out for a skill that fights with it, or puts it away for one that does
        /// not, and tells the listeners when the pose changes.
        /// </summary>
        public void WeaponCheckPose(HurtType type)
        {
            var weapon = this[EquipType.MajorWeapon];
            var mode = TakeWeaponMode.None;
            if (weapon != null && weapon.Item != null && WeaponCheck(type) && (int)type != 0)
            {
                mode = Weapon.CheckWeapon(Character.Equip, false);
            }
            if (Character.TakeWeaponMode != mode)
            {
                Character.TakeWeaponMode = mode;
                EquipChange?.Invoke();
            }
        }

        /// <summary>
        /// Plays a clip from the animation folder once.
        /// </summary>
        public void PlayAnimation(string animationName)
        {
            Owner?.GetComponent<BattleAnimationComponent>()?.PlayCustom(animationName);
        }

        /// <summary>
        /// Makes the unit's AI hate the target more (or less with a negative value).
        /// </summary>
        public void AddHate(BattleUnit target, int value)
        {
            (AI as IHatredAI)?.AddHatred(target, value);
        }

        /// <summary>
        /// Plays the death and waits for it to end; the unit counts as dead from the start.
        /// </summary>
        public async Task Die()
        {
            IsDead = true;
            properties[BattleProperty.HP] = 0;
            OnSelecterLeave();

            var animation = Owner?.GetComponent<BattleAnimationComponent>();
            if (animation != null)
            {
                animation.Die = true;
            }

            await UniTask.Delay(TimeSpan.FromSeconds(DieDuration));

            if (Projector)
            {
                Projector.SetActive(false);
            }
        }

        /// <summary>
        /// How far the debuff value has accumulated: None below DebuffHalfThreshold, Half below
        /// DebuffAllThreshold, All from there on.
        /// </summary>
        public Accumulate GetDebufferAccumulate(int value)
        {
            if (value >= DebuffAllThreshold)
            {
                return Accumulate.All;
            }
            if (value >= DebuffHalfThreshold)
            {
                return Accumulate.Half;
            }
            return Accumulate.None;
        }

        public Accumulate GetDebufferAccumulate(BattleProperty property)
        {
            return GetDebufferAccumulate(this[property]);
        }

        /// <summary>
        /// Marks the unit as pointed at by a selector.
        /// </summary>
        public void OnFocus()
        {
            IsFocused = true;
            if (WgUnitHP)
            {
                WgUnitHP.Focus = true;
            }
        }

        /// <summary>
        /// Clears the mark of OnFocus.
        /// </summary>
        public void OnSelecterLeave()
        {
            IsFocused = false;
            if (WgUnitHP)
            {
                WgUnitHP.Focus = false;
            }
        }

        /// <summary>
        /// Whether the other unit stands where this unit's counter-attack skill reaches it.
        /// </summary>
        public bool IsInCounterAttackRange(BattleUnit other)
        {
            if (CounterAttackSkill?.Selector == null || HP <= 0 || IsDead || other == null || !IsEnemy(other))
            {
                return false;
            }
            var targets = new[] { other };
            return CounterAttackSkill.Selector.Collect(Position, other.Position, targets, new BattleUnit[1], SkillRangeAdd) > 0;
        }

        /// <summary>
        /// Raises PrintMessage; the controller formats the string-table message.
        /// </summary>
        public void Print(MessageType type, string messageId, params object[] args)
        {
            PrintMessage?.Invoke(this, type, messageId, args);
        }

        public override string ToString()
        {
            return $"{Name}({Id})";
        }
    }
}
