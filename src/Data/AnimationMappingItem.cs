/*
 * Maps animation slots to clip names held as record columns in FieldOrder order, with the battle
 * idle clips keyed by TakeWeaponPose through a converter. Each setter ignores a value equal to the
 * current one, case-insensitively for strings and by reference for the dictionary, and otherwise
 * raises OnPropertyChanged. Enumerating the item yields fixed (slot name, clip) pairs in a set
 * order, so callers can walk the slots without naming each property.
 */
using System.Collections;
using System.Collections.Generic;
using FileHelpers;

namespace Fenratro.Data
{
	/// <summary>
	/// The tuple element names let callers deconstruct each pair, as in foreach (var (name, anim)
	/// in item).
	/// </summary>
	public class AnimationMappingItem : Item, IEnumerable<(string name, string anim)>
	{
		/// <summary>
		/// Name is a record column but is not one of the enumerated slots.
		/// </summary>
		[FieldOrder(10)]
		public string Name
		{
			get { return name; }
			set
			{
				if (string.Equals(name, value, System.StringComparison.CurrentCultureIgnoreCase)) return;
				name = value;
				OnPropertyChanged(nameof(Name));
			}
		}
		private string name;
		
		[FieldOrder(20)]
		public string Idle
		{
			get { return idle; }
			set
			{
				if (string.Equals(idle, value, System.StringComparison.CurrentCultureIgnoreCase)) return;
				idle = value;
				OnPropertyChanged(nameof(Idle));
			}
		}
		private string idle;

		[FieldOrder(30)]
		public string Walk
		{
			get { return walk; }
			set
			{
				if (string.Equals(walk, value, System.StringComparison.CurrentCultureIgnoreCase)) return;
				walk = value;
				OnPropertyChanged(nameof(Walk));
			}
		}
		private string walk;

		[FieldOrder(31)]
		public string BeginWalk
		{
			get { return beginWalk; }
			set
			{
				if (string.Equals(beginWalk, value, System.StringComparison.CurrentCultureIgnoreCase)) return;
				beginWalk = value;
				OnPropertyChanged(nameof(BeginWalk));
			}
		}
		private string beginWalk;

		[FieldOrder(32)]
		public string EndWalk
		{
			get { return endWalk; }
			set
			{
				if (string.Equals(endWalk, value, System.StringComparison.CurrentCultureIgnoreCase)) return;
				endWalk = value;
				OnPropertyChanged(nameof(EndWalk));
			}
		}
		private string endWalk;

		[FieldOrder(40)]
		public string Run
		{
			get { return run; }
			set
			{
				if (string.Equals(run, value, System.StringComparison.CurrentCultureIgnoreCase)) return;
				run = value;
				OnPropertyChanged(nameof(Run));
			}
		}
		private string run;

		/// <summary>
		/// BattleIdle is not part of the enumeration because it holds one clip per TakeWeaponPose,
		/// so callers that need it read the dictionary directly.
		/// </summary>
		[FieldOrder(100), FieldConverter(typeof(EnumStringDictionaryConverter<TakeWeaponPose>))]
		public Dictionary<TakeWeaponPose, string> BattleIdle
		{
			get { return battleIdle; }
			set
			{
				// A rebuilt dictionary with identical entries still raises a notification, because
				// only the reference is compared.
				if (battleIdle == value) return;
				battleIdle = value;
				OnPropertyChanged(nameof(BattleIdle));
			}
		}
		private Dictionary<TakeWeaponPose, string> battleIdle;

		[FieldOrder(110)]
		public string BattleWalk
		{
			get { return battleWalk; }
			set
			{
				if (string.Equals(battleWalk, value, System.StringComparison.CurrentCultureIgnoreCase)) return;
				battleWalk = value;
				OnPropertyChanged(nameof(BattleWalk));
			}
		}
		private string battleWalk;

		[FieldOrder(120)]
		public string Dodge
		{
			get { return dodge; }
			set
			{
				if (string.Equals(dodge, value, System.StringComparison.CurrentCultureIgnoreCase)) return;
				dodge = value;
				OnPropertyChanged(nameof(Dodge));
			}
		}
		private string dodge;

