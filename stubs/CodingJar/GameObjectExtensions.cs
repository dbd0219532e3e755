// Stand-in for CodingJar's scene utilities (not the product): the full hierarchy path of a game object.
using System.Text;
using UnityEngine;

namespace CodingJar
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// The object's path from its root, each name after a '/': a root object "A" gives "/A", its
        /// child "B" gives "/A/B" (the form GameObject.Find takes for a path from the root).
        /// </summary>
        public static string GetFullName(this GameObject go)
        {
            if (go == null) return string.Empty;
            var path = new StringBuilder();
            for (var t = go.transform; t != null; t = t.parent)
            {
                path.Insert(0, "/" + t.name);
            }
            return path.ToString();
        }
    }
}
