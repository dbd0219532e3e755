/*
 * Fills the required UILoopScrollRect with its cells once, when the object starts.
 */
using UnityEngine;

using Fenratro.UI;

[RequireComponent(typeof(UILoopScrollRect))]
[DisallowMultipleComponent]
public class InitOnStart : MonoBehaviour
{
    void Start ()
    {
        GetComponent<UILoopScrollRect> ().RefillCells ();
    }
}
