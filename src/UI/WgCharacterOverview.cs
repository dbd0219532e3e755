/*
 * Binds one character to a panel of texts and six equipment slots and keeps the panel current
 * through the character's change events. Awake pairs each slot with an equipment type by array
 * position. It also wires slot selection, deselection and cancel into the public callbacks, which
 * are set from outside, while the title button cycles or removes the worn title. SetData unhooks
 * the previous character before hooking the new one and redraws everything, and OnDestroy unhooks
 * so a destroyed panel gets no more events. After that, equipment, point and name changes each
 * redraw only the parts they touch.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// The character shown on the team screen: the name, HP and MP, the title and a slot for each
    /// piece of equipment. Selecting a slot shows the worn item's tip, cancel on a slot takes it
    /// off. Confirming the title wears the next title the character has gained, cancel takes it off.
    /// </summary>
    public class WgCharacterOverview : UIBlock
    {
        [SerializeField]
        private Text characterName;

        [SerializeField]
        private Text hp;

        [SerializeField]
        private Text mp;

        [SerializeField]
        private WgEquip majorWeapon;

        [SerializeField]
        private WgEquip minorWeapon;

        [SerializeField]
        private WgEquip cloth;

        [SerializeField]
        private WgEquip jewelry;

        [SerializeField]
        private WgEquip fashion;

        [SerializeField]
        private WgEquip book;

        [SerializeField]
        private WgButton nickname;

        [SerializeField]
        private Text nicknameName;

        /// <summary>
        /// Called with the slot's RectTransform and the worn item when a filled slot is selected;
        /// selecting an empty slot raises nothing.
        /// </summary>
        public Action<RectTransform, InventoryEx> OnEquipmentSelect;

        public Action OnEquipmentDeselect;

        /// <summary>
        /// Given the slot's equipment type when cancel is pressed on a filled slot; the bool it
        /// returns is not read here.
        /// </summary>
        public Func<EquipType, bool> OnEquipmentCancel;

        private ICharacter character;

        /// <summary>
        /// Starts as an empty array, so UpdateView and OnEquipChanged find no slots rather than
        /// null if they run before Awake.
        /// </summary>
        private WgEquip[] slots = new WgEquip[0];

        protected override void Awake()
        {
            base.Awake();
            // The order of slots must match the order of types on the next line: index 0 pairs
            // with MajorWeapon and index 5 with Book.
            slots = new[] { majorWeapon, minorWeapon, cloth, jewelry, fashion, book };
            var types = new[] { EquipType.MajorWeapon, EquipType.MinorWeapon, EquipType.Cloth, EquipType.Jewelry, EquipType.Fashion, EquipType.Book };
            for (int i = 0; i < slots.Length; i++)
            {
                // Declared inside the loop, so each listener below captures its own slot;
                // capturing i instead would see 6, its value after the loop ends.
                var slot = slots[i];
                // An unassigned slot is skipped and gets no type or listeners; UpdateView and
                // OnEquipChanged also skip null slots.
                if (slot == null)
                {
                    continue;
                }
                slot.equipType = types[i];
                slot.SelectEvent.AddListener(() =>
                {
                    // Item is read when the event fires, so it reflects the latest SetEquip call.
                    if (slot.Item != null)
                    {
                        OnEquipmentSelect?.Invoke(slot.transform as RectTransform, slot.Item);
                    }
                });
                slot.DeselectEvent.AddListener(() => OnEquipmentDeselect?.Invoke());
                slot.Cancel.DownEvent.AddListener(() =>
                {
                    if (slot.Item != null)
                    {
                        OnEquipmentCancel?.Invoke(slot.equipType);
                    }
                });
            }
            if (nickname != null)
            {
                nickname.Confrim.DownEvent.AddListener(WearNextNickname);
                nickname.Cancel.DownEvent.AddListener(TakeOffNickname);
            }
        }

        /// <summary>
        /// Wears the title after the worn one among those gained (a title taken off stays gained)
        /// that are the character's to wear.
        /// </summary>
        private void WearNextNickname()
        {
            var current = character as Character;
            if (current == null || Game.Data == null)
            {
                return;
            }
            // Candidates are the titles still on offer plus the worn one, so the worn one can be
            // found in the list; OnlyAvailableFor, when it has data, limits a title to the listed
            // character ids.
            var titles = Game.Data.Get<NicknameItem>().Values
                .Where(n => (n.isAvailable || n.Id == current.NicknameID)
                    && (!n.OnlyAvailableFor.HasData() || n.OnlyAvailableFor.Contains(current.Id)))
                .ToList();
            if (titles.Count == 0)
            {
                return;
            }
            // FindIndex gives -1 when nothing in the list is worn, so (-1 + 1) picks the first
            // title; with three titles and the last one worn, (2 + 1) % 3 wraps back to 0.
            int index = titles.FindIndex(n => n.Id == current.NicknameID);
            current.EquipNickName(titles[(index + 1) % titles.Count].Id);
        }

        private void TakeOffNickname()
        {
            var current = character as Character;
            if (current?.Nickname == null)
            {
                return;
            }
            // Marks the worn title as on offer again before it is removed, so WearNextNickname
            // lists it afterwards.
            current.Nickname.isAvailable = true;
            current.EquipNickName(string.Empty);
        }

        private void ShowNickname()
        {
            if (nicknameName != null)
            {
                // A character that is not a Character, or that wears no title, shows an empty
                // text.
                nicknameName.text = (character as Character)?.Nickname?.Name ?? string.Empty;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Unbind();
        }

        /// <summary>Shows the character and follows its changes until another is set.</summary>
        public void SetData(ICharacter character)
        {
            // Unhooks the old character first so its events stop reaching this panel; Unbind also
            // clears the field, which the next line sets again.
            Unbind();
            this.character = character;
            if (character != null)
            {
                // Hooked only for a non-null character; UpdateView still runs on null and clears
                // every text and slot.
                character.Equip.ValueChanged += OnEquipChanged;
                character.Data.ValueChanged += OnPropertyChanged;
                character.PropertyChanged += OnCharacterChanged;
            }
            UpdateView();
        }

        private void Unbind()
        {
            // With no character bound there is nothing to unhook, so calling this twice, as
            // SetData followed by OnDestroy can, does nothing the second time.
            if (character == null)
            {
                return;
            }
            character.Equip.ValueChanged -= OnEquipChanged;
            character.Data.ValueChanged -= OnPropertyChanged;
            character.PropertyChanged -= OnCharacterChanged;
            character = null;
        }

        private void UpdateView()
        {
            if (characterName != null)
            {
                characterName.text = character?.Name ?? string.Empty;
            }
            ShowPoints();
            ShowNickname();
            foreach (var slot in slots)
            {
                if (slot != null)
                {
                    // Equip is indexed by the type set in Awake; with no character, each slot gets
                    // null and shows empty.
                    slot.SetEquip(character?.Equip[slot.equipType]);
                }
            }
        }

        private void ShowPoints()
        {
            if (hp != null)
            {
                // Shows the current value over the maximum, so HP 35 of 120 reads "35/120".
                hp.text = character == null ? string.Empty
                    : character.Data[CharacterProperty.HP].Value + "/" + character.Data[CharacterProperty.MaxHP].Value;
            }
            if (mp != null)
            {
                mp.text = character == null ? string.Empty
                    : character.Data[CharacterProperty.MP].Value + "/" + character.Data[CharacterProperty.MaxMP].Value;
            }
        }

        /// <summary>
        /// Only the slot whose type matches is redrawn; the other slots keep what they show.
        /// </summary>
        private void OnEquipChanged(EquipType type, InventoryEx itemEx)
        {
            foreach (var slot in slots)
            {
                if (slot != null && slot.equipType == type)
                {
                    slot.SetEquip(itemEx);
                }
            }
        }

        private void OnPropertyChanged(CharacterProperty type, Property value)
        {
            ShowPoints();
        }

        /// <summary>
        /// Any property change redraws the name and the title; HP and MP are redrawn by
        /// OnPropertyChanged instead.
        /// </summary>
        private void OnCharacterChanged(object sender, PropertyChangedEventArgs e)
        {
            if (characterName != null && character != null)
            {
                characterName.text = character.Name;
            }
            ShowNickname();
        }
    }
}
