using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// The culling levels are the distances of GameConfig.LodLevelValue, one for each CullingLevel
    /// (None is 0). A component is at the nearest level whose distance is not less than the
    /// player's distance to its bounding sphere, and at no level (int.MaxValue) beyond the last.
    /// Update measures every component once against the player object and reports level changes
    /// through the component's events.
    /// </summary>
    public class CullingManager : ICullingManager
    {
        private class Record
        {
            public CullingComponent component;
            public Vector3 position;
        }

        private static readonly int LevelCount = System.Enum.GetValues(typeof(CullingLevel)).Length;

        private readonly float[] levels = new float[LevelCount];
        private readonly List<Record> records = new List<Record>();
        private readonly Dictionary<CullingComponent, Record> index = new Dictionary<CullingComponent, Record>();

        public bool Enabled { get; set; } = true;

        /// <summary>
        /// The distance of the level; None is 0.
        /// </summary>
        public static float GetValueByLevel(CullingLevel level)
        {
            CullingLevelValue value = GameConfig.LodLevelValue;
            switch (level)
            {
                case CullingLevel.Closest: return value.Closest;
                case CullingLevel.Near: return value.Near;
                case CullingLevel.Mid: return value.Mid;
                case CullingLevel.Far: return value.Far;
                case CullingLevel.NpcVisible: return value.NpcVisible;
                case CullingLevel.NpcPool: return value.NpcPool;
                case CullingLevel.SceneLoad64: return value.SceneLoad64;
                case CullingLevel.SceneLoad96: return value.SceneLoad96;
                case CullingLevel.SceneLoad128: return value.SceneLoad128;
                case CullingLevel.SceneLoad256: return value.SceneLoad256;
                case CullingLevel.SceneLoad512: return value.SceneLoad512;
                case CullingLevel.TerrainVisible: return value.TerrainVisible;
                default: return 0f;
            }
        }

        /// <summary>
        /// The distance of the level with that index; an index past the levels (int.MaxValue: no
        /// level) is infinitely far.
        /// </summary>
        public static float GetValueByIndex(int index)
        {
            if (index < 0 || index >= LevelCount)
            {
                return float.PositiveInfinity;
            }
            return GetValueByLevel((CullingLevel)index);
        }

        /// <summary>
        /// The index of the level a distance falls into, by the distances read this frame.
        /// </summary>
        private int GetLevelIndex(float distance)
        {
            for (int i = 0; i < LevelCount; i++)
            {
                if (distance <= levels[i])
                {
                    return i;
                }
            }
            return CullingComponent.NoLevel;
        }

        public void Add(CullingComponent component, Vector3 position)
        {
            if (component == null)
            {
                return;
            }
            Record record;
            if (!index.TryGetValue(component, out record))
            {
                record = new Record { component = component };
                index.Add(component, record);
                records.Add(record);
            }
            record.position = position;
        }

        public void Remove(CullingComponent component)
        {
            Record record;
            if (component != null && index.TryGetValue(component, out record))
            {
                index.Remove(component);
                records.Remove(record);
            }
        }

        public void Update(CullingComponent component, Vector3 position)
        {
            Record record;
            if (component != null && index.TryGetValue(component, out record))
            {
                record.position = position;
            }
        }

        public void Update()
        {
            if (!Enabled)
            {
                return;
            }
            GameObject player = Game.PlayerFSM != null ? Game.PlayerFSM.Player : null;
            if (player == null)
            {
                return;
            }
            Vector3 reference = player.transform.position;
            for (int i = 0; i < LevelCount; i++)
            {
                levels[i] = GetValueByIndex(i);
            }
            Camera camera = Camera.main;
            float viewAngle = camera != null ? HalfViewAngle(camera) : 0f;

            // A handler may add or remove components (or whole entities), so a copy is walked and
            // records removed meanwhile are skipped.
            foreach (Record record in records.ToArray())
            {
                CullingComponent component = record.component;
                if (component.StopUpdate || !index.ContainsKey(component))
                {
                    continue;
                }
                float distance = Vector3.Distance(reference, record.position) - component.Radius;
                component.Visible = camera != null && IsInView(camera, viewAngle, record.position, component.Radius);
                component.ChangeLevel(GetLevelIndex(distance));
            }
        }

        public IEnumerable<CullingComponent> Query(CullingLevel level)
        {
            var result = new List<CullingComponent>();
            for (int i = 0; i < records.Count; i++)
            {
                int current = records[i].component.CurrentLevelIndex;
                if (current != CullingComponent.NoLevel && current <= (int)level)
                {
                    result.Add(records[i].component);
                }
            }
            return result;
        }

        /// <summary>
        /// Half the camera's view angle, the wider of its vertical and horizontal ones.
        /// </summary>
        private static float HalfViewAngle(Camera camera)
        {
            float vertical = camera.fieldOfView * 0.5f;
            float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
            float horizontal = Mathf.Atan(Mathf.Tan(vertical * Mathf.Deg2Rad) * aspect) * Mathf.Rad2Deg;
            return Mathf.Max(vertical, horizontal);
        }

        /// <summary>
        /// Whether the sphere reaches into the camera's view cone.
        /// </summary>
        private static bool IsInView(Camera camera, float halfAngle, Vector3 center, float radius)
        {
            Vector3 toCenter = center - camera.transform.position;
            float distance = toCenter.magnitude;
            if (distance <= radius)
            {
                return true;
            }
            float reach = halfAngle + Mathf.Asin(Mathf.Clamp01(radius / distance)) * Mathf.Rad2Deg;
            return Vector3.Angle(camera.transform.forward, toCenter) <= reach;
        }
    }
}
