// Stand-in for Decalicious by Three Eyed Games (not the product): decals keep their material and the decal renderer keeps the set of objects that decals must not cover; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace ThreeEyedGames
{
    /// <summary>A decal projected onto the scene with its material.</summary>
    public class Decal : MonoBehaviour
    {
        public Material Material;
    }

    /// <summary>The camera's decal renderer; decals are not drawn onto excluded objects.</summary>
    public class DecaliciousRenderer : MonoBehaviour
    {
        private readonly List<GameObject> excluded = new List<GameObject>();

        /// <summary>Adds an object that decals must not cover; adding it twice keeps it once.</summary>
        public void AddExcludedObject(GameObject go)
        {
            if (go != null && !excluded.Contains(go)) excluded.Add(go);
        }

        public void RemoveExcludeObject(GameObject go)
        {
            excluded.Remove(go);
        }

        public void ClearExcludeObject()
        {
            excluded.Clear();
        }
    }
}
