// The game's part, which the host would do and can't here: it loads the mod through the BepInEx
// stand-in, builds the scene GreenScreenSpace with the player's rig, and registers the items of the
// mod's bundles (plain GameObjects with the mod's own components stand in for the bundles' prefabs).
// The example and the tests both build the world through it.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using FistVR;
using SeltaRa;
using Sodalite.Api;
using UnityEngine;
using UnityEngine.SceneManagement;
using Valve.VR;

namespace SpaceAnchor.Example
{
    public static class Game
    {
        public const string Scene = "GreenScreenSpace";

        public static FlagPostPlugin Plugin => Chainloader.Plugins.OfType<FlagPostPlugin>().First();
        public static WristMenuButton Button => WristMenuAPI.Buttons.First(b => b.Text == "SetSpaceAnchor?");

        /// <summary>Loads the built mod once, as the game's loader would at start.</summary>
        public static void LoadMod()
        {
            if (Chainloader.Plugins.Count == 0)
            {
                Chainloader.LoadPlugins(Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "DalbeTia.SpaceAnchor.dll")));
            }
        }

        public static void WakeWristMenu() => new GameObject("WristMenu").AddComponent<FVRWristMenu2>();

        /// <summary>The items of the spaceanchor bundle, under the game's item IDs.</summary>
        public static void RegisterItems()
        {
            Item("FlagPostRed").AddComponent<FlagPostRed>();
            Item("FlagPostGreen").AddComponent<FlagPostGreen>();
            Item("FlagPostPreView");
            foreach (string id in new[] { "refCapsule", "refCube", "refCylinder", "refSphere" })
            {
                Item(id).AddComponent<FVRFireArmMagazine>();
            }
        }

        private static GameObject Item(string id)
        {
            GameObject prefab = new GameObject(id);
            IM.RegisterItem(id, prefab);
            return prefab;
        }

        /// <summary>Loads the scene with its floor (layer 28) and the player's rig.</summary>
        public static FVRMovementManager EnterScene(string scene)
        {
            SceneManager.LoadScene(scene);
            GameObject floor = new GameObject("Floor") { layer = 28 };
            floor.transform.position = new Vector3(0f, -0.05f, 0f);
            floor.AddComponent<BoxCollider>().size = new Vector3(20f, 0.1f, 20f);
            return BuildRig();
        }

        /// <summary>A new visit: the mode pressed off in another scene, then GreenScreenSpace entered and one frame run.</summary>
        public static FVRMovementManager NewSession()
        {
            LoadMod();
            RegisterItems();
            EnterScene("MainMenu");
            Button.Press();
            FVRMovementManager rig = EnterScene(Scene);
            Engine.RunFrame();
            return rig;
        }

        private static FVRMovementManager BuildRig()
        {
            GameObject rig = new GameObject("[CameraRig]");
            FVRMovementManager manager = rig.AddComponent<FVRMovementManager>();
            manager.Head = Child(rig, "Camera (head)", new Vector3(0f, 1.7f, 0f)).transform;
            manager.Hands = new[] { BuildHand(rig, "Controller (left)", -0.3f), BuildHand(rig, "Controller (right)", 0.3f) };
            manager.Hands[0].OtherHand = manager.Hands[1];
            manager.Hands[1].OtherHand = manager.Hands[0];
            FVRPlayerBody body = rig.AddComponent<FVRPlayerBody>();
            body.Head = manager.Head;
            GM.CurrentMovementManager = manager;
            GM.CurrentPlayerBody = body;
            GM.CurrentSceneSettings = new GameObject("[SceneSettings]").AddComponent<FVRSceneSettings>();
            WakeWristMenu();
            return manager;
        }

        private static FVRViveHand BuildHand(GameObject rig, string name, float x)
        {
            GameObject handObject = Child(rig, name, new Vector3(x, 1.2f, 0.3f));
            FVRViveHand hand = handObject.AddComponent<FVRViveHand>();
            hand.Collider_Fingers = Child(handObject, "Fingers", new Vector3(0f, 0f, 0.05f)).AddComponent<SphereCollider>();
            hand.Collider_Fingers.radius = 0.03f;
            hand.Collider_Palm = Child(handObject, "Palm", Vector3.zero).AddComponent<SphereCollider>();
            hand.Collider_Palm.radius = 0.02f;
            foreach (FieldInfo display in typeof(FVRViveHand).GetFields().Where(f => f.Name.StartsWith("Display_")))
            {
                display.SetValue(hand, Child(handObject, display.Name, Vector3.zero));
            }
            return hand;
        }

        public static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            child.transform.localPosition = localPosition;
            return child;
        }

        /// <summary>
        /// ConFollow as the scene holds it: two controller models with a hidden sub-geometry each,
        /// two apertures open wide, the two hand models, the White and Green materials and a click.
        /// </summary>
        public static ConFollow BuildConFollow()
        {
            GameObject holder = new GameObject("ConFollow");
            ConFollow follow = holder.AddComponent<ConFollow>();
            follow.ConL = Child(holder, "ConL", Vector3.zero);
            follow.ConR = Child(holder, "ConR", Vector3.zero);
            follow.ConGeoLSub = Child(follow.ConL, "SubL", Vector3.zero);
            follow.ConGeoRSub = Child(follow.ConR, "SubR", Vector3.zero);
            follow.ConGeoLSub.SetActive(false);
            follow.ConGeoRSub.SetActive(false);
            follow.conltog = Child(holder, "ApertureL", Vector3.zero).AddComponent<AR15HandleSightFlipper>();
            follow.conrtog = Child(holder, "ApertureR", Vector3.zero).AddComponent<AR15HandleSightFlipper>();
            follow.conltog.m_isLargeAperture = true;
            follow.conrtog.m_isLargeAperture = true;
            follow.colGeoL = Child(holder, "HandL", Vector3.zero);
            follow.conGeoR = Child(holder, "HandR", Vector3.zero);
            follow.White = new Material(Shader.Find("Standard"));
            follow.White.SetColor("_Color", Color.white);
            follow.Green = new Material(Shader.Find("Standard"));
            follow.Green.SetColor("_Color", Color.green);
            follow.click = new AudioEvent();
            return follow;
        }

        /// <summary>
        /// The headset's pose in OpenVR's space, heading in degrees to the right; SteamVR moves the
        /// rig's head to match, in Unity's axes.
        /// </summary>
        public static void SetHeadset(float x, float y, float z, float heading)
        {
            OpenVR.System ??= new CVRSystem();
            OpenVR.System.SetHeadsetPose(x, y, z, heading);
            GM.CurrentMovementManager.Head.localPosition = new Vector3(x, y, -z);
            GM.CurrentMovementManager.Head.localEulerAngles = new Vector3(0f, heading, 0f);
        }

        /// <summary>
        /// A shape wired as its prefab is: main, a magazine whose round count is the shape's ID, on
        /// the GameObject with the shape's collider; grab with col; whole with the Green and White
        /// renderers; refposholderout holding refposholder holding refpos, whose local position is
        /// the size; GreenMatS, WhiteMatS and refposID; the Capsule also SphereInst, uppos and downpos.
        /// </summary>
        public static ObjShapeChanger BuildShape(ObjShapeChanger.Type shape, Vector3 position, int id)
        {
            GameObject root = new GameObject(shape.ToString());
            root.transform.position = position;
            FVRFireArmMagazine main = root.AddComponent<FVRFireArmMagazine>();
            main.m_numRounds = id;
            if (shape == ObjShapeChanger.Type.Cube)
            {
                root.AddComponent<BoxCollider>();
            }
            else if (shape == ObjShapeChanger.Type.Sphere)
            {
                root.AddComponent<SphereCollider>();
            }
            else
            {
                root.AddComponent<CapsuleCollider>();
            }
            ObjShapeChanger changer = root.AddComponent<ObjShapeChanger>();
            changer.Shape = shape;
            changer.main = main;
            changer.whole = Child(root, "whole", Vector3.zero);
            changer.Green = Child(changer.whole, "Green", Vector3.zero).AddComponent<MeshRenderer>();
            changer.White = Child(changer.whole, "White", Vector3.zero).AddComponent<MeshRenderer>();
            changer.grab = Child(root, "grab", new Vector3(0f, 0.1f, 0f)).AddComponent<FVRInteractiveObject>();
            changer.col = changer.grab.gameObject.AddComponent<SphereCollider>();
            changer.refposholderout = Child(root, "refposholderout", Vector3.zero);
            changer.refposholder = Child(changer.refposholderout, "refposholder", Vector3.zero);
            changer.refpos = Child(changer.refposholder, "refpos", new Vector3(0.05f, 0.05f, 0.05f));
            changer.GreenMatS = new Material(Shader.Find("Standard"));
            changer.WhiteMatS = new Material(Shader.Find("Standard"));
            changer.refposID = IM.GetSpawnerID("ref" + shape).MainObject;
            if (shape == ObjShapeChanger.Type.Capsule)
            {
                changer.SphereInst = Child(root, "SphereInst", Vector3.zero);
                Child(changer.SphereInst, "Green", Vector3.zero).AddComponent<MeshRenderer>();
                Child(changer.SphereInst, "White", Vector3.zero).AddComponent<MeshRenderer>();
                changer.uppos = Child(changer.whole, "uppos", new Vector3(0f, 0.1f, 0f));
                changer.downpos = Child(changer.whole, "downpos", new Vector3(0f, -0.1f, 0f));
            }
            return changer;
        }

        /// <summary>An item that a saved scene brings back, with its round count.</summary>
        public static FVRFireArmMagazine LoadSavedItem(string itemID, Vector3 position, int rounds)
        {
            FVRFireArmMagazine magazine = UnityEngine.Object.Instantiate(IM.GetSpawnerID(itemID).MainObject.GetGameObject(), position, Quaternion.identity).GetComponent<FVRFireArmMagazine>();
            magazine.m_numRounds = rounds;
            return magazine;
        }

        /// <summary>A handle whose grab and collider follow whether its target is held.</summary>
        public static GraabTransfer BuildGrabHandle()
        {
            GameObject handle = new GameObject("Handle");
            GraabTransfer transfer = handle.AddComponent<GraabTransfer>();
            transfer.grab = handle.AddComponent<FVRInteractiveObject>();
            transfer.col = handle.AddComponent<BoxCollider>();
            transfer.targ = new GameObject("Target").AddComponent<FVRInteractiveObject>();
            return transfer;
        }

        public static SnapToPoint BuildSnap()
        {
            SnapToPoint snap = new GameObject("Snap").AddComponent<SnapToPoint>();
            snap.Obj = new GameObject("Obj");
            snap.Targ = new GameObject("Targ");
            return snap;
        }

        public static void Grab(FVRViveHand hand, FVRInteractiveObject held)
        {
            held.m_isHeld = true;
            held.m_hand = hand;
            hand.m_currentInteractable = held;
        }

        /// <summary>Holds the hand's trigger 1 m above point for the frames given (50 a second).</summary>
        public static void Hold(FVRViveHand hand, Vector3 point, int frames)
        {
            hand.transform.position = point + Vector3.up;
            hand.Input.TriggerFloat = 0.9f;
            Engine.RunFrames(frames);
        }

        /// <summary>Holds the hand's trigger above point for 1.2 s, then lets go for two frames.</summary>
        public static void Place(FVRViveHand hand, Vector3 point)
        {
            Hold(hand, point, 60);
            hand.Input.TriggerFloat = 0f;
            Engine.RunFrames(2);
        }
    }
}
