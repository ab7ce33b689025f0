// Stand-in for Firebase Analytics (Firebase.Analytics): only the namespace is imported; events go through DalraVo's AnalyticUtility.
// Stand-in for NiceVibrations (MoreMountains.NiceVibrations): the device's vibrator, printing each vibration.
// Stand-in for SimpleFileBrowser: a save/load dialog that stays open until the player picks a path or cancels.
// Stand-in for RuntimeInspector (RuntimeInspectorNamespace): in-game hierarchy and inspector panels, holding what they show.
// Stand-in for Unity UI Extensions (UnityEngine.UI.Extensions): HorizontalScrollSnap, a paged scroll view.
// Stand-in for UnityMainThreadDispatcher: runs queued actions in its Update, on the main loop.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics { }
}

namespace MoreMountains.NiceVibrations
{
    public enum HapticTypes
    {
        LightImpact
    }

    public static class MMVibrationManager
    {
        public static void iOSInitializeHaptics() { }

        public static void Vibrate()
        {
            Console.WriteLine("[vibration] Vibrate");
        }

        public static void Haptic(HapticTypes type)
        {
            Console.WriteLine("[vibration] Haptic " + type);
        }
    }
}

namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        public delegate void OnSuccess(string path);
        public delegate void OnCancel();

        private static OnSuccess onSuccess;
        private static OnCancel onCancel;

        // Hook for the start: a dialog is open and waits for Pick or Cancel.
        public static bool IsOpen { get; private set; }

        public static void ShowSaveDialog(OnSuccess onSuccess, OnCancel onCancel, bool folderMode, string initialPath, string title, string buttonText)
        {
            Show(onSuccess, onCancel, initialPath, title);
        }

        public static void ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, bool folderMode, string initialPath, string title, string buttonText)
        {
            Show(onSuccess, onCancel, initialPath, title);
        }

        private static void Show(OnSuccess success, OnCancel cancel, string initialPath, string title)
        {
            onSuccess = success;
            onCancel = cancel;
            IsOpen = true;
            Console.WriteLine("[file browser] " + title + " dialog open at " + initialPath);
        }

        public static void Pick(string path)
        {
            if (!IsOpen)
            {
                return;
            }
            IsOpen = false;
            Console.WriteLine("[file browser] picked " + path);
            onSuccess?.Invoke(path);
        }

        public static void Cancel()
        {
            if (!IsOpen)
            {
                return;
            }
            IsOpen = false;
            Console.WriteLine("[file browser] cancelled");
            onCancel?.Invoke();
        }
    }
}

namespace RuntimeInspectorNamespace
{
    public class RuntimeHierarchy : MonoBehaviour
    {
        public bool ExposeUnityScenes = true;
    }

    public class RuntimeInspector : MonoBehaviour
    {
        public object InspectedObject { get; private set; }

        public void Inspect(object obj)
        {
            InspectedObject = obj;
        }
    }
}

namespace UnityEngine.UI.Extensions
{
    public class HorizontalScrollSnap : MonoBehaviour
    {
        public int StartingScreen;
        public UnityEvent<int> OnSelectionPageChangedEvent = new UnityEvent<int>();

        // Hook for the start: the page shown, so a swipe can go to the next or previous one.
        public int CurrentPage { get; private set; }

        // The pages are the children of its content, its first child; a page outside them is not gone to.
        public void GoToScreen(int page)
        {
            if (page < 0 || page >= transform.GetChild(0).childCount)
            {
                return;
            }
            CurrentPage = page;
            OnSelectionPageChangedEvent.Invoke(page);
        }
    }
}

public class UnityMainThreadDispatcher : MonoBehaviour
{
    private static UnityMainThreadDispatcher instance;
    private readonly Queue<Action> actions = new Queue<Action>();

    public static UnityMainThreadDispatcher Instance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<UnityMainThreadDispatcher>();
        }
        if (instance == null)
        {
            instance = new GameObject("UnityMainThreadDispatcher").AddComponent<UnityMainThreadDispatcher>();
        }
        return instance;
    }

    // Every caller here is on the main loop already, so the queue needs no lock.
    public void Enqueue(Action action)
    {
        actions.Enqueue(action);
    }

    // Actions queued by an action run in the same Update.
    private void Update()
    {
        while (actions.Count > 0)
        {
            actions.Dequeue()();
        }
    }
}
