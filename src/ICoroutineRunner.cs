using System.Collections;
using UnityEngine;

namespace Fenratro
{
    /// <summary>
    /// Runs coroutines for objects that are not MonoBehaviours themselves.
    /// </summary>
    public interface ICoroutineRunner
    {
        Coroutine StartCoroutine(IEnumerator enumerator);
    }
}
