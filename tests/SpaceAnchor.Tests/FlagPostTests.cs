/*
 * Drives the flag-post placing mode through Game and Engine. A wrist-menu button press followed by
 * a frame toggles the mode, Game.Place and Game.Hold work through a hand's trigger, and
 * Game.Plugin exposes the posts, preview and anchor for checking. The tests cover hand display and
 * collider changes, the green-then-red order, settled posts anchoring and then carrying the rig,
 * teardown, duplicate posts and the trigger-hold preview.
 */
using System;
using System.Linq;
using FistVR;
using SeltaRa;
using SpaceAnchor.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static SpaceAnchor.Tests.Assertions;

namespace SpaceAnchor.Tests
{
    public class FlagPostTests
    {
        /// <summary>
        /// Two posts two units apart on x and mirrored about the z axis, so their midpoint is
        /// (0,0,2) and the green-to-red direction (-2,0,0) has a yaw of 270 degrees.
        /// </summary>
        private static readonly Vector3 First = new Vector3(1f, 0f, 2f);
        private static readonly Vector3 Second = new Vector3(-1f, 0f, 2f);

        /// <summary>
        /// The frame after the press is needed before Place or Hold is used on the returned rig.
        /// </summary>
        private static FVRMovementManager StartPlacing()
        {
            FVRMovementManager rig = Game.NewSession();
            Game.Button.Press();
            Engine.RunFrame();
            return rig;
        }

        /// <summary>
        /// Clones the spawner entry's main object with no rotation, so posts appear without the
        /// placing mode.
        /// </summary>
        private static GameObject Spawn(string itemID, Vector3 position) =>
            UnityEngine.Object.Instantiate(IM.GetSpawnerID(itemID).MainObject.GetGameObject(), position, Quaternion.identity);

        [Fact]
        public void TheModeShowsEmptyHandsHalvesTheirRadiiAndAdoptsAPostInTheScene()
        {
            FVRMovementManager rig = Game.NewSession();
            // These radii are read before the mode starts, so the halving and the later restore
            // compare against the originals.
            float palm = rig.Hands[0].Collider_Palm.radius;
            float fingers = rig.Hands[1].Collider_Fingers.radius;
            Assert.False(rig.Hands[0].Display_Controller.activeSelf);
            // A post already in the scene, held by hand 1, is adopted as the plugin's red post,
            // and that busy hand keeps its controller model hidden.
            GameObject existing = Spawn("FlagPostRed", Vector3.zero);
            Game.Grab(rig.Hands[1], existing.AddComponent<FVRInteractiveObject>());
            Game.Button.Press();
            Engine.RunFrame();
            Assert.True(rig.Hands[0].Display_Controller.activeSelf);
            Assert.False(rig.Hands[1].Display_Controller.activeSelf);
            Assert.False(rig.Hands[0].Display_Controller_Index.activeSelf);
            Assert.Equal(palm / 2f, rig.Hands[0].Collider_Palm.radius);
            Assert.Equal(fingers / 2f, rig.Hands[1].Collider_Fingers.radius);
            Assert.Equal(existing, Game.Plugin.FlagPostRed);
            Game.Button.Press();
            Engine.RunFrame();
            Assert.Equal(palm, rig.Hands[0].Collider_Palm.radius);
        }

        [Fact]
        public void ReleasesPlaceGreenThenRedThenGreenAgain()
        {
            // Placement alternates by count, not by hand: hand 0 places green, hand 1 places red,
            // then hand 0 moves green while red stays.
            FVRMovementManager rig = StartPlacing();
            Game.Place(rig.Hands[0], First);
            Near(First, Game.Plugin.FlagPostGreen.transform.position);
            Game.Place(rig.Hands[1], Second);
            Near(Second, Game.Plugin.FlagPostRed.transform.position);
            Vector3 third = new Vector3(3f, 0f, 0f);
            Game.Place(rig.Hands[0], third);
            Near(third, Game.Plugin.FlagPostGreen.transform.position);
            Near(Second, Game.Plugin.FlagPostRed.transform.position);
        }

        [Fact]
        public void SettledPostsAnchorTheRigAndCarryItWhenOneMoves()
        {
            FVRMovementManager rig = StartPlacing();
            Game.Place(rig.Hands[0], First);
            Game.Place(rig.Hands[1], Second);
            // After twenty frames both posts have settled, the anchor sits at their midpoint
            // (0,0,2) facing 270 degrees, and the rig stays at the origin.
            Engine.RunFrames(20);
            Near(new Vector3(0f, 0f, 2f), Game.Plugin.Anchor.transform.position);
            Assert.Equal(270f, Game.Plugin.Anchor.transform.eulerAngles.y, 2);
            Near(Vector3.zero, rig.transform.position);
            // With red at (-1,0,4) the midpoint becomes (0,0,3) and the green-to-red yaw becomes
            // 315, a 45 degree turn. Turning the rig's offset (0,0,-2) by 45 degrees gives
            // (-1.4142,0,-1.4142), and adding that to the midpoint gives the expected rig position
            // at yaw 45.
            Game.Plugin.FlagPostRed.transform.position = new Vector3(-1f, 0f, 4f);
            Engine.RunFrame();
            Near(new Vector3(-1.4142f, 0f, 1.5858f), rig.transform.position);
            Assert.Equal(45f, rig.transform.eulerAngles.y, 2);
            Assert.True(GM.CurrentSceneSettings.IsSceneSavingEnabled);
        }