		[FieldOrder(130)]
		public string Hurt
		{
			get { return hurt; }
			set
			{
				if (string.Equals(hurt, value, System.StringComparison.CurrentCultureIgnoreCase)) return;
				hurt = value;
				OnPropertyChanged(nameof(Hurt));
			}
		}
		private string hurt;

		[FieldOrder(140)]
		public string Die
		{
			get { return die; }
			set
			{
				if (string.Equals(die, value, System.StringComparison.CurrentCultureIgnoreCase)) return;
				die = value;
				OnPropertyChanged(nameof(Die));
			}
		}
		private string die;

		/// <summary>
		/// UseItem is also absent from the enumeration, so it is reached only through this
		/// property.
		/// </summary>
		[FieldOrder(150)]
		public string UseItem
		{
			get { return useItem; }
			set
			{
				if (string.Equals(useItem, value, System.StringComparison.CurrentCultureIgnoreCase)) return;
				useItem = value;
				OnPropertyChanged(nameof(UseItem));
			}
		}
		private string useItem;

		[FieldOrder(200)]
		public string Skill
		{
			get { return skill; }
			set
			{
				if (string.Equals(skill, value, System.StringComparison.CurrentCultureIgnoreCase)) return;
				skill = value;
				OnPropertyChanged(nameof(Skill));
			}
		}
		private string skill;

		[FieldOrder(210)]
		public string SkillContinue
		{
			get { return skillContinue; }
			set
			{
				if (string.Equals(skillContinue, value, System.StringComparison.CurrentCultureIgnoreCase)) return;
				skillContinue = value;
				OnPropertyChanged(nameof(SkillContinue));
			}
		}
		private string skillContinue;

		[FieldOrder(220)]
		public string SkillFinal
		{
			get { return skillFinal; }
			set
			{
				if (string.Equals(skillFinal, value, System.StringComparison.CurrentCultureIgnoreCase)) return;
				skillFinal = value;
				OnPropertyChanged(nameof(SkillFinal));
			}
		}
		private string skillFinal;

		[FieldOrder(230)]
		public string BeginCast
		{
			get { return beginCast; }
			set
			{
				if (string.Equals(beginCast, value, System.StringComparison.CurrentCultureIgnoreCase)) return;
				beginCast = value;
				OnPropertyChanged(nameof(BeginCast));
			}
		}
		private string beginCast;

		[FieldOrder(240)]
		public string Cast
		{
			get { return cast; }
			set
			{
				if (string.Equals(cast, value, System.StringComparison.CurrentCultureIgnoreCase)) return;
				cast = value;
				OnPropertyChanged(nameof(Cast));
			}
		}
		private string cast;

		[FieldOrder(250)]
		public string EndCast
		{
			get { return endCast; }
			set
			{
				if (string.Equals(endCast, value, System.StringComparison.CurrentCultureIgnoreCase)) return;
				endCast = value;
				OnPropertyChanged(nameof(EndCast));
			}
		}
		private string endCast;

		/// <summary>
		/// Yields fifteen pairs, one for each single-clip slot, in ascending column order. The
		/// first element is a fixed slot name equal to the property name, and the second is the
		/// current value, which may be null or empty, so consumers must handle a missing clip.
		/// Values are read only as iteration reaches each yield, so each pass reflects the
		/// properties at that moment.
		/// </summary>
		public IEnumerator<(string name, string anim)> GetEnumerator()
		{
			yield return ("Idle", Idle);
			yield return ("Walk", Walk);
			yield return ("BeginWalk", BeginWalk);
			yield return ("EndWalk", EndWalk);
			yield return ("Run", Run);
			yield return ("BattleWalk", BattleWalk);
			yield return ("Dodge", Dodge);
			yield return ("Hurt", Hurt);
			yield return ("Die", Die);
			yield return ("Skill", Skill);
			yield return ("SkillContinue", SkillContinue);
			yield return ("SkillFinal", SkillFinal);
			yield return ("BeginCast", BeginCast);
			yield return ("Cast", Cast);
			yield return ("EndCast", EndCast);
		}
		
		/// <summary>
		/// The non-generic form delegates to the tuple iterator, so boxed tuples come out in the
		/// same order.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
