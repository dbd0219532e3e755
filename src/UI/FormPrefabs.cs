using Fenratro.Data;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// The serialized data of the forms' prefabs that their code relies on and that a blank object,
    /// made where a prefab is missing, lacks: lists the code indexes, and references the prefab
    /// leaves empty (the code's own state) that the blank object fills with a placeholder.
    /// </summary>
    internal static class FormPrefabs
    {
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>The six party portraits of a save slot.</summary>
        private const int TeammateIconCount = 6;

        /// <summary>The difficulty colours of a save slot: Easy, Normal, Hard, Master.</summary>
        private static readonly Color[] DifficultyColors =
        {
            new Color32(120, 200, 120, 255), Color.white, new Color32(230, 160, 60, 255), new Color32(220, 60, 60, 255)
        };

        public static void Fill(GameObject form)
        {
            var saveLoad = form.GetComponent<UISaveLoad>();
            if (saveLoad != null)
            {
                // The cell chosen for deleting: none until one is selected.
                Clear(saveLoad, typeof(UISaveLoad).GetField("ChoseDeleteObject", Fields));
            }
            var save = saveLoad as UISave;
            if (save != null)
            {
                // The lock over the keys: hidden until a save is being written.
                ((GameObject)typeof(UISave).GetField("Lock", Fields).GetValue(save)).SetActive(false);
            }
            var load = saveLoad as UILoad;
            if (load != null)
            {
                // The text of an empty list: hidden until the list turns out to have no saves.
                ((Text)typeof(UILoad).GetField("NoFile", Fields).GetValue(load)).gameObject.SetActive(false);
            }
            foreach (var file in form.GetComponentsInChildren<WgSaveLoadFile>(true))
            {
                Fill(file, saveLoad);
            }
            foreach (var tabs in form.GetComponentsInChildren<WgInventoryTabs>(true))
            {
                Fill(tabs);
            }
            foreach (var tabs in form.GetComponentsInChildren<WgInventorySubtabs>(true))
            {
                Fill(tabs);
            }
            foreach (var slider in form.GetComponentsInChildren<WgInputSlider>(true))
            {
                Fill(slider);
            }
            foreach (var learned in form.GetComponentsInChildren<Skill.WgLearnedSkill>(true))
            {
                Fill(learned);
            }
            foreach (var audio in form.GetComponentsInChildren<WgAudio>(true))
            {
                Fill(audio);
            }
            var skill = form.GetComponent<Skill.UISkill>();
            if (skill != null)
            {
                Fill(skill);
            }
            foreach (var node in form.GetComponentsInChildren<Skill.WgLearnNode>(true))
            {
                FillChildren(node);
            }
            foreach (var tip in form.GetComponentsInChildren<WgInventoryTip>(true))
            {
                Fill(tip);
            }
            foreach (var block in form.GetComponentsInChildren<Skill.WgSkillTip>(true))
            {
                Fill(block);
            }
            foreach (var ap in form.GetComponentsInChildren<Skill.WgApTipCell>(true))
            {
                Fill(ap);
            }
            foreach (var repair in form.GetComponentsInChildren<WgRepair>(true))
            {
                Label(repair, "btnRepairSelected");
                Label(repair, "btnRepairAll");
            }
            foreach (var decompose in form.GetComponentsInChildren<WgDecompose>(true))
            {
                Label(decompose, "btnDecompose");
            }
            foreach (var list in form.GetComponentsInChildren<WgDecomposeInventory>(true))
            {
                Fill(list);
            }
            var map = form.GetComponent<UIQuestMap>();
            if (map != null)
            {
                Fill(map);
            }
            var alchemy = form.GetComponent<UIAlchemy>();
            if (alchemy != null)
            {
                Fill(alchemy);
            }
            var talent = form.GetComponent<UITalent>();
            if (talent != null)
            {
                Fill(talent);
            }
            var mask = form.GetComponent<UIMask>();
            if (mask != null)
            {
                typeof(UIMask).GetField("hintChangeTime", Fields).SetValue(mask, HintChangeSeconds);
            }
            var battle = form.GetComponent<Battle.UIBattle>();
            if (battle != null)
            {
                // The item and skill panels' button templates each hold their label.
                Label(battle, "itemTemplate");
                Label(battle, "skillTemplate");
            }
            foreach (var profile in form.GetComponentsInChildren<Battle.WgUnitProfile>(true))
            {
                Fill(profile);
            }
            foreach (var info in form.GetComponentsInChildren<Battle.WgUnitInformation>(true))
            {
                Fill(info);
            }
            foreach (var row in form.GetComponentsInChildren<Battle.WgUnitSummary>(true))
            {
                // The row's blocks fade in as groups.
                foreach (var name in new[] { "tweenName", "tweenProperty", "tweenExp", "tweenBook", "tweenBookNew" })
                {
                    var group = (Component)Get(typeof(Battle.WgUnitSummary), row, name);
                    if (group.GetComponent<CanvasGroup>() == null)
                    {
                        group.gameObject.AddComponent<CanvasGroup>();
                    }
                }
            }
            foreach (var drop in form.GetComponentsInChildren<Battle.WgDropItem>(true))
            {
                Fill(drop);
            }
            foreach (var bar in form.GetComponentsInChildren<Battle.WgSkillShortcutBar>(true))
            {
                Fill(bar);
            }
        }

        /// <summary>The shortcut slots that the bar shows itself, one per number key; the others are in its second panel.</summary>
        private const int ShortcutBarSlots = 6;

        /// <summary>
        /// The skill shortcut bar's slots, one per shortcut a unit has: the first on the bar, the
        /// rest in its second panel, which its button opens.
        /// </summary>
        private static void Fill(Battle.WgSkillShortcutBar bar)
        {
            var slots = (List<Battle.WgSkillShortcut>)Get(typeof(Battle.WgSkillShortcutBar), bar, "wgSkillShortcut");
            var panel = (Transform)Get(typeof(Battle.WgSkillShortcutBar), bar, "panel2");
            if (slots.Count > 0 || panel == null)
            {
                return;
            }
            panel.gameObject.SetActive(false);
            for (int i = 0; i < GameConfig.MaxSkillShortcutCount; i++)
            {
                slots.Add(Child(i < ShortcutBarSlots ? bar.transform : panel, "Shortcut" + i).gameObject.AddComponent<Battle.WgSkillShortcut>());
            }
        }

        /// <summary>The item groups (type / 100: weapon to stuff), each with its icon on a dropped item.</summary>
        private const int ItemGroups = 8;

        /// <summary>
        /// The dropped items' list: a type icon per item group, and its cell template, which lies
        /// beside the grid (the grid clears its own children when it wakes).
        /// </summary>
        private static void Fill(Battle.WgDropItem drop)
        {
            var icons = typeof(Battle.WgDropItem).GetField("typeIcon", Fields);
            if (((Sprite[])icons.GetValue(drop)).Length == 0)
            {
                icons.SetValue(drop, new Sprite[ItemGroups]);
            }
            var template = typeof(Battle.WgDropItem).GetField("template", Fields);
            var cell = template.GetValue(drop) as Battle.WgDropItemCell;
            if (cell == null || cell.transform.parent == drop.transform)
            {
                var go = Child(drop.transform.parent, "template").gameObject;
                go.SetActive(false);
                template.SetValue(drop, go.AddComponent<Battle.WgDropItemCell>());
            }
        }

        /// <summary>
        /// The battle profile's equipment icons, a button per worn equipment type with durability
        /// (weapons, cloth, jewelry) in type order, which its Awake (already run) found none of,
        /// and the durability curve that colours them: full durability full green, none hidden.
        /// </summary>
        private static void Fill(Battle.WgUnitProfile profile)
        {
            var panel = (RectTransform)Get(typeof(Battle.WgUnitProfile), profile, "panelEquip");
            var buttons = (Dictionary<EquipType, WgImageButton>)Get(typeof(Battle.WgUnitProfile), profile, "wgEquip");
            if (panel == null || buttons.Count > 0)
            {
                return;
            }
            for (var type = EquipType.MajorWeapon; type <= EquipType.Jewelry; type++)
            {
                buttons.Add(type, Child(panel, type.ToString()).gameObject.AddComponent<WgImageButton>());
            }
            typeof(Battle.WgUnitProfile).GetField("curve", Fields).SetValue(profile, new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
        }

        /// <summary>The loading screen's seconds between two hints.</summary>
        private const int HintChangeSeconds = 3;

        /// <summary>
        /// The unit panel's talents, a name and an "on" mark per talent type, which its Awake (already
        /// run) found none of: named and hidden as it does, and its marks by type; its buff bar's
        /// layout, an icon slot per debuff (Injured to 410), and the skill cell's name label.
        /// </summary>
        private static void Fill(Battle.WgUnitInformation info)
        {
            Label((Component)Get(typeof(Battle.WgUnitInformation), info, "scroll"), "cellPrefab");
            var buffers = (Component)Get(typeof(Battle.WgUnitInformation), info, "wgBuffers");
            if (buffers != null && buffers.GetComponent<HorizontalLayoutGroup>() == null)
            {
                buffers.gameObject.AddComponent<HorizontalLayoutGroup>();
            }
            var icons = (List<Sprite>)Get(typeof(Battle.WgUnitInformation), info, "debufferIcons");
            while (icons.Count <= Fenratro.Battle.BattleProperty.Reserved410 - Fenratro.Battle.BattleProperty.Injured)
            {
                icons.Add(null);
            }
            var names = (List<Text>)Get(typeof(Battle.WgUnitInformation), info, "talentName");
            var marks = (List<GameObject>)Get(typeof(Battle.WgUnitInformation), info, "talentOn");
            var ons = (Utility.EnumArray<TalentType, GameObject>)Get(typeof(Battle.WgUnitInformation), info, "talentOns");
            for (var type = (TalentType)names.Count; type <= TalentType.AllAround; type++)
            {
                var name = Child(info.transform, "talentName" + (int)type).gameObject.AddComponent<Text>();
                name.text = Game.Data.GetString("TalentType" + (int)type);
                var on = Child(info.transform, "talentOn" + (int)type).gameObject;
                on.SetActive(false);
                names.Add(name);
                marks.Add(on);
                ons.Add(type, on);
            }
        }

        /// <summary>The rows of the talent tip: name, points, three conditions, effect.</summary>
        private const int TalentTipRows = 6;

        /// <summary>
        /// The talent form: its tree's node (a button with its picture, frame and name label) and
        /// the rows of its tip, laid out one under another.
        /// </summary>
        private static void Fill(UITalent form)
        {
            var tree = (WgTalentTree)Get(typeof(UITalent), form, "tree");
            var node = ((GameObject)Get(typeof(WgTree), tree, "wgNodePrefab")).AddComponent<WgTreeNode>();
            FillChildren(node);
            Child(node.transform, "label").gameObject.AddComponent<Text>();
            var tip = (WgTreeTip)Get(typeof(UITalent), form, "tip");
            tip.gameObject.AddComponent<VerticalLayoutGroup>();
            Rows<WgTipCell>(tip, TalentTipRows);
        }

        /// <summary>Gives a tip the rows, one under another, that its code writes into.</summary>
        private static void Rows<T>(WgTip tip, int count) where T : WgTipCell
        {
            var cells = (List<WgTipCell>)Get(typeof(WgTip), tip, "cells");
            while (cells.Count < count)
            {
                var cell = Child(tip.transform, "row" + cells.Count).gameObject.AddComponent<T>();
                FillChildren(cell);
                cells.Add(cell);
            }
        }

        /// <summary>
        /// The alchemy form: its list's formula cell, and the material slots under the material
        /// page, each a button with its icon and label.
        /// </summary>
        private static void Fill(UIAlchemy alchemy)
        {
            var scroll = (UILoopScrollRect)Get(typeof(UIAlchemy), alchemy, "formulas");
            var prefabField = typeof(UILoopScrollRect).GetField("cellPrefab", Fields);
            var placeholder = (UIScrollCellBase)prefabField.GetValue(scroll);
            if (placeholder != null)
            {
                Object.Destroy(placeholder.gameObject);
            }
            var cell = Child(scroll.transform, "cellPrefab").gameObject.AddComponent<WgSmeltCell>();
            cell.gameObject.SetActive(false);
            FillChildren(cell);
            prefabField.SetValue(scroll, cell);

            var page = (GameObject)Get(typeof(UIAlchemy), alchemy, "materialPage");
            var slots = (List<WgImageButton>)Get(typeof(UIAlchemy), alchemy, "materials");
            while (slots.Count < UIAlchemy.MaterialSlots)
            {
                var slot = Child(page.transform, "Material" + slots.Count).gameObject.AddComponent<WgImageButton>();
                FillChildren(slot);
                slots.Add(slot);
            }
        }

        /// <summary>
        /// The map form's inspector switches: the player and the teleporters are shown, as the map
        /// centres on the player and its teleport asks from a teleporter's icon.
        /// </summary>
        private static void Fill(UIQuestMap map)
        {
            typeof(UIQuestMap).GetField("playerVisible", Fields).SetValue(map, true);
            typeof(UIQuestMap).GetField("teleporterVisible", Fields).SetValue(map, true);
        }

        /// <summary>
        /// The decompose list: its scroll makes decompose cells, and Content (which the list renames
        /// and searches for its cells) is the scroll's content.
        /// </summary>
        private static void Fill(WgDecomposeInventory list)
        {
            var scroll = Get(typeof(WgInventory), list, "inventory") as UILoopScrollRect;
            if (scroll == null)
            {
                return;
            }
            var prefabField = typeof(UILoopScrollRect).GetField("cellPrefab", Fields);
            var placeholder = prefabField.GetValue(scroll) as UIScrollCellBase;
            if (!(placeholder is WgDecomposeInventoryCell))
            {
                if (placeholder != null)
                {
                    Object.Destroy(placeholder.gameObject);
                }
                var go = new GameObject("cellPrefab", typeof(RectTransform));
                go.layer = scroll.gameObject.layer;
                go.transform.SetParent(scroll.transform, false);
                go.SetActive(false);
                var cell = go.AddComponent<WgDecomposeInventoryCell>();
                FillChildren(cell);
                prefabField.SetValue(scroll, cell);
            }
            var content = typeof(WgDecomposeInventory).GetField("Content", Fields);
            var blank = content.GetValue(list) as GameObject;
            if (scroll.content != null && blank != scroll.content.gameObject)
            {
                if (blank != null)
                {
                    Object.Destroy(blank);
                }
                content.SetValue(list, scroll.content.gameObject);
            }
        }

        /// <summary>The label text a button of the prefab holds as its child, which the code colours and names.</summary>
        private static void Label(Component owner, string name)
        {
            var button = owner.GetType().GetField(name, Fields)?.GetValue(owner) as Component;
            if (button == null || button.GetComponentInChildren<Text>(true) != null)
            {
                return;
            }
            var go = new GameObject("label", typeof(RectTransform));
            go.layer = button.gameObject.layer;
            go.transform.SetParent(button.transform, false);
            go.AddComponent<Text>();
        }

        /// <summary>The rows of a skill tip's block: four, the most a block writes (the condition rows 0–3).</summary>
        private static void Fill(Skill.WgSkillTip block)
        {
            Rows<Skill.WgSkillTipCell>(block, 4);
        }

        /// <summary>The most action points a skill costs that its tip row shows as icons.</summary>
        private const int ActionPointIcons = 5;

        /// <summary>The skill tip's action-point row: its text and the icons under its parent, lit from the right.</summary>
        private static void Fill(Skill.WgApTipCell cell)
        {
            FillChildren(cell);
            var parent = (GameObject)typeof(Skill.WgApTipCell).GetField("parent", Fields).GetValue(cell);
            for (int i = parent.transform.childCount; i < ActionPointIcons; i++)
            {
                Child(parent.transform, "Ap" + i).gameObject.AddComponent<Image>();
            }
        }

        /// <summary>
        /// A widget made in an overlay where its prefab is missing. The one UIBlock prefab the code
        /// copies into an overlay is the team's WgEquips: a slot per equipment type, each named
        /// after its type, which the overlay shows or hides by the types asked.
        /// </summary>
        public static void FillWidget(Component widget)
        {
            if (widget.GetType() != typeof(UIBlock) || widget.GetComponentInChildren<WgEquip>(true) != null)
            {
                return;
            }
            foreach (EquipType type in System.Enum.GetValues(typeof(EquipType)))
            {
                var go = new GameObject(type.ToString(), typeof(RectTransform));
                go.transform.SetParent(widget.transform, false);
                go.AddComponent<WgEquip>().equipType = type;
                FillChildren(go.GetComponent<WgEquip>());
            }
        }

        /// <summary>The rows the item tip writes: the base rows 0–7, the effect rows 8–12 and the warning row 13.</summary>
        private const int InventoryTipRows = 14;

        /// <summary>The item tip: its rows, and its effect block's three row dividers it shows after rows 2, 4 and 6.</summary>
        private static void Fill(WgInventoryTip tip)
        {
            Rows<WgTipCell>(tip, InventoryTipRows);
            var block = (GameObject)typeof(WgInventoryTip).GetField("effectBlock", Fields).GetValue(tip);
            if (block == null)
            {
                return;
            }
            for (int i = block.transform.childCount; i < 3; i++)
            {
                Child(block.transform, "Divider" + i).gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The skill form's current rows, list and scroll bar: in the prefab, the same objects as
        /// its learned tree's.
        /// </summary>
        private static void Fill(Skill.UISkill form)
        {
            // The experience share's slider has the three steps its labels name (low, medium, high).
            var book = Get(typeof(Skill.UISkill), form, "wgChangeBook") as Skill.WgChangeBook;
            if (book != null)
            {
                ((WgInputSlider)Get(typeof(Skill.WgChangeBook), book, "sliderDistribute")).SetRange(0, 2, 1);
            }
            var tree = typeof(Skill.UISkill).GetField("wgLearnTree", Fields).GetValue(form) as Skill.WgLearnedTree;
            if (tree == null)
            {
                return;
            }
            Share(form, "nCurrentGameObject", ((Component)Get(typeof(Skill.WgLearnedTree), tree, "nCurrent")).gameObject);
            Share(form, "mCurrentGameObject", ((Component)Get(typeof(Skill.WgLearnedTree), tree, "mCurrent")).gameObject);
            Share(form, "scroll", Get(typeof(Skill.WgLearnedSkill), tree, "scroll"));
            Share(form, "scrollBar", Get(typeof(Skill.WgLearnedTree), tree, "scrollBar"));
        }

        private static object Get(System.Type type, object owner, string name)
        {
            return type.GetField(name, Fields).GetValue(owner);
        }

        /// <summary>Points the form's field at the shared object, dropping the placeholder it had.</summary>
        private static void Share(Component owner, string name, object shared)
        {
            var field = owner.GetType().GetField(name, Fields);
            var placeholder = field.GetValue(owner);
            if (placeholder == shared)
            {
                return;
            }
            var go = placeholder as GameObject ?? (placeholder as Component)?.gameObject;
            if (go != null)
            {
                Object.Destroy(go);
            }
            field.SetValue(owner, shared);
        }

        /// <summary>The learned-skill list's cell: a learn node, hidden under the list as the prefab keeps it.</summary>
        private static void Fill(Skill.WgLearnedSkill learned)
        {
            var scroll = (UILoopScrollRect)typeof(Skill.WgLearnedSkill).GetField("scroll", Fields).GetValue(learned);
            var cellField = typeof(UILoopScrollRect).GetField("cellPrefab", Fields);
            var cell = cellField.GetValue(scroll) as UIScrollCellBase;
            if (scroll == null || cell is Skill.WgLearnNode)
            {
                return;
            }
            if (cell != null)
            {
                Object.Destroy(cell.gameObject);
            }
            var go = new GameObject("cellPrefab", typeof(RectTransform));
            go.transform.SetParent(scroll.transform, false);
            go.SetActive(false);
            cellField.SetValue(scroll, go.AddComponent<Skill.WgLearnNode>());
        }

        /// <summary>
        /// The texts, images and objects a widget's prefab holds as its children, where the blank
        /// object (below the engine's placeholder depth) left them empty.
        /// </summary>
        private static void FillChildren(Component widget)
        {
            for (var type = widget.GetType(); type != typeof(MonoBehaviour) && type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(Fields | BindingFlags.DeclaredOnly))
                {
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                    bool reference = field.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract;
                    var value = field.GetValue(widget) as Object;
                    if (!serialized || !reference || value != null)
                    {
                        continue;
                    }
                    var go = new GameObject(field.Name, typeof(RectTransform));
                    go.transform.SetParent(widget.transform, false);
                    field.SetValue(widget, field.FieldType == typeof(GameObject) ? (object)go : go.AddComponent(field.FieldType));
                }
            }
        }

        /// <summary>
        /// The footstep slider of the audio panel: its navigation, and the layout its toggle greys
        /// by child index: title, subtitle and value texts (0–2), the step buttons (3: a frame image,
        /// then the left and right buttons each with an arrow image) and the lock image (4).
        /// </summary>
        private static void Fill(WgAudio audio)
        {
            var slider = (WgInputSlider)typeof(WgAudio).GetField("wgFootstep", Fields).GetValue(audio);
            if (slider == null || slider.GetComponent<GameInput.InputNavigation>() != null)
            {
                return;
            }
            Fill(slider);
            var navigation = slider.gameObject.AddComponent<GameInput.InputNavigation>();
            // Its links are empty in the prefab; the placeholders go at once, as the toggle finds
            // the layout by child index.
            foreach (var name in new[] { "m_SelectOnUp", "m_SelectOnDown", "m_SelectOnLeft", "m_SelectOnRight", "m_ParentInputSelectable" })
            {
                var field = typeof(GameInput.InputNavigation).GetField(name, Fields);
                var placeholder = field.GetValue(navigation) as Component;
                if (placeholder != null)
                {
                    Object.DestroyImmediate(placeholder.gameObject);
                }
                field.SetValue(navigation, null);
            }
            var buttons = Child(slider.transform, "Buttons");
            Child(buttons, "Frame").gameObject.AddComponent<Image>();
            Child(Child(buttons, "Left"), "Arrow").gameObject.AddComponent<Image>();
            Child(Child(buttons, "Right"), "Arrow").gameObject.AddComponent<Image>();
            Child(slider.transform, "Lock").gameObject.AddComponent<Image>();
        }

        private static Transform Child(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.transform;
        }

        /// <summary>A slider's title, subtitle and value texts, its children in the prefab.</summary>
        private static void Fill(WgInputSlider slider)
        {
            foreach (var name in new[] { "title", "subTitle", "valueText" })
            {
                var field = typeof(WgInputSlider).GetField(name, Fields);
                if (field.GetValue(slider) as Text == null)
                {
                    var go = new GameObject(name, typeof(RectTransform));
                    go.transform.SetParent(slider.transform, false);
                    field.SetValue(slider, go.AddComponent<Text>());
                }
            }
        }

        /// <summary>
        /// The tab buttons a strip's prefab holds under it, count of them named name0.., each made
        /// by make; the strip collects them as its Awake would have.
        /// </summary>
        private static bool AddTabs(UITabs strip, string name, int count, System.Action<GameObject> make)
        {
            if (strip.Tabs.Count > 0)
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                var go = new GameObject(name + i, typeof(RectTransform));
                go.transform.SetParent(strip.transform, false);
                make(go);
                go.AddComponent<WgButton>();
            }
            typeof(UITabs).GetMethod("Tabini", Fields).Invoke(strip, null);
            return true;
        }

        /// <summary>The six bag tabs (weapon, armour, medicine, stone, book, quest), each with its "New" mark and text.</summary>
        private static void Fill(WgInventoryTabs strip)
        {
            const int count = 6;
            if (!AddTabs(strip, "Tab", count, go =>
            {
                var mark = new GameObject("New", typeof(RectTransform));
                mark.transform.SetParent(go.transform, false);
                mark.AddComponent<Image>();
                var text = new GameObject("Count", typeof(RectTransform));
                text.transform.SetParent(mark.transform, false);
                text.AddComponent<Text>();
            }))
            {
                return;
            }
            var newIcons = (List<Text>)typeof(WgInventoryTabs).GetField("newIcons", Fields).GetValue(strip);
            foreach (var tab in strip.Tabs)
            {
                newIcons.Add(tab.GetComponentInChildren<Text>());
            }
        }

        /// <summary>The eight sub-tab buttons (the most a category has) with their images, and an icon per sub-tab of each category.</summary>
        private static void Fill(WgInventorySubtabs strip)
        {
            if (!AddTabs(strip, "Subtab", 8, go => go.AddComponent<Image>()))
            {
                return;
            }
            var counts = new Dictionary<string, int>
            {
                { "WeaponImage", 6 }, { "ArmorImage", 3 }, { "MedicineImage", 4 }, { "StoneImage", 4 }, { "BookImage", 8 }, { "TaskImage", 2 }
            };
            foreach (var pair in counts)
            {
                // The lists the strip's TabImage already holds, filled in place.
                var images = (List<Sprite>)typeof(WgInventorySubtabs).GetField(pair.Key, Fields).GetValue(strip);
                while (images.Count < pair.Value)
                {
                    images.Add(null);
                }
            }
        }

        private static void Clear(Component owner, FieldInfo field)
        {
            var placeholder = field.GetValue(owner) as Component;
            if (placeholder != null)
            {
                Object.Destroy(placeholder.gameObject);
            }
            field.SetValue(owner, null);
        }

        /// <summary>
        /// The prefab's click on a slot's delete button, wired to the form's OnClickDelete: kept as a
        /// reference to the form, which a copy of the slot keeps (a listener added in code is not
        /// copied with the button).
        /// </summary>
        private class DeleteClick : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
        {
            [SerializeField]
            internal UISaveLoad form;

            public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
            {
                form.OnClickDelete();
            }
        }

        private static void Fill(WgSaveLoadFile file, UISaveLoad form)
        {
            // The slot's delete button: its image with an icon, and the click that the form's
            // OnClickDelete takes, which every copy of the slot keeps.
            var delete = file.DestoryButtom;
            if (delete != null && delete.childCount == 0)
            {
                delete.gameObject.AddComponent<Image>();
                var icon = new GameObject("Icon", typeof(RectTransform));
                icon.transform.SetParent(delete, false);
                icon.AddComponent<Image>();
                if (form != null)
                {
                    delete.gameObject.AddComponent<DeleteClick>().form = form;
                }
            }
            // The delete button and the highlight show on the selected slot only.
            delete?.gameObject.SetActive(false);
            file.hightlight?.gameObject.SetActive(false);
            var icons = typeof(WgSaveLoadFile).GetField("teammateIcons", Fields);
            if (((Image[])icons.GetValue(file)).Length == 0)
            {
                var images = new Image[TeammateIconCount];
                for (int i = 0; i < images.Length; i++)
                {
                    var go = new GameObject("Teammate" + i, typeof(RectTransform));
                    go.transform.SetParent(file.transform, false);
                    images[i] = go.AddComponent<Image>();
                }
                icons.SetValue(file, images);
            }
            var colors = typeof(WgSaveLoadFile).GetField("difficultyColor", Fields);
            if (((List<Color>)colors.GetValue(file)).Count == 0)
            {
                colors.SetValue(file, new List<Color>(DifficultyColors));
            }
        }
    }
}
