/*
 * Checks ConFollow through the Game and Engine helpers: each test starts a new session, may place
 * the headset, builds the component and runs two frames before moving the rig or headset. The rig
 * must be pulled back to where it is held, and shifted and turned by the headset's change on a
 * seated zero-pose reset or a jump back to the origin.
 */
using System;
using System.IO;
using FistVR;
using SeltaRa;
using SpaceAnchor.Example;
using UnityEngine;
using Valve.VR;
using Xunit;
using static SpaceAnchor.Tests.Assertions;

namespace SpaceAnchor.Tests
{
    public class ConFollowTests
    {
        private static FVRMovementManager StartFollowing(bool headset, out ConFollow follow)
        {
            FVRMovementManager rig = Game.NewSession();
            // Clears any headset from an earlier test, so that with headset false the component
            // runs while OpenVR.System is null.
            OpenVR.System = null;
            if (headset)
            {
                Game.SetHeadset(0f, 1.7f, 0f, 0f);
            }
            follow = Game.BuildConFollow();
            Engine.RunFrames(2);
            return rig;
        }

        /// <summary>
        /// Invokes every listener added to this event through Listen.
        /// </summary>
        private static void Recenter() =>
            SteamVR_Events.System(EVREventType.VREvent_SeatedZeroPoseReset).Send(new VREvent_t());

        [Fact]
        public void TheRigIsHeldAndARecenterIsCompensated()
        {
            FVRMovementManager rig = Game.NewSession();
            Game.SetHeadset(0.5f, 1.7f, 0.3f, 90f);
            Game.BuildConFollow();
            Engine.RunFrames(2);
            // Moving the held rig is undone in one frame; the first press lets it move, and the
            // second holds it at (1, 0, 0).
            rig.transform.position = new Vector3(2f, 0f, 1f);
            Engine.RunFrame();
            Near(Vector3.zero, rig.transform.position);
            Game.Button.Press();
            rig.transform.position = new Vector3(1f, 0f, 0f);
            Engine.RunFrame();
            Game.Button.Press();
            Engine.RunFrames(2);
            Near(new Vector3(1f, 0f, 0f), rig.transform.position);
            // The headset goes from (0.5, 0.3) at heading 90 to the origin at heading 0, so the
            // rig at (1, 0, 0) shifts +0.5 in x and -0.3 in z (z flips sign between OpenVR's space
            // and the rig's) and turns to 90.
            Game.SetHeadset(0f, 1.7f, 0f, 0f);
            Recenter();
            Engine.RunFrames(3);
            Near(new Vector3(1.5f, 0f, -0.3f), rig.transform.position);
            Assert.Equal(90f, rig.transform.eulerAngles.y, 3);
        }

        /// <summary>
        /// Without the event only a return to x 0 and heading 0 counts: rows 4 and 5 compensate by
        /// (0.5, 0, 0) and a 90 degree turn, rows 2 and 3 move away and leave the rig alone, and
        /// row 1 compensates -0.01 because the event is sent.
        /// </summary>
        [Theory]
        [InlineData(0f, 0f, 0.01f, 0f, true, true)]
        [InlineData(0f, 0f, 0.05f, 0f, false, false)]
        [InlineData(0f, 0f, 0f, 30f, false, false)]
        [InlineData(0.5f, 0f, 0f, 0f, false, true)]
        [InlineData(0f, 90f, 0f, 0f, false, true)]
        public void AResetIsTheEventOrAJumpOrTurnBackToTheOrigin(float fromX, float fromTurn, float toX, float toTurn, bool sendEvent, bool compensated)
        {
            FVRMovementManager rig = Game.NewSession();
            Game.SetHeadset(fromX, 1.7f, 0f, fromTurn);
            Game.BuildConFollow();
            Engine.RunFrames(2);
            Game.SetHeadset(toX, 1.7f, 0f, toTurn);
            if (sendEvent)
            {
                Recenter();
            }
            Engine.RunFrames(15);
            Near(compensated ? new Vector3(fromX - toX, 0f, 0f) : Vector3.zero, rig.transform.position);
            Assert.Equal(compensated ? fromTurn - toTurn : 0f, Mathf.DeltaAngle(0f, rig.transform.eulerAngles.y), 3);
        }

        [Fact]
        public void AHeadJumpWhileTheBodyMovesFastIsHeldBack()
        {
            FVRMovementManager rig = StartFollowing(true, out _);
            // A 0.02 jump within one frame leaves the head at its old spot after that frame.
            Game.SetHeadset(0.02f, 1.7f, 0f, 0f);
            Engine.RunFrame();
            Near(new Vector3(0f, 1.7f, 0f), rig.Head.position);
        }

        [Fact]
        public void NoResetIsDetectedInTheTenFramesAfterACompensation()
        {
            FVRMovementManager rig = StartFollowing(true, out _);
            Recenter();
            Engine.RunFrames(3);
            // The headset is unmoved at the recentre, so the 0.05 jump in the frames that follow
            // must not shift the rig.
            Game.SetHeadset(0.05f, 1.7f, 0f, 0f);
            Engine.RunFrames(12);
            Near(Vector3.zero, rig.transform.position);
        }

        [Fact]
        public void WithoutAHeadsetTheRigIsStillHeld()
        {
            FVRMovementManager rig = StartFollowing(false, out _);
            Recenter();
            rig.transform.position = new Vector3(2f, 0f, 1f);
            Engine.RunFrames(3);
            Near(Vector3.zero, rig.transform.position);
        }

        [Fact]
        public void ModelsFollowTheHandsClickOnAFlipHideWhileHoldingAndFade()
        {
            FVRMovementManager rig = StartFollowing(true, out ConFollow follow);
            // A small aperture, an object held in the left hand and a clockwise smooth turn feed
            // the next frame, whose console output is captured and then restored before asserting.
            follow.conrtog.m_isLargeAperture = false;
            Game.Grab(rig.Hands[0], follow.ConL.AddComponent<FVRInteractiveObject>());
            rig.m_isTwinStickSmoothTurningClockwise = true;
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Engine.RunFrame();
            Console.SetOut(console);
            Assert.Contains("[SM] UIChirp", output.ToString());
            Assert.True(follow.ConGeoRSub.activeSelf);
            Assert.False(follow.ConGeoLSub.activeSelf);
            Assert.False(follow.colGeoL.activeSelf);
            Assert.True(follow.conGeoR.activeSelf);
            Assert.False(rig.m_isTwinStickSmoothTurningClockwise);
            Near(rig.Hands[1].Collider_Fingers.transform.position, follow.ConR.transform.position);
            Game.Button.Press();
            // After a press and 100 frames the green material has faded out and the white one in.
            Engine.RunFrames(100);
            Assert.True(follow.Green.GetColor("_Color").a < 0.01f && follow.White.GetColor("_Color").a > 0.99f);
        }
    }
}
