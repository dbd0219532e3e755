using System;
using System.Linq;
using Fenratro.Data;
using Fenratro.Features;

namespace Fenratro.Events
{
    /// <summary>
    /// Lets the NPCs of the NpcGrowingItem table grow with the player: after each won battle every
    /// such NPC outside the party gets ExpPercentage % of the battle's experience, up to its
    /// MaxLevel; each level gained adds the row's Property, and unless ManualLearnTalent is set
    /// the NPC spends its talent points at once.
    /// </summary>
    public class NpcExpEventHandler : IEventListener<NpcExpEventArgs>
    {
        private readonly IDataProvider data;
        private readonly IEntityManager entityManager;
        private readonly ITeammate teammates;

        public NpcExpEventHandler(IDataProvider data, IEntityManager entityManager, ITeammate teammates)
        {
            this.data = data;
            this.entityManager = entityManager;
            this.teammates = teammates;
        }

        public void OnEvent(EventArgs e)
        {
            OnEvent(e as NpcExpEventArgs);
        }

        public void OnEvent(NpcExpEventArgs e)
        {
            if (e == null || e.Exp <= 0)
            {
                return;
            }

            foreach (var row in data.Get<NpcGrowingItem>().Values)
            {
                if (teammates.Contains(row.Id))
                {
                    continue;
                }
                var character = entityManager.GetComponent<CharacterData>(row.Id);
                if (character == null || character.Level >= row.MaxLevel)
                {
                    continue;
                }
                var exp = e.Exp * row.ExpPercentage / 100;
                if (exp <= 0)
                {
                    continue;
                }

                var level = character.Level;
                character.AddExp(exp);
                if (character.Level > row.MaxLevel)
                {
                    // Growth stops at MaxLevel: the experience past it is taken back with its levels.
                    var over = character.Character.Exp + Enumerable.Range(row.MaxLevel, character.Level - row.MaxLevel).Sum(l => character.Character.GetMaxExpByLevel(l));
                    character.Character.AddExp(-over, false, true);
                }
                Logger.Log("NPC 成長 " + row.Id + " +" + exp + " 經驗, " + character.Level + " 級" + (character.Level >= row.MaxLevel ? "（最高 " + row.MaxLevel + " 級）" : ""));
                var gained = character.Level - level;
                if (gained <= 0)
                {
                    continue;
                }

                if (row.Property != null)
                {
                    foreach (var property in row.Property)
                    {
                        if (property.Value != 0)
                        {
                            character.Character.AddProperty(property.Key, property.Value * gained);
                        }
                    }
                }
                if (row.ManualLearnTalent == 0)
                {
                    LearnTalents(character);
                }
            }
        }

        /// <summary>
        /// Spends the unspent talent points, each on the tree with the most learned nodes that is
        /// not complete yet.
        /// </summary>
        private static void LearnTalents(CharacterData character)
        {
            var talent = character.TalentData;
            for (var points = talent.NewPoint; points > 0 && talent.NewPoint > 0; points--)
            {
                var types = ((TalentType[])Enum.GetValues(typeof(TalentType)))
                    .Where(t => !talent.IsTreeNodeAllLearned(t))
                    .OrderByDescending(t => talent.GetNodeCount(t))
                    .ToList();
                if (types.Count == 0)
                {
                    return;
                }
                talent.AutoLearnNode(character.Character, types[0]);
            }
        }
    }
}
