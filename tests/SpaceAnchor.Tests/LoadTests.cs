/*
 * Checks mod loading and the wrist-menu button. Game.LoadMod registers the scene bundle with
 * Atlas, a direct load with OtherLoader and a Harmony postfix on FVRWristMenu2.Awake. Repeated
 * wakes keep one button, and that button toggles the static FlagPostPlugin.SpawnFlagPosts only
 * inside Game.Scene.
 */
using System.IO;
using System.Linq;
using Atlas;
using FistVR;
using HarmonyLib;
using SeltaRa;
using Sodalite.Api;
using SpaceAnchor.Example;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpaceAnchor.Tests
{
    public class LoadTests
    {
        [Fact]
        public void LoadingTheModPatchesAndRegistersBothBundles()
        {
            Game.LoadMod();
            // Both bundles are expected in the folder of the mod's own assembly.
            string folder = Path.GetDirectoryName(typeof(FlagPostPlugin).Assembly.Location);
            Assert.Contains(Path.Combine(folder, "greenscreenspace"), AtlasPlugin.RegisteredScenes);
            Assert.Contains(OtherLoader.OtherLoader.DirectLoads, l => l.FolderPath == folder && l.Guid == "DalbeTia.SpaceAnchor" && l.LoadAny == "spaceanchor");
            Patches patches = Harmony.GetPatchInfo(AccessTools.Method(typeof(FVRWristMenu2), "Awake"));
            Assert.Contains(patches.Postfixes, p => p.PatchMethod.Name == "AddSpaceAnchorButton");
        }

        [Fact]
        public void EachWristMenuWakeKeepsOneButton()
        {
            Game.LoadMod();
            // Clearing first means the single-button count reflects only the two wakes below.
            WristMenuAPI.Buttons.Clear();
            Game.WakeWristMenu();
            Game.WakeWristMenu();
            Assert.Single(WristMenuAPI.Buttons, b => b.Text == "SetSpaceAnchor?");
        }

        [Fact]
        public void TheButtonTogglesOnlyInGreenScreenSpace()
        {
            Game.NewSession();
            // In MainMenu a press leaves the static flag off, while in Game.Scene one press turns
            // it on and the next turns it off.
            SceneManager.LoadScene("MainMenu");
            Game.Button.Press();
            Assert.False(FlagPostPlugin.SpawnFlagPosts);
            SceneManager.LoadScene(Game.Scene);
            Game.Button.Press();
            Assert.True(FlagPostPlugin.SpawnFlagPosts);
            Game.Button.Press();
            Assert.False(FlagPostPlugin.SpawnFlagPosts);
        }
    }
}
