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
