using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using Fenratro.Resource;
using Newtonsoft.Json;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Fenratro.Utility
{
    public static class Extensions
    {
        public static bool HasAttribute<T>(this Type type) where T : Attribute
        {
            return type.IsDefined(typeof(T), true);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// True when the collection exists and holds at least one element.
        /// </summary>
        public static bool HasData<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }

        /// <summary>
        /// A random element, or the default when there is none.
        /// </summary>
        public static T Random<T>(this IList<T> list)
        {
            if (list == null || list.Count == 0)
                return default(T);
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        public static int CountIf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return source.Count(predicate);
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source.ToArray())
                action(item);
        }

        /// <summary>
        /// The element with the smallest key, without sorting; the default when there is none.
        /// </summary>
        public static T MinByNonAlloc<T>(this IList<T> list, Func<T, float> key)
        {
            T best = default(T);
            float min = float.MaxValue;
            for (int i = 0; i < list.Count; i++)
            {
                float value = key(list[i]);
                if (value < min)
                {
                    min = value;
                    best = list[i];
                }
            }
            return best;
        }

        /// <summary>
        /// One line for each element, as the selector writes it.
        /// </summary>
        public static string ToString<T>(this IEnumerable<T> source, Func<T, string> selector)
        {
            return string.Join("\n", source.Select(selector));
        }

        /// <summary>
        /// Both ends included.
        /// </summary>
        public static bool Between(this float value, float min, float max)
        {
            return value >= min && value <= max;
        }

        public static bool Between(this int value, int min, int max)
        {
            return value >= min && value <= max;
        }

        /// <summary>
        /// The text between the first open character and the next close character after it, e.g.
        /// "{0,1,2}, 5".Select('{', '}') gives "0,1,2"; the whole text when they are missing.
        /// </summary>
        public static string Select(this string text, char open, char close)
        {
            int start = text.IndexOf(open);
            int end = start < 0 ? -1 : text.IndexOf(close, start + 1);
            return end < 0 ? text : text.Substring(start + 1, end - start - 1);
        }

        /// <summary>
        /// Copies every instance field of the source's type onto the target (a shallow copy).
        /// </summary>
        public static void CopyMemberTo<T>(this T source, T target)
        {
            for (var type = source.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(target, field.GetValue(source));
            }
        }

        public static float HorizontalDistance(this Vector3 a, Vector3 b)
        {
            return new Vector2(a.x - b.x, a.z - b.z).magnitude;
        }

        public static float VerticalDistance(this Vector3 a, Vector3 b)
        {
            return Mathf.Abs(a.y - b.y);
        }

        /// <summary>
        /// The length of a path of points, measured in 3D.
        /// </summary>
        public static float Magnitude(this IList<Vector3> path)
        {
            float length = 0f;
            for (int i = 1; i < path.Count; i++)
                length += Vector3.Distance(path[i - 1], path[i]);
            return length;
        }

        /// <summary>
        /// The length of a path of points, measured on the ground plane.
        /// </summary>
        public static float HorizontalMagnitude(this IList<Vector3> path)
        {
            float length = 0f;
            for (int i = 1; i < path.Count; i++)
                length += path[i - 1].HorizontalDistance(path[i]);
            return length;
        }

        /// <summary>
        /// Cuts the path where its ground-plane length reaches maxLength.
        /// </summary>
        public static void ClampMagnitudeHorizontal(this List<Vector3> path, float maxLength)
        {
            float length = 0f;
            for (int i = 1; i < path.Count; i++)
            {
                float step = path[i - 1].HorizontalDistance(path[i]);
                if (length + step > maxLength)
                {
                    path[i] = Vector3.Lerp(path[i - 1], path[i], step > 0f ? (maxLength - length) / step : 0f);
                    path.RemoveRange(i + 1, path.Count - i - 1);
                    return;
                }
                length += step;
            }
        }

        public static T AddComponentIfNotExist<T>(this GameObject gameObject, Action<T> onAdded = null) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            if (component == null)
            {
                component = gameObject.AddComponent<T>();
                onAdded?.Invoke(component);
            }
            return component;
        }

        public static T Instantiate<T>(this T original) where T : Object
        {
            return Object.Instantiate(original);
        }

        public static void Destroy(this Object obj)
        {
            Object.Destroy(obj);
        }

        /// <summary>
        /// How far down the projector reaches.
        /// </summary>
        public static void SetHeight(this Projector projector, float height)
        {
            projector.farClipPlane = height;
        }

        /// <summary>
        /// The half-size of the area the projector covers.
        /// </summary>
        public static void SetSize(this Projector projector, float size)
        {
            projector.orthographicSize = size;
        }

        /// <summary>
        /// The camera sees as far as the terrain is shown.
        /// </summary>
        public static void SetDefaultCulling(this com.ootii.Cameras.CameraController controller)
        {
            if (controller.Camera != null)
                controller.Camera.farClipPlane = GameConfig.LodLevelValue.TerrainVisible;
        }

        /// <summary>
        /// Destroys the component, leaving its object.
        /// </summary>
        public static void DestroyThisComponent(this Component component)
        {
            Object.Destroy(component);
        }

        public static void DestoryImmediate(this Object obj)
        {
            Object.DestroyImmediate(obj);
        }

        /// <summary>
        /// True for an engine object that was destroyed while a reference to it remains.
        /// </summary>
        public static bool IsDestroyed(this Object obj)
        {
            return !ReferenceEquals(obj, null) && obj == null;
        }

        /// <summary>
        /// Calls the action on the transform and every transform below it.
        /// </summary>
        public static void Traversal(this Transform transform, Action<Transform> action)
        {
            action(transform);
            foreach (Transform child in transform)
                child.Traversal(action);
        }

        /// <summary>
        /// Puts the object at the position, standing on the ground found below or above it.
        /// </summary>
        public static void SetOnTerrain(this GameObject gameObject, Vector3 position)
        {
            RaycastHit hit;
            if (Physics.Raycast(position + Vector3.up * 100f, Vector3.down, out hit, 200f, LayerMask.GetMask("Ground")))
                position.y = hit.point.y;
            gameObject.transform.position = position;
        }

        /// <summary>
        /// Moves the transform to the target over the duration, keeping it on the ground of the
        /// layer mask below each point of the way.
        /// </summary>
        public static Tweener DORaycastMove(this Transform transform, Vector3 target, LayerMask mask, float duration)
        {
            var start = transform.position;
            return DOTween.To(() => 0f, t =>
            {
                var point = Vector3.Lerp(start, target, t);
                RaycastHit hit;
                if (Physics.Raycast(point + Vector3.up * 2f, Vector3.down, out hit, 4f, mask))
                    point.y = hit.point.y;
                transform.position = point;
            }, 1f, duration);
        }

        /// <summary>
        /// The text of a resource (a byte order mark is dropped), or null when no provider has it.
        /// </summary>
        public static string LoadString(this IResourceProvider resource, string path)
        {
            var bytes = resource.LoadBytes(path);
            if (bytes == null)
                return null;
            using (var reader = new StreamReader(new MemoryStream(bytes), true))
                return reader.ReadToEnd();
        }

        public static T LoadJsonObject<T>(this IResourceProvider resource, string path, JsonSerializerSettings settings = null)
        {
            var text = resource.LoadString(path);
            if (text == null)
                return default(T);
            return JsonConvert.DeserializeObject<T>(text, settings);
        }

        /// <summary>
        /// Marks a block as a profiler sample while the returned token lives.
        /// </summary>
        public static SampleToken Sample(string name)
        {
            return new SampleToken(name);
        }

        /// <summary>
        /// A profiler sample of a block: begun when made, ended when disposed. The engine stand-in
        /// has no profiler, so it only keeps the name.
        /// </summary>
        public class SampleToken : IDisposable
        {
            public string Name { get; private set; }

            public SampleToken(string name)
            {
                Name = name;
            }

            public void Dispose()
            {
            }
        }
    }
}
