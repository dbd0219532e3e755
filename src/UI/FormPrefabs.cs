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
        /// The tab buttons a strip's prefab holds under it, count of them named Tab0.., each made
        /// by make; the strip collects them as its Awake would have.
        /// </summary>
        private static bool AddTabs(UITabs strip, int count, System.Action<GameObject> make)
        {
            if (strip.Tabs.Count > 0)
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                var go = new GameObject("Tab" + i, typeof(RectTransform));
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
            if (!AddTabs(strip, count, go =>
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
            if (!AddTabs(strip, 8, go => go.AddComponent<Image>()))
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

        private static void Fill(WgSaveLoadFile file, UISaveLoad form)
        {
            // The slot's delete button: its image with an icon, and the click that the form's
            // OnClickDelete takes.
            var delete = file.DestoryButtom;
            if (delete != null && delete.childCount == 0)
            {
                delete.gameObject.AddComponent<Image>();
                var icon = new GameObject("Icon", typeof(RectTransform));
                icon.transform.SetParent(delete, false);
                icon.AddComponent<Image>();
                if (form != null)
                {
                    delete.gameObject.AddComponent<Button>().onClick.AddListener(form.OnClickDelete);
                }
            }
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
