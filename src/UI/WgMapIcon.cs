using System;
using Fenratro.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// An icon of the big map: the sprite of its kind and the name of what it marks, at that
    /// thing's world position (placed by the map browser). A quest icon belongs to its main quest
    /// (parentQuestID) and tells clickQuestCell when it is clicked; a tracked quest's icons show
    /// the tracked mark.
    /// </summary>
    public class WgMapIcon : UIWidget, IMapIcon, IPointerClickHandler
    {
        [SerializeField]
        private Image image;

        [SerializeField]
        private Text iconName;

        [SerializeField]
        private GameObject trackedMark;

        public string parentQuestID;

        public Action<string> clickQuestCell;

        public string Id { get; private set; }

        public string Name { get; private set; }

        public QuestMapIconType IconType { get; private set; }

        public Vector3 Position { get; set; }

        public void SetData(string parentID, IMapInfoBase info, Sprite sprite, QuestMapIconType type)
        {
            SetData(info.Id, info.Name, info.Position, sprite, type);
            parentQuestID = parentID;
        }

        public void SetData(string id, string name, Vector3 position, Sprite sprite, QuestMapIconType type)
        {
            Id = id;
            Name = name;
            Position = position;
            IconType = type;
            parentQuestID = id;
            gameObject.name = type + "_" + id;
            if (image != null)
            {
                image.sprite = sprite;
            }
            if (iconName != null)
            {
                iconName.text = name ?? string.Empty;
            }
            SetTracked(false);
        }

        public void SetTracked(bool isTracked)
        {
            if (trackedMark != null)
            {
                trackedMark.SetActive(isTracked);
            }
        }

        /// <summary>Turns the picture round the screen's axis, in degrees.</summary>
        public void SetImageRotation(float angle)
        {
            var target = image != null ? image.transform : transform;
            target.localEulerAngles = new Vector3(0f, 0f, angle);
        }

        /// <summary>A quest icon opens its quest in the list.</summary>
        public void Click()
        {
            if (IconType == QuestMapIconType.Quest)
            {
                clickQuestCell?.Invoke(parentQuestID);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Click();
        }
    }
}