        [Fact]
        public void TurningOffClearsEverythingAndLeavingTheSceneResetsPlacement()
        {
            FVRMovementManager rig = StartPlacing();
            FlagPostPlugin plugin = Game.Plugin;
            Game.Place(rig.Hands[0], First);
            Game.Place(rig.Hands[1], Second);
            Engine.RunFrames(20);
            // Turning the mode off destroys both post types and clears the preview and both anchor
            // fields.
            Game.Button.Press();
            Engine.RunFrame();
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<FlagPostRed>());
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<FlagPostGreen>());
            Assert.True(plugin.FlagPostPreView == null && plugin.Anchor == null && plugin.AnchorGM == null);
            // After turning the mode on again, one placement leaves shouldsetred set, and loading
            // MainMenu clears it along with the green post.
            Game.Button.Press();
            Game.Place(rig.Hands[0], First);
            Assert.True(plugin.shouldsetred);
            SceneManager.LoadScene("MainMenu");
            Engine.RunFrame();
            Assert.False(plugin.shouldsetred);
            Assert.True(plugin.FlagPostGreen == null);
        }

        [Theory]
        [InlineData(typeof(FlagPostRed))]
        [InlineData(typeof(FlagPostGreen))]
        public void OfTwoCopiesOfAPostTheNewcomerGoesAndOfTwoNewOnesOneStays(Type post)
        {
            // The copy that has settled for twenty frames is kept when a second one appears at
            // (2,0,0), and it keeps its position and zero yaw.
            Game.NewSession();
            GameObject survivor = Spawn(post.Name, Vector3.zero);
            Engine.RunFrames(20);
            Spawn(post.Name, new Vector3(2f, 0f, 0f));
            Engine.RunFrames(20);
            Assert.Equal(survivor, Assert.Single(Posts(post)).gameObject);
            Near(Vector3.zero, survivor.transform.position);
            Assert.Equal(0f, survivor.transform.eulerAngles.y);
            // When both copies spawn before any frame runs, exactly one survives, but which one is
            // not checked.
            Game.NewSession();
            Spawn(post.Name, Vector3.zero);
            Spawn(post.Name, new Vector3(2f, 0f, 0f));
            Engine.RunFrames(20);
            Assert.Single(Posts(post));
        }

        private static MonoBehaviour[] Posts(Type post) =>
            UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.GetType() == post).ToArray();

        [Fact]
        public void AfterLeavingAndComingBackNewPostsAnchorTheRigWhereItStands()
        {
            StartPlacing();
            Game.Place(GM.CurrentMovementManager.Hands[0], First);
            Game.Place(GM.CurrentMovementManager.Hands[1], Second);
            Engine.RunFrames(20);
            Game.EnterScene("MainMenu");
            Engine.RunFrame();
            FVRMovementManager rig = Game.EnterScene(Game.Scene);
            Engine.RunFrame();
            Game.Place(rig.Hands[0], First);
            Game.Place(rig.Hands[1], Second);
            Engine.RunFrames(20);
            Near(Vector3.zero, rig.transform.position);
        }

        [Fact]
        public void ThePreviewShowsOnlyAfterAFullSecondOfTrigger()
        {
            FVRMovementManager rig = StartPlacing();
            // The preview is hidden after 45 held frames and shown at the hit point after 55, so
            // the threshold lies between those counts.
            Game.Hold(rig.Hands[0], First, 45);
            Assert.False(Game.Plugin.FlagPostPreView.activeSelf);
            Engine.RunFrames(10);
            Assert.True(Game.Plugin.FlagPostPreView.activeSelf);
            Near(First, Game.Plugin.FlagPostPreView.transform.position);
            rig.Hands[0].Input.TriggerFloat = 0f;
            Engine.RunFrames(2);
        }

        [Fact]
        public void TheSecondHandIsIgnoredWhileTheFirstHolds()
        {
            FVRMovementManager rig = StartPlacing();
            // Hand 1 starts holding while hand 0 still holds, yet the preview stays at hand 0's
            // point and the release places green there.
            Game.Hold(rig.Hands[0], First, 55);
            Game.Hold(rig.Hands[1], Second, 55);
            Near(First, Game.Plugin.FlagPostPreView.transform.position);
            rig.Hands[0].Input.TriggerFloat = 0f;
            rig.Hands[1].Input.TriggerFloat = 0f;
            Engine.RunFrames(2);
            Near(First, Game.Plugin.FlagPostGreen.transform.position);
        }

        [Fact]
        public void ARayThatHitsNothingLeavesThePreviewWhereItWas()
        {
            FVRMovementManager rig = StartPlacing();
            Game.Hold(rig.Hands[0], First, 55);
            // Moving the aim to (50,0,0) for five frames leaves the preview at its last point.
            Game.Hold(rig.Hands[0], new Vector3(50f, 0f, 0f), 5);
            Near(First, Game.Plugin.FlagPostPreView.transform.position);
            rig.Hands[0].Input.TriggerFloat = 0f;
            Engine.RunFrames(2);
        }
    }
}
