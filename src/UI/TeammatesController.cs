/*
 * Keeps a list of teammate characters in step with an ITeammate model and drives a teammate tab
 * view through Action callbacks. The list starts from the model's CharacterData entries, follows
 * entity add and remove events, and refreshes the view on each change. Setting TeammateTagIndex
 * selects a character, moves the ValueChanged subscription to it, and reports its skill and talent
 * point counts. OnClose detaches the model events and the character subscription. RemoveTeammate
 * asks for confirmation before removing a teammate through the model.
 */
using System;
using System.Collections.Generic;
using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.UI
{
    public class TeammatesController : Controller<ITeammate>
    {
        public Action<List<ICharacter>> UpdateTeammateTagView;
        public Action<int, ICharacter> UpdateTeammateTag;
        public Action<ICharacter> OnCharacterChange;
        public Action<int> OnSkillPointChanged;
        public Action<int> OnTalentPointChanged;
        public Action ConfrimTeammate;
        /// <summary>
        /// A tab index is a position in this list, so TeammateTagIndex and GetNewPointOfTeammates
        /// share indexes.
        /// </summary>
        List<ICharacter> teammates = new List<ICharacter>();

        public TeammatesController(ITeammate model, params IView<ITeammate>[] view) : base(model, view)
        {
            foreach (var c in model.GetAllData<CharacterData>())
            {
                teammates.Add(c.Character);
            }
            model.OnTeammateAddedByEntityId += Model_ItemAdded;
            model.OnTeammateRemovedByEntityId += Model_ItemRemoved;
        }

        public void OnClose()
        {
            Model.OnTeammateAddedByEntityId -= Model_ItemAdded;
            Model.OnTeammateRemovedByEntityId -= Model_ItemRemoved;
            if (character != null)
            {
                character.Data.ValueChanged -= Data_ValueChanged;
            }
        }

        private void Model_ItemAdded(string entityId)
        {
            // Entities that have no CharacterData component are ignored.
            var data = Game.EntityManager.GetComponent<CharacterData>(entityId);
            if (data == null)
            {
                return;
            }
            teammates.Add(data.Character);
            UpdateView();
        }

        private void Model_ItemRemoved(string entityId)
        {
            var data = Game.EntityManager.GetComponent<CharacterData>(entityId);
            if (data == null)
            {
                return;
            }

            // The view refreshes only when the character was actually listed.
            if (teammates.Contains(data.Character))
            {
                teammates.Remove(data.Character);
                UpdateView();
            }
        }

        public void UpdateView()
        {
            UpdateTeammateTagView?.Invoke(teammates);
        }

        public int TeammateTagIndex
        {
            get
            {
                return teammateTagIndex;
            }
            set
            {
                teammateTagIndex = value;
                // The previous character's listener is detached before one is attached to the new
                // character, so value changes are reported only for the selected tab.
                if (character != null)
                {
                    character.Data.ValueChanged -= Data_ValueChanged;
                }
                character = teammates[teammateTagIndex];
                character.Data.ValueChanged += Data_ValueChanged;
                OnCharacterChange?.Invoke(character);
                // The selected character is cast to Character to read its skill tree and talent
                // points.
                var c = character as Character;
                int skillPointCount = c.SkillTree.CurrentActiveCount();
                OnSkillPointChanged?.Invoke(skillPointCount);
                int talentPointCount = c.TalentData.NewPoint;
                OnTalentPointChanged?.Invoke(talentPointCount);
            }
        }

        private void Data_ValueChanged(CharacterProperty arg1, Property arg2)
        {
            // Any property change on the selected character re-sends that tab with the current
            // index.
            UpdateTeammateTag?.Invoke(teammateTagIndex, character);
        }

        int teammateTagIndex;
        ICharacter character;

        public void RemoveTeammate(int index)
        {
            ICharacter teammate = teammates[index];
            // The player's own character cannot be removed.
            if(teammate.Id == Game.PlayData.Player.Id)
            {
                return;
            }
            string title = string.Empty;
            string message = Game.Data.Get<StringTableItem>(nameof(UIStringKeys.RemoveTeammate)).StringValue;
            message = string.Format(message, teammate.Name);
            // The dialog has an empty title and a string-table message formatted with the
            // teammate's name. On confirm, the teammate is removed by character id and the model
            // is then asked to show the teammate-leave interaction.
            Game.UI.ShowDialog(title, message
              , (bool confirm) =>
              {
                  if (confirm)
                  {
                      RemoveTeammate(teammate.Id);
                      Model.ShowInteractDialog(teammate.Id, InteractTriggerTime.TeammateLeave, InteractTriggerType.None);
                  }
              }
            );
        }

        private void RemoveTeammate(string id)
        {
            Model.RemoveByCharacterID(id);
            // ConfrimTeammate fires only after the model removal.
            ConfrimTeammate?.Invoke();
        }

        /// <summary>
        /// Maps each tab index to whether that teammate has any active skill points or new talent
        /// points. For example, 0 skill points and 2 talent points gives true.
        /// </summary>
        public Dictionary<int, bool> GetNewPointOfTeammates()
        {
            Dictionary<int, bool> results = new Dictionary<int, bool>();
            int tagIndex = 0;
            foreach (var c in teammates)
            {
                var characterObj = c as Character;
                int skillPointCount = characterObj.SkillTree.CurrentActiveCount();
                int talentPointCount = characterObj.TalentData.NewPoint;
                bool newPoint = skillPointCount > 0 || talentPointCount > 0;
                results.Add(tagIndex, newPoint);
                tagIndex++;
            }
            return results;
        }
    }
}
