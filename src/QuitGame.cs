/*
 * On application quit, logs a message and then kills the current process.
 */
using Fenratro;
using UnityEngine;

public class QuitGame : MonoBehaviour
{
    private void OnApplicationQuit()
    {
        Logger.Log("離開遊戲被執行~~~~~");
        System.Diagnostics.Process.GetCurrentProcess().Kill();
    }
}
