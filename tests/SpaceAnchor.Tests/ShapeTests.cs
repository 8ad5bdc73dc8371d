/*
 * Exercises ObjShapeChanger, which keeps its ID in the m_numRounds of its main magazine and spawns
 * a reference item named "ref" plus the shape that carries the same ID. The tests cover resizing
 * by grabbing main and grab, and restoring size on reload from a saved reference placed at an
 * offset. They also cover ID choice that skips numbers in use or already bound, discarding a
 * reference clone that has no magazine, and waiting without exceptions until the reference item is
 * registered.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FistVR;
using SeltaRa;
using SpaceAnchor.Example;
using UnityEngine;
using Xunit;
using static SpaceAnchor.Tests.Assertions;

namespace SpaceAnchor.Tests
{
    public class ShapeTests
    {
        private static readonly Vector3 At = new Vector3(0f, 1f, 1f);

        /// <summary>
        /// Builds the shape at At with the requested ID, where 0 gets a new one assigned, then runs
        /// two frames so it can spawn or find its reference.
        /// </summary>
        private static ObjShapeChanger NewShape(ObjShapeChanger.Type shape, int id)
        {
            ObjShapeChanger changer = Game.BuildShape(shape, At, id);
            Engine.RunFrames(2);
            return changer;
        }

        [Fact]
        public void ANewShapeSpawnsItsReferenceResizesAndIsRestoredOnReload()
        {
            FVRMovementManager rig = Game.NewSession();
            ObjShapeChanger cube = NewShape(ObjShapeChanger.Type.Cube, 0);
            int id = cube.main.m_numRounds;
            Assert.True(id > 0);
            Assert.Equal("refCube(Clone)", cube.refposWorld.name);
            Assert.Equal(id, cube.refposWorld.GetComponent<FVRFireArmMagazine>().m_numRounds);
            rig.Hands[0].Input.GripPressed = true;
            rig.Hands[1].Input.GripPressed = true;
            Engine.RunFrames(100);
            Game.Grab(rig.Hands[0], cube.main);
            Game.Grab(rig.Hands[1], cube.grab);
            // Hand 1 on the grab handle sits (0.1,0.2,0.15) from At, and the box size becomes
            // twice that offset, (0.2,0.4,0.3).
            rig.Hands[1].transform.position = At + new Vector3(0.1f, 0.2f, 0.15f);
            Engine.RunFrames(3);
            Near(new Vector3(0.2f, 0.4f, 0.3f), cube.main.gameObject.GetComponent<BoxCollider>().size);
            cube.main.ForceBreakInteraction();
            cube.grab.ForceBreakInteraction();
            Engine.RunFrame();
            // The reference's position after release is what gets saved, and a new cube loaded
            // with it and the same ID takes the same size back.
            Vector3 saved = cube.refposWorld.transform.position;
            Game.NewSession();
            Game.LoadSavedItem("refCube", saved, id);
            ObjShapeChanger reloaded = NewShape(ObjShapeChanger.Type.Cube, id);
            Near(new Vector3(0.2f, 0.4f, 0.3f), reloaded.main.gameObject.GetComponent<BoxCollider>().size);
        }

        [Fact]
        public void ANewIDSkipsNumbersAlreadyInUse()
        {
            Game.NewSession();
            int last = NewShape(ObjShapeChanger.Type.Sphere, 0).main.m_numRounds;
            // A saved reference already holding last+1 pushes the next new ID to last+2.
            Game.LoadSavedItem("refSphere", Vector3.zero, last + 1);
            Assert.Equal(last + 2, NewShape(ObjShapeChanger.Type.Sphere, 0).main.m_numRounds);
        }

        [Fact]
        public void AReferenceBoundToAnotherChangerIsNotTaken()
        {
            Game.NewSession();
            ObjShapeChanger first = NewShape(ObjShapeChanger.Type.Cube, 0);
            // Asking for an ID whose reference is bound to first yields a fresh ID and a separate
            // reference that carries it.
            ObjShapeChanger twin = NewShape(ObjShapeChanger.Type.Cube, first.main.m_numRounds);
            Assert.NotEqual(first.main.m_numRounds, twin.main.m_numRounds);
            Assert.NotEqual(first.refposWorld, twin.refposWorld);
            Assert.Equal(twin.main.m_numRounds, twin.refposWorld.GetComponent<FVRFireArmMagazine>().m_numRounds);
        }

        [Fact]
        public void ASpawnedItemWithoutAMagazineIsDestroyedAndNoReferenceKept()
        {
            Game.NewSession();
            // Registering refCube as a bare GameObject gives a clone with no magazine, so the
            // clone is destroyed and no reference is kept.
            IM.RegisterItem("refCube", new GameObject("refCube"));
            ObjShapeChanger cube = NewShape(ObjShapeChanger.Type.Cube, 0);
            Assert.True(cube.refposWorld == null);
            Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.gameObject.name == "refCube(Clone)");
        }

        [Fact]
        public void AShapeWaitsQuietlyUntilItsReferenceItemIsRegistered()
        {
            Game.NewSession();
            ObjShapeChanger cube = Game.BuildShape(ObjShapeChanger.Type.Cube, At, 0);
            ((Dictionary<string, ItemSpawnerID>)typeof(IM).GetField("spawnerIDs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Remove("refCube");
            TextWriter console = System.Console.Out;
            StringWriter output = new StringWriter();
            System.Console.SetOut(output);
            Engine.RunFrames(2);
            System.Console.SetOut(console);
            Assert.DoesNotContain("[Exception]", output.ToString());
            // Once the items are registered again, the reference spawns on the next frame.
            Game.RegisterItems();
            Engine.RunFrame();
            Assert.Equal("refCube(Clone)", cube.refposWorld.name);
        }

        [Theory]
        [InlineData(ObjShapeChanger.Type.Capsule, 0.3f, 0.8f)]
        [InlineData(ObjShapeChanger.Type.Cylinder, 0.3f, 0.4f)]
        [InlineData(ObjShapeChanger.Type.Sphere, 0.3f, 0f)]
        [InlineData(ObjShapeChanger.Type.Cube, 0f, 0f)]
        public void EachShapesColliderIsRestoredFromItsSavedSize(ObjShapeChanger.Type shape, float radius, float height)
        {
            Game.NewSession();
            // A reference saved with ID 900 at (0.1,0.2,0.3) from At sets the collider on load:
            // the cube gets twice that offset, (0.2,0.4,0.6), and the other shapes are checked
            // against each case's radius and height.
            Game.LoadSavedItem("ref" + shape, At + new Vector3(0.1f, 0.2f, 0.3f), 900);
            GameObject main = NewShape(shape, 900).main.gameObject;
            if (shape == ObjShapeChanger.Type.Cube)
            {
                Near(new Vector3(0.2f, 0.4f, 0.6f), main.GetComponent<BoxCollider>().size);
            }
            else if (shape == ObjShapeChanger.Type.Sphere)
            {
                Assert.Equal(radius, main.GetComponent<SphereCollider>().radius, 4);
            }
            else
            {
                Assert.Equal(radius, main.GetComponent<CapsuleCollider>().radius, 4);
                Assert.Equal(height, main.GetComponent<CapsuleCollider>().height, 4);
            }
        }
    }
}
