/*
 * Node that drives the emission colour of a set of mesh renderers with a single value, mapping it
 * onto a grey level between black and white.
 */
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    ///  自發光
    [Node("自發光")]
    public class EmissionColor : MonoBehaviour
    {
        ///  父物件
        [Argument("父物件")]         public GameObject parent;
        ///  要變化的物件
        [Argument("要變化的物件")] public MeshRenderer[] targets;
        Material[] materials;

        void Awake()
        {
            // A parent replaces the inspector list with the active MeshRenderers on the parent and
            // under it.
            if (parent != null)
                targets = parent.GetComponentsInChildren<MeshRenderer>();

            materials = new Material[targets.Length];

            for (int i = 0; i < targets.Length; i++)
            {
                if (targets[i] == null || targets[i].material == null)
                    continue;

                // Reading renderer.material gives this renderer its own material instance, so
                // later colour changes do not touch the shared asset.
                materials[i] = targets[i].material;
            }
        }

        [Input("改變自發光顏色")]
        public void ChangeEmissionColor(float vlaue)
        {
            // Color.Lerp clamps the value, so 0.5 yields mid grey (0.5, 0.5, 0.5) and values
            // outside 0 to 1 pin to black or white.
            var color = Color.Lerp(Color.black, Color.white, vlaue);
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i] == null)
                    continue;

                materials[i].SetColor("_EmissionColor", color);
            }
        }
    }
}
