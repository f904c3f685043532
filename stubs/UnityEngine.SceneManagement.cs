// A stand-in for Unity's scene manager, written for this project: scenes are built in code by the host.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Unity's SceneManager has no Register; its scenes come from the build settings.
    /// </summary>
    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        // Host: the code that builds the scene of this name
        public static void Register(string sceneName, Action build) => scenes[sceneName] = build;

        // The scene loads at the end of the frame
        public static void LoadScene(string sceneName) => Engine.nextScene = sceneName;
    }
}
