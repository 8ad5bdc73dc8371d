/*
 * Loads the mod when BepInEx starts it in the game process. Awake stores the plugin logger for
 * static use, then applies every Harmony patch in this assembly and registers a scene with Atlas
 * and a content bundle with OtherLoader. Both are read from the folder holding this DLL, and both
 * libraries must be present at the listed minimum versions.
 */
using System.ComponentModel;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using FistVR;
using Sodalite.Api;
using Sodalite.ModPanel;
using Sodalite.UiWidgets;
using Valve.VR;
using Valve.VR.InteractionSystem;
using BepInEx.Configuration;
using OtherLoader;

namespace DalbeTia.SpaceAnchor
{
    [BepInProcess("h3vr.exe")]
    [BepInPlugin("DalbeTia.SpaceAnchor", "SpaceAnchor", "0.2.0")]
    [BepInDependency("nrgill28.Atlas", "1.0.1")]
    [BepInDependency("h3vr.otherloader", "1.3.0")]
    [Description("Built with MeatKit")]
    public class SpaceAnchorPlugin : BaseUnityPlugin
    {
        internal static ManualLogSource Logger;
        /// <summary>
        /// Folder of the plugin DLL; the scene and bundle paths resolve against it.
        /// </summary>
        private static readonly string BasePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        private void Awake()
        {
            Logger = base.Logger;
            LoadAssets();
        }

        private void LoadAssets()
        {
            Harmony.CreateAndPatchAll(Assembly.GetExecutingAssembly(), "DalbeTia.SpaceAnchor");
            Atlas.AtlasPlugin.RegisterScene(Path.Combine(BasePath, "greenscreenspace"));
            OtherLoader.OtherLoader.RegisterDirectLoad(BasePath, "DalbeTia.SpaceAnchor", "", "", "spaceanchor", "");
        }
    }
}
