using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// The big map: the world seen from above (x, z) at a scale, panned with the stick and zoomed,
    /// the icons placed at their world positions and a crosshair (center) in the middle. The icon
    /// nearest the crosshair is the main one: its name shows, a click on a teleporter asks to go
    /// there (showTransferEvent) and a click on a quest opens the quest.
    /// </summary>
    public class WgMapBrowser : UIBlock
    {
        /// <summary>The crosshair; it follows the mouse while the mouse is the input.</summary>
        public Text center;

        [SerializeField]
        private Text mainIconName;

        /// <summary>Map units a world unit takes.</summary>
        [SerializeField]
        private float scale = 0.1f;

        [SerializeField]
        private float minScale = 0.02f;

        [SerializeField]
        private float maxScale = 0.5f;

        /// <summary>Map units the view moves in a second at a full stick.</summary>
        [SerializeField]
        private float panSpeed = 500f;

        /// <summary>How near the crosshair (in map units) an icon must be to be the main one.</summary>
        [SerializeField]
        private float triggerRadius = 30f;

        private readonly List<WgMapIcon> icons = new List<WgMapIcon>();

        /// <summary>Where the world's origin stands on the map, from the middle of the browser.</summary>
        private Vector2 offset;

        private WgMapIcon mainIcon;

        /// <summary>The viewport position of the crosshair when the main icon was last looked up.</summary>
        [NonSerialized]
        public Vector2 centerPosition;

        public Action<string> showTransferEvent;

        /// <summary>Places the icon after a frame, once it is set up, and keeps it placed.</summary>
        public IEnumerator RegisterIcon(WgMapIcon icon)
        {
            yield return null;
            if (icon == null || icons.Contains(icon))
            {
                yield break;
            }
            icons.Add(icon);
            Place(icon);
        }

        public void UnregisterIcon(WgMapIcon icon)
        {
            icons.Remove(icon);
            if (mainIcon == icon)
            {
                SetMainIcon(null);
            }
        }

        public void UpdateIcons()
        {
            icons.RemoveAll(icon => icon == null);
            foreach (var icon in icons)
            {
                Place(icon);
            }
        }

        /// <summary>Moves the view so the world position stands under the crosshair.</summary>
        public void CenterAlign(Vector3 worldPosition)
        {
            offset = CenterLocal() - new Vector2(worldPosition.x, worldPosition.z) * scale;
            UpdateIcons();
            GetMainIcon();
        }

        /// <summary>Puts the crosshair back in the middle.</summary>
        public void ResetCenter()
        {
            if (center != null)
            {
                center.transform.localPosition = Vector3.zero;
            }
            GetMainIcon();
        }

        /// <summary>The world position under the crosshair (on the ground plane).</summary>
        public Vector3 GetMapPosition()
        {
            var world = (CenterLocal() - offset) / scale;
            return new Vector3(world.x, 0f, world.y);
        }

        /// <summary>Moves the view in the direction, as a stick does.</summary>
        public void ControlMap(Vector2 direction)
        {
            offset -= direction * panSpeed * Time.deltaTime;
            UpdateIcons();
            GetMainIcon();
        }

        /// <summary>Zooms in (positive) or out by that part, keeping the place under the crosshair.</summary>
        public void Zoom(float amount)
        {
            var under = GetMapPosition();
            scale = Mathf.Clamp(scale * (1f + amount), minScale, maxScale);
            CenterAlign(under);
        }

        /// <summary>Makes the icon nearest the crosshair, if near enough, the main one.</summary>
        public void GetMainIcon()
        {
            var camera = Camera.main;
            if (center != null && camera != null)
            {
                centerPosition = camera.ScreenToViewportPoint(center.transform.position);
            }
            var crosshair = CenterLocal();
            WgMapIcon nearest = null;
            float best = triggerRadius;
            foreach (var icon in icons)
            {
                if (icon == null || !icon.gameObject.activeInHierarchy)
                {
                    continue;
                }
                float distance = Vector2.Distance(WorldToMap(icon.Position), crosshair);
                if (distance <= best)
                {
                    best = distance;
                    nearest = icon;
                }
            }
            SetMainIcon(nearest);
        }

        /// <summary>Acts on the main icon: a teleporter asks to go there, a quest opens in the list.</summary>
        public void CenterClick()
        {
            GetMainIcon();
            if (mainIcon == null)
            {
                return;
            }
            if (mainIcon.IconType == QuestMapIconType.Teleporter)
            {
                showTransferEvent?.Invoke(mainIcon.Name);
            }
            else
            {
                mainIcon.Click();
            }
        }

        private void SetMainIcon(WgMapIcon icon)
        {
            mainIcon = icon;
            if (mainIconName != null)
            {
                mainIconName.text = icon != null ? icon.Name : string.Empty;
            }
        }

        private void Place(WgMapIcon icon)
        {
            if (icon == null)
            {
                return;
            }
            var position = WorldToMap(icon.Position);
            icon.transform.localPosition = new Vector3(position.x, position.y, 0f);
        }

        private Vector2 WorldToMap(Vector3 worldPosition)
        {
            return offset + new Vector2(worldPosition.x, worldPosition.z) * scale;
        }

        private Vector2 CenterLocal()
        {
            if (center == null)
            {
                return Vector2.zero;
            }
            var local = transform.InverseTransformPoint(center.transform.position);
            return new Vector2(local.x, local.y);
        }
    }
}
