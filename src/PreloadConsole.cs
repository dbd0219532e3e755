/*
 * Debug overlay showing frame rate plus loading and pooling counts. Update turns frame counts into
 * a per-second fps value. OnGUI draws a small toggle and, only while it is on, a window whose
 * contents come from ConsoleWindow. With Async Queue ticked, the window lists async queues,
 * culling, pool usage and, optionally, bundle state. Otherwise it shows per-type preload and pool
 * counts in a large white font.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Fenratro.Resource;
using Fenratro.Utility;
using Fenratro.Utility.Pool;

public class PreloadConsole : MonoBehaviour
{
    private GUIStyle styleLabel = new GUIStyle();

    private Rect windowRect = new Rect(70, 0, 200, 100);
    private Rect toggleRect = new Rect(60, 0, 20, 60);

    float now = 0;
    int nowCount = 0;
    int fps = 0;
    bool showAsyncQueue = false;
    bool showAvatarList = false;
    bool showAsyncQueueList = false;
    bool showBundleInfo = false;
    Fenratro.Features.CullingSystem cullingSystem;
    // Use this for initialization
    void Start()
    {
        styleLabel.fontSize = 40;
        // -1 asks for the platform's default frame rate, so the fps readout is not held to an
        // earlier target.
        Application.targetFrameRate = -1;
        // Fetched once here; ConsoleWindow reads NeedUpdateCount from it only in the Async Queue
        // view.
        cullingSystem = Fenratro.Game.EntityManager.GetSystem<Fenratro.Features.CullingSystem>();
    }

    private void Update()
    {
        nowCount++;
        now += Time.deltaTime;
        // The while drains whole seconds, so after a long stall (now 2.3) it leaves 0.3, and fps
        // holds all frames counted in that span.
        while (now > 1)
        {
            now -= 1;
            fps = nowCount;
            nowCount = 0;
        }
    }

    bool show = false;
    private void OnGUI()
    {
        show = GUI.Toggle(toggleRect, show, "");
        if (!show)
        {
            return;
        }

        // Storing the returned rect keeps the window's laid-out size between frames; the first
        // argument is the window ID.
        windowRect = GUILayout.Window(3939889, windowRect, ConsoleWindow, "preload");
    }

    void ConsoleWindow(int windowID)
    {
        // Only labels passed styleLabel get the 40-point white text; the others use the default
        // skin.
        styleLabel.normal.textColor = Color.white;
        GUILayout.Label("FPS : " + fps.ToString(), styleLabel);

        showAsyncQueue = GUILayout.Toggle(showAsyncQueue, "Async Queue");
        if (showAsyncQueue)
        {
            GUILayout.Label("Async Queue : " + AsyncTaskQueue.Instance.Count);

            showAvatarList = GUILayout.Toggle(showAvatarList, "Avatar Async Task : " + Fenratro.Features.Wearing.AvatarComponent.asyncList.Count);
            if (showAvatarList)
            {
                // Builds the label from each queued avatar task's Id.
                GUILayout.Label(Fenratro.Features.Wearing.AvatarComponent.asyncList.ToString(x => x.Id));
            }

            showAsyncQueueList = GUILayout.Toggle(showAsyncQueueList, "Object Pool Async Queue : " + ObjectPoolManager.asyncQueue.Count);
            if (showAsyncQueueList)
            {
                // Lists each queued pool request by its Value.
                GUILayout.Label(ObjectPoolManager.asyncQueue.ToString(x => x.Value));
            }

            GUILayout.Label("Culling Update : " + cullingSystem.NeedUpdateCount);
            GUILayout.Label("Used Pools BigThing : " + WorldPreLoader.GetPoolCount(PreLoaderType.BigThing, true));
            GUILayout.Label("Used Pools EventBox : " + WorldPreLoader.GetPoolCount(PreLoaderType.EventBox, true));
            GUILayout.Label("Used Pools Character : " + WorldPreLoader.GetPoolCount(PreLoaderType.Character, true));
            GUILayout.Label("Used Pools DetailThing : " + WorldPreLoader.GetPoolCount(PreLoaderType.DetailThing, true));
            // PreLoaderType.All with false counts idle pools across every type, while the lines
            // above pass true for one type each.
            GUILayout.Label("UnUsed Pools : " + WorldPreLoader.GetPoolCount(PreLoaderType.All, false));

            showBundleInfo = GUILayout.Toggle(showBundleInfo, "Bundle Info");
            if (showBundleInfo)
            {
                // Both bundle lookups are queried twice per draw, once for the count and once for
                // the loop; loading entries show progress, loaded entries show reference count.
                var bundleManager = BundleManagerBySheet.Instance();
                GUILayout.Label("Loading " + bundleManager.GetLoadingBundleInfo().Count);
                foreach (var item in bundleManager.GetLoadingBundleInfo())
                {
                    GUILayout.Label(item.Key + " : " + item.Value.progress);
                }
                GUILayout.Label("Loaded " + bundleManager.GetLoadedBundleInfo().Count);
                foreach (var item in bundleManager.GetLoadedBundleInfo())
                {
                    GUILayout.Label(item.Key + " : " + item.Value.ReferenceCount);
                }
            }
        }
        else
        {
            // Default view: preload counts for each type, including Terrain, followed by the same
            // pool counts as the async view.
            GUILayout.Label("Terrain : " + WorldPreLoader.GetPreloadCount(PreLoaderType.Terrain), styleLabel);
            GUILayout.Label("BigThing : " + WorldPreLoader.GetPreloadCount(PreLoaderType.BigThing), styleLabel);
            GUILayout.Label("EventBox : " + WorldPreLoader.GetPreloadCount(PreLoaderType.EventBox), styleLabel);
            GUILayout.Label("Character : " + WorldPreLoader.GetPreloadCount(PreLoaderType.Character), styleLabel);
            GUILayout.Label("DetailThing : " + WorldPreLoader.GetPreloadCount(PreLoaderType.DetailThing), styleLabel);
            GUILayout.Label("Used Pools BigThing : " + WorldPreLoader.GetPoolCount(PreLoaderType.BigThing, true), styleLabel);
            GUILayout.Label("Used Pools EventBox : " + WorldPreLoader.GetPoolCount(PreLoaderType.EventBox, true), styleLabel);
            GUILayout.Label("Used Pools Character : " + WorldPreLoader.GetPoolCount(PreLoaderType.Character, true), styleLabel);
            GUILayout.Label("Used Pools DetailThing : " + WorldPreLoader.GetPoolCount(PreLoaderType.DetailThing, true), styleLabel);
            GUILayout.Label("UnUsed Pools : " + WorldPreLoader.GetPoolCount(PreLoaderType.All, false), styleLabel);
        }
    }
}
