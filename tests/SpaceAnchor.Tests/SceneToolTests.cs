/*
 * Covers three scene helpers. A GraabTransfer's collider follows whether its target is held, a
 * SpawnerHide scales the item spawner to zero, including a replacement made after the first is
 * destroyed, and a SnapToPoint copies Targ's position and rotation onto Obj each frame.
 */
using FistVR;
using SeltaRa;
using SpaceAnchor.Example;
using UnityEngine;
using Xunit;
using static SpaceAnchor.Tests.Assertions;

namespace SpaceAnchor.Tests
{
    public class SceneToolTests
    {
        [Fact]
        public void TheHandlesColliderIsOnOnlyWhileItsTargetIsHeld()
        {
            FVRMovementManager rig = Game.NewSession();
            GraabTransfer handle = Game.BuildGrabHandle();
            // Grabbing the handle itself neither enables the collider nor leaves the handle marked
            // held; only holding targ turns the collider on.
            Game.Grab(rig.Hands[1], handle.grab);
            Engine.RunFrame();
            Assert.False(handle.col.enabled);
            Assert.False(handle.grab.m_isHeld);
            Game.Grab(rig.Hands[0], handle.targ);
            Engine.RunFrame();
            Assert.True(handle.col.enabled);
        }

        [Fact]
        public void TheItemSpawnerAndItsReplacementAreScaledToZero()
        {
            Game.NewSession();
            ItemSpawnerV2 spawner = new GameObject("ItemSpawner").AddComponent<ItemSpawnerV2>();
            new GameObject("SpawnerHide").AddComponent<SpawnerHide>();
            Engine.RunFrame();
            Assert.Equal(Vector3.zero, spawner.transform.localScale);
            // Destroying the first spawner and adding a new one checks that the hiding is not
            // applied only to the original object.
            Object.Destroy(spawner.gameObject);
            Engine.RunFrame();
            ItemSpawnerV2 replacement = new GameObject("ItemSpawner").AddComponent<ItemSpawnerV2>();
            Engine.RunFrame();
            Assert.Equal(Vector3.zero, replacement.transform.localScale);
        }

        [Fact]
        public void ObjTakesTargsPoseEachFrame()
        {
            Game.NewSession();
            SnapToPoint snap = Game.BuildSnap();
            snap.Targ.transform.position = new Vector3(1f, 2f, 3f);
            snap.Targ.transform.eulerAngles = new Vector3(10f, 45f, 0f);
            Engine.RunFrame();
            Near(new Vector3(1f, 2f, 3f), snap.Obj.transform.position);
            Near(new Vector3(10f, 45f, 0f), snap.Obj.transform.eulerAngles);
        }
    }
}
