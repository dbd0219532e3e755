/*
 * Node that collects the active MeshRenderers under the assigned parent in Awake. With no parent,
 * it logs an error naming the transform's root instead.
 */
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    ///  強制開啟MeshRenderer
    [Node("強制開啟MeshRenderer")]
    public class MeshRenfererEnable : MonoBehaviour
    {
        ///  父物件
        [Argument("父物件")]         public GameObject parent;
        MeshRenderer[] renderers;

        void Awake()
        {
            // Unity's implicit bool test also treats a destroyed parent as missing, leaving
            // renderers null.
            if (parent)
                renderers = parent.GetComponentsInChildren<MeshRenderer>();
            else
                Logger.LogError("Cant find parent of " + transform.root.name + " !!");
        }

        ///  強制開啟MeshRenderer
        [Input("強制開啟MeshRenderer")]
        public void SetEnable()
        {
        }
    }
}
