/*
 * Keeps its GameObject alive across scene loads by marking it in Start.
 */
using UnityEngine;

namespace Fenratro.Wulin
{
    public class DontDestroyOnLoad : MonoBehaviour
    {
        void Start()
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
