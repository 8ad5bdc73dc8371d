/*
 * Adds a wrist-menu toggle that, only in the GreenScreenSpace scene, lets the player place a red
 * and a green marker with a long trigger hold, then pins the player rig (the
 * GM.CurrentMovementManager object) to a pose measured relative to those markers. The static
 * SpawnFlagPosts flag drives everything. FixedUpdate switches the hand displays and collider sizes
 * and picks up markers that have become active. Update spawns the markers and a preview, reads the
 * triggers and places markers. Once both markers are active and at yaw 0, Update puts an anchor
 * between them, captures the rig's pose under it once, and copies that pose back to the rig every
 * frame, so moving the markers moves the player. Turning the toggle off destroys the markers,
 * preview and anchors and clears the captured pose.
 */
using UnityEngine;
using BepInEx;
using UnityEngine.SceneManagement;
using Anvil;
using UnityEngine.UI;
using HarmonyLib;
using OtherLoader;
using FistVR;
using Sodalite.Api;
using Sodalite;
using Atlas;
using BepInEx.Logging;
using Valve.VR.InteractionSystem;
using Valve.VR;
using BepInEx.Bootstrap;
using Valve.Newtonsoft.Json;
using Valve.Newtonsoft.Json.Linq;

namespace SeltaRa
{
    /// <summary>
    /// The dependency asks for Sodalite 1.4.1 or newer, which supplies the WristMenuAPI used below,
    /// and the process filter keeps the plugin from loading in any executable other than h3vr.exe.
    /// </summary>
    [BepInPlugin("SoltemexDLL.SeltaRa", "JSA", "1.0.0")]
    [BepInDependency("nrgill28.Sodalite", "1.4.1")]
    [BepInProcess("h3vr.exe")]
    public class FlagPostPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Static so the static Harmony postfix can log; it is null until Awake assigns the
        /// plugin's own logger.
        /// </summary>
        internal static ManualLogSource Logger { get; private set;}
        /// <summary>
        /// The preview appears at the raycast hit while a trigger is held; it is spawned inactive
        /// and destroyed when the toggle goes off or the scene changes.
        /// </summary>
        public GameObject FlagPostPreView;
        /// <summary>
        /// These are the markers this instance spawned or adopted; each is spawned inactive and
        /// made active only by a trigger release.
        /// </summary>
        public GameObject FlagPostRed;
        public GameObject FlagPostGreen;
        /// <summary>
        /// Markers that FixedUpdate found active in the scene. The anchor logic in Update reads
        /// only these, so a marker counts only after it has been active during a physics step.
        /// </summary>
        public GameObject FlagPostRedTemp;
        public GameObject FlagPostGreenTemp;
        /// <summary>
        /// An unparented object set midway between the markers and turned to face the red one; it
        /// defines the frame the rig is locked to.
        /// </summary>
        public GameObject Anchor;
        /// <summary>
        /// Anchor's child, holding the rig's captured pose in Anchor's local space; its world pose
        /// is copied onto the rig each frame.
        /// </summary>
        public GameObject AnchorGM;
        /// <summary>
        /// Static and shared by every instance; only the wrist-menu handler writes it, and it is
        /// forced false outside GreenScreenSpace.
        /// </summary>
        public static bool SpawnFlagPosts = false;
        /// <summary>
        /// Chooses the marker the next placement moves: false means green and true means red, so
        /// placements alternate and start with green.
        /// </summary>
        public bool shouldsetred = false;
        /// <summary>
        /// Hold timer in seconds: reset to 1 when a press starts, counted down while held, and left
        /// at 0 once the hold has lasted long enough for a release to place a marker.
        /// </summary>
        public float triggercd = 1f;
        /// <summary>
        /// These record which hand owns the current press; while one is set, the other hand's
        /// trigger is ignored.
        /// </summary>
        public bool isLeft = false;
        public bool isRight = false;
        /// <summary>
        /// True from the frame the hold timer reaches 0 until the owning hand's trigger drops to
        /// 0.75 or below.
        /// </summary>
        public bool isTriggerHeld = false;
        /// <summary>
        /// Records whether the hand collider radii are currently doubled. With the toggle off,
        /// FixedUpdate doubles them and sets this; with it on, FixedUpdate halves them and clears
        /// it, so the radii return to their starting size.
        /// </summary>
        public bool disabled = false;
        /// <summary>
        /// AnchorGM's local position and local Euler angles under Anchor, captured once and held
        /// until the toggle goes off or the scene changes.
        /// </summary>
        public Vector3 pos = new Vector3();
        public Vector3 rot = new Vector3();
        /// <summary>
        /// Mask for the hand raycasts in Update; FixedUpdate assigns it on every step.
        /// </summary>
        public LayerMask lm;
        /// <summary>
        /// Set once pos and rot hold a captured pose. While it is true the rig is driven from them,
        /// and clearing it makes the next anchor pass capture a new pose.
        /// </summary>
        public bool TransformAccuired = false;

        private void Awake() 
        {
            // Logger is assigned before patching because the postfix installed by the patch call
            // logs through it.
            Logger = base.Logger;
            Logger.LogMessage("New harmony");
            Logger.LogMessage("Setted the fields");
            // Patches every static Harmony-attributed method on this class, which is how
            // AddSpaceAnchorButton gets attached to FVRWristMenu2.Awake.
            Harmony.CreateAndPatchAll(typeof(FlagPostPlugin));
            Logger.LogMessage("Loaded sf System");
        }

        /// <summary>
        /// Runs after every FVRWristMenu2.Awake. Buttons is a static list, so the label check keeps
        /// a second wrist menu from adding a duplicate entry. A null instance is only logged and
        /// the method carries on, since it uses nothing but the static list.
        /// </summary>
        [HarmonyPatch(typeof(FVRWristMenu2), "Awake")]
        [HarmonyPostfix]
        public static void AddSpaceAnchorButton(FVRWristMenu2 __instance) 
        {
            if(__instance == null)
            {
                Logger.LogMessage("No FVRWristMenu2"); 
            }
            var alreadyHasButton = false;
            var text = "SetSpaceAnchor?";
            // Only the label is compared, so any existing button with the same text, from any
            // source, also stops this one from being added.
            foreach (var x in WristMenuAPI.Buttons)
            {
                Logger.LogMessage("CC " + x.Text);
                if (x.Text == text)
                {
                    alreadyHasButton = true;
                    break;
                }
            }
            if (!alreadyHasButton) 
            {
                WristMenuAPI.Buttons.Add(new WristMenuButton(text, new ButtonClickEvent(ToggleFlagPosts)));
            }
        }
        /// <summary>
        /// In GreenScreenSpace this flips the shared flag; in any other scene it forces the flag
        /// off, so pressing the button there never turns the feature on.
        /// </summary>
        private static void ToggleFlagPosts(object sender, ButtonClickEventArgs args)
        {
            if(SceneManager.GetActiveScene().name == "GreenScreenSpace")
            {
                SpawnFlagPosts = !(SpawnFlagPosts);
            }
            if(SceneManager.GetActiveScene().name != "GreenScreenSpace")
            {
                SpawnFlagPosts = false;
            }
        }
        /// <summary>
        /// Runs every physics step. It finds markers first, then sets the hand displays and
        /// collider radii, and does both only in GreenScreenSpace.
        /// </summary>
        public void FixedUpdate()
        {
             lm = 268435456;
            if(SpawnFlagPosts)
            {
                if(SceneManager.GetActiveScene().name == "GreenScreenSpace")
                {
                    // FindObjectOfType returns only active objects, so a marker that Update
                    // spawned inactive is cached here only after a trigger release activates it.
                    // Once a marker is cached, the search is skipped.
                    if(FlagPostRedTemp == null)
                    {
                        if(FindObjectOfType<FlagPostRed>() != null)
                        {
                            FlagPostRedTemp = FindObjectOfType<FlagPostRed>().gameObject;
                        }
                    }
                    if(FlagPostGreenTemp == null)
                    {
                        if(FindObjectOfType<FlagPostGreen>() != null)
                        {
                            FlagPostGreenTemp = FindObjectOfType<FlagPostGreen>().gameObject;
                        }
                    }
                }
            }
            if(SceneManager.GetActiveScene().name == "GreenScreenSpace")
            {
               
                if(SpawnFlagPosts == true)
                {
                    // With the feature on, each hand's generic controller model and interaction
                    // spheres show only while that hand holds nothing, and every model-specific
                    // controller display is hidden.
                    if(GM.CurrentMovementManager != null)
                    {
                        if(GM.CurrentMovementManager.Hands[0].m_currentInteractable == null)
                        {
                            GM.CurrentMovementManager.Hands[0].Display_Controller.SetActive(true);
                            GM.CurrentMovementManager.Hands[0].Display_InteractionSphere.SetActive(true);
                            GM.CurrentMovementManager.Hands[0].Display_InteractionSphere_Palm.SetActive(true);   
                        }
                        if(GM.CurrentMovementManager.Hands[0].m_currentInteractable != null)
                        {
                            GM.CurrentMovementManager.Hands[0].Display_Controller.SetActive(false);
                            GM.CurrentMovementManager.Hands[0].Display_InteractionSphere.SetActive(false);
                            GM.CurrentMovementManager.Hands[0].Display_InteractionSphere_Palm.SetActive(false);   
                        }

                        if(GM.CurrentMovementManager.Hands[1].m_currentInteractable == null)
                        {
                            GM.CurrentMovementManager.Hands[1].Display_Controller.SetActive(true);
                            GM.CurrentMovementManager.Hands[1].Display_InteractionSphere.SetActive(true);
                            GM.CurrentMovementManager.Hands[1].Display_InteractionSphere_Palm.SetActive(true);   
                        }
                        if(GM.CurrentMovementManager.Hands[1].m_currentInteractable != null)
                        {
                            GM.CurrentMovementManager.Hands[1].Display_Controller.SetActive(false);
                            GM.CurrentMovementManager.Hands[1].Display_InteractionSphere.SetActive(false);
                            GM.CurrentMovementManager.Hands[1].Display_InteractionSphere_Palm.SetActive(false);   
                        }

                        GM.CurrentMovementManager.Hands[0].Display_Controller_Cosmos.SetActive(false);
                        GM.CurrentMovementManager.Hands[0].Display_Controller_HPR2.SetActive(false);
                        GM.CurrentMovementManager.Hands[0].Display_Controller_Index.SetActive(false);
                        GM.CurrentMovementManager.Hands[0].Display_Controller_Quest2.SetActive(false);
                        GM.CurrentMovementManager.Hands[0].Display_Controller_Quest3.SetActive(false);
                        GM.CurrentMovementManager.Hands[0].Display_Controller_RiftS.SetActive(false);
                        GM.CurrentMovementManager.Hands[0].Display_Controller_Touch.SetActive(false);
                        GM.CurrentMovementManager.Hands[0].Display_Controller_Vive.SetActive(false);
                        GM.CurrentMovementManager.Hands[0].Display_Controller_WMR.SetActive(false);
                        GM.CurrentMovementManager.Hands[1].Display_Controller_Cosmos.SetActive(false);
                        GM.CurrentMovementManager.Hands[1].Display_Controller_HPR2.SetActive(false);
                        GM.CurrentMovementManager.Hands[1].Display_Controller_Index.SetActive(false);
                        GM.CurrentMovementManager.Hands[1].Display_Controller_Quest2.SetActive(false);
                        GM.CurrentMovementManager.Hands[1].Display_Controller_Quest3.SetActive(false);
                        GM.CurrentMovementManager.Hands[1].Display_Controller_RiftS.SetActive(false);
                        GM.CurrentMovementManager.Hands[1].Display_Controller_Touch.SetActive(false);
                        GM.CurrentMovementManager.Hands[1].Display_Controller_Vive.SetActive(false);
                        GM.CurrentMovementManager.Hands[1].Display_Controller_WMR.SetActive(false);
                        // This undoes the doubling done in the off branch. Example: a palm radius
                        // doubled from 0.05 to 0.1 while the feature was off is halved back to
                        // 0.05 here, and clearing disabled allows only one halving per doubling.
                        if(disabled == true)
                        {
                            GM.CurrentMovementManager.Hands[0].Collider_Fingers.radius = GM.CurrentMovementManager.Hands[0].Collider_Fingers.radius * 0.5f;

                            GM.CurrentMovementManager.Hands[0].Collider_Palm.radius = GM.CurrentMovementManager.Hands[0].Collider_Palm.radius * 0.5f;

                            GM.CurrentMovementManager.Hands[1].Collider_Fingers.radius = GM.CurrentMovementManager.Hands[1].Collider_Fingers.radius * 0.5f;

                            GM.CurrentMovementManager.Hands[1].Collider_Palm.radius = GM.CurrentMovementManager.Hands[1].Collider_Palm.radius * 0.5f;
                            disabled = false;
                        }
                    }
                }
                // With the feature off, every hand display is hidden.
                if(SpawnFlagPosts == false)
                {
                    if(GM.CurrentMovementManager != null)
                    {
                        GM.CurrentMovementManager.Hands[0].Display_Controller.SetActive(false);
                        GM.CurrentMovementManager.Hands[0].Display_InteractionSphere.SetActive(false);
                        GM.CurrentMovementManager.Hands[0].Display_InteractionSphere_Palm.SetActive(false);                  

                        GM.CurrentMovementManager.Hands[1].Display_Controller.SetActive(false);
                        GM.CurrentMovementManager.Hands[1].Display_InteractionSphere.SetActive(false);
                        GM.CurrentMovementManager.Hands[1].Display_InteractionSphere_Palm.SetActive(false);  

                        GM.CurrentMovementManager.Hands[0].Display_Controller_Cosmos.SetActive(false);
                        GM.CurrentMovementManager.Hands[0].Display_Controller_HPR2.SetActive(false);
                        GM.CurrentMovementManager.Hands[0].Display_Controller_Index.SetActive(false);
                        GM.CurrentMovementManager.Hands[0].Display_Controller_Quest2.SetActive(false);
                        GM.CurrentMovementManager.Hands[0].Display_Controller_Quest3.SetActive(false);
                        GM.CurrentMovementManager.Hands[0].Display_Controller_RiftS.SetActive(false);
                        GM.CurrentMovementManager.Hands[0].Display_Controller_Touch.SetActive(false);
                        GM.CurrentMovementManager.Hands[0].Display_Controller_Vive.SetActive(false);
                        GM.CurrentMovementManager.Hands[0].Display_Controller_WMR.SetActive(false);

                        GM.CurrentMovementManager.Hands[1].Display_Controller_Cosmos.SetActive(false);
                        GM.CurrentMovementManager.Hands[1].Display_Controller_HPR2.SetActive(false);
                        GM.CurrentMovementManager.Hands[1].Display_Controller_Index.SetActive(false);
                        GM.CurrentMovementManager.Hands[1].Display_Controller_Quest2.SetActive(false);
                        GM.CurrentMovementManager.Hands[1].Display_Controller_Quest3.SetActive(false);
                        GM.CurrentMovementManager.Hands[1].Display_Controller_RiftS.SetActive(false);
                        GM.CurrentMovementManager.Hands[1].Display_Controller_Touch.SetActive(false);
                        GM.CurrentMovementManager.Hands[1].Display_Controller_Vive.SetActive(false);
                        GM.CurrentMovementManager.Hands[1].Display_Controller_WMR.SetActive(false);
                        // Each finger and palm radius is doubled once, then disabled is set so
                        // later steps don't keep doubling. Because disabled starts false, the
                        // first off step in this scene doubles them.
                        if(disabled == false)
                        {
                            GM.CurrentMovementManager.Hands[0].Collider_Fingers.radius = GM.CurrentMovementManager.Hands[0].Collider_Fingers.radius * 2f;

                            GM.CurrentMovementManager.Hands[0].Collider_Palm.radius = GM.CurrentMovementManager.Hands[0].Collider_Palm.radius * 2f;

                            GM.CurrentMovementManager.Hands[1].Collider_Fingers.radius = GM.CurrentMovementManager.Hands[1].Collider_Fingers.radius * 2f;

                            GM.CurrentMovementManager.Hands[1].Collider_Palm.radius = GM.CurrentMovementManager.Hands[1].Collider_Palm.radius * 2f;
                            disabled = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rotates tr_self by the shortest turn that carries its local directionAxis onto the
        /// direction toward lookPos, then keeps only the heading. Example: with forward as the axis
        /// and lookPos 2 units along world +x, the cross product is world up and the angle is 90,
        /// which gives yaw 90. Local Euler angles equal world ones only when tr_self has no parent,
        /// as with Anchor.
        /// </summary>
        private void AxisLookAt(Transform tr_self, Vector3 lookPos, Vector3  directionAxis)
        {
            // AxisLookAt :: Change direction of LookAt
            // tr_self : target transform
            // lookPos : target position
            // directionAxis : tr_self direction which you want to point at lookPos
            // usage
            // AxisLookAt(tr_Player, tr_Enemy.position, Vector3.forward);

            Quaternion rot_backup = tr_self.rotation;
            Vector3 relativePos = lookPos - tr_self.position;
            Vector3 axisDirection = (tr_self.rotation * directionAxis);    
            // When axisDirection and relativePos are parallel, the cross product is zero and the
            // axis normalizes to zero. Angle is 0 or 180 in that case.
            Vector3 pivotAxis = Vector3.Cross(axisDirection, relativePos).normalized;
            float pivotAngle = Vector3.Angle(axisDirection, relativePos);
            // Multiplying on the left applies the turn about a world axis on top of rot_backup.
            tr_self.rotation = Quaternion.AngleAxis(pivotAngle, pivotAxis) * rot_backup;
            // Zeroes the pitch and roll that the turn adds when lookPos is higher or lower than
            // tr_self, so only the heading remains.
            tr_self.localEulerAngles = new Vector3(0, tr_self.localEulerAngles.y, 0);
        }
        /// <summary>
        /// Runs every frame in GreenScreenSpace. It tracks the anchor whenever both cached markers
        /// exist, then either handles placement and input (feature on) or tears everything down
        /// (feature off).
        /// </summary>
        public void Update()
        {
            if(SceneManager.GetActiveScene().name == "GreenScreenSpace")
            {
                // Reassigned every frame, so anything that turns scene saving off in this scene is
                // overridden within a frame.
                GM.CurrentSceneSettings.IsSceneSavingEnabled = true;
                if(FlagPostRedTemp != null && FlagPostGreenTemp != null)
                {
                    // Anchor tracking runs only when both markers are active and read a yaw of
                    // exactly 0. A FlagPostRed marker reads 90 until it settles as root and 0
                    // after that.
                    if(FlagPostRedTemp.activeInHierarchy && FlagPostGreenTemp.activeInHierarchy)
                if(FlagPostRedTemp.transform.eulerAngles.y == 0f)
                if(FlagPostGreenTemp.transform.eulerAngles.y == 0f)
                {
                    // The anchor objects are created lazily and survive re-placement; only turning
                    // the feature off destroys them.
                    if(Anchor == null)
                    {
                        Anchor = new GameObject("SpaceAnchor");
                    }
                    if(AnchorGM == null)
                    {
                        AnchorGM = new GameObject("SpaceAnchorGM");
                    }
                    if(Anchor != null)
                    {
                        // Example: red at (2,0,0) and green at (-2,0,0) put the anchor at the
                        // origin, and AxisLookAt turns its forward toward red, giving yaw 90.
                        Anchor.transform.position = (FlagPostRedTemp.transform.position + FlagPostGreenTemp.transform.position)/2f;
                        AxisLookAt(Anchor.transform, FlagPostRedTemp.transform.position, Vector3.forward);
                        if(AnchorGM != null)
                        {
                            // First pass only: AnchorGM takes the rig's world pose and is parented
                            // to Anchor with that world pose kept. Its local position and angles
                            // then describe the rig relative to the markers, and they are stored
                            // in pos and rot.
                            if(TransformAccuired == false)
                            {
                                AnchorGM.transform.position = GM.CurrentMovementManager.gameObject.transform.position;
                                AnchorGM.transform.eulerAngles = GM.CurrentMovementManager.gameObject.transform.eulerAngles;
                                AnchorGM.transform.SetParent(Anchor.transform);
                                // The capture is recorded only when the parenting took effect; if
                                // it didn't, the flag stays clear and the capture is tried again
                                // next frame.
                                if(AnchorGM.transform.parent == Anchor.transform)
                                {
                                    pos = AnchorGM.transform.localPosition;
                                    rot = AnchorGM.transform.localEulerAngles;
                                    TransformAccuired = true;
                                }
                            }
                            // Runs in the same frame as the capture and on every frame after it.
                            // The stored local pose is reapplied and the resulting world pose is
                            // copied onto the rig. Example: if both markers move 1 unit along +x,
                            // Anchor moves to (1,0,0) with the same yaw, and a rig captured at
                            // (0,0,-1) is placed at (1,0,-1).
                            if(TransformAccuired == true)
                            {
                                // This reparents AnchorGM in case it was detached; when it is
                                // already Anchor's child, nothing changes.
                                AnchorGM.transform.SetParent(Anchor.transform);
                                AnchorGM.transform.localPosition = new Vector3(pos.x, AnchorGM.transform.localPosition.y, pos.z);
                                AnchorGM.transform.localEulerAngles = rot;
                                GM.CurrentMovementManager.gameObject.transform.position = AnchorGM.transform.position;
                                GM.CurrentMovementManager.gameObject.transform.eulerAngles = AnchorGM.transform.eulerAngles;
                            }
                            }
                    }
                }
                    // If either marker is hidden, as during a held placement, or has not settled
                    // at yaw 0, the pass above is skipped and the rig is detached from any parent,
                    // so the rig is not driven while a marker is being moved.
                    if(!FlagPostRedTemp.activeInHierarchy || !FlagPostGreenTemp.activeInHierarchy || FlagPostRedTemp.transform.eulerAngles.y != 0 || FlagPostGreenTemp.transform.eulerAngles.y != 0)
                {
                    GM.CurrentMovementManager.gameObject.transform.SetParent(null);
                }
                }
                // Feature on: adopt the markers FixedUpdate found, spawn any that are still
                // missing, then run the placement steps and the trigger input.
                if(SpawnFlagPosts == true)
                {
                    // Adopting a marker found in the scene stops a second marker of the same color
                    // from being spawned.
                    if(FlagPostRed == null && FlagPostRedTemp != null)
                    {
                        FlagPostRed = FlagPostRedTemp;
                    }
                    if(FlagPostGreen == null && FlagPostGreenTemp != null)
                    {
                        FlagPostGreen = FlagPostGreenTemp;
                    }
                    // Spawned from the item spawner entry 0.5 units in front of the rig and
                    // deactivated at once, so it stays hidden until a trigger release places it.
                    if(FlagPostRed == null && FlagPostRedTemp == null)
                    {
                        ItemSpawnerID id = IM.GetSpawnerID("FlagPostRed");
                        var mainObject = id.MainObject;
                        FlagPostRed = GameObject.Instantiate(mainObject.GetGameObject(), GM.CurrentMovementManager.gameObject.transform.position + GM.CurrentMovementManager.gameObject.transform.forward * 0.5f, new Quaternion(0f, GM.CurrentMovementManager.Head.rotation.y + 180f, 0f, 1f));
                        FlagPostRed.SetActive(false);
                        Logger.LogMessage("RedFlag Deployed.");
                    }
                    if(FlagPostGreen == null && FlagPostGreenTemp == null)
                    {
                        ItemSpawnerID id = IM.GetSpawnerID("FlagPostGreen");
                        var mainObject = id.MainObject;
                        FlagPostGreen = GameObject.Instantiate(mainObject.GetGameObject(), GM.CurrentMovementManager.gameObject.transform.position + GM.CurrentMovementManager.gameObject.transform.forward * 0.5f, new Quaternion(0f, GM.CurrentMovementManager.Head.rotation.y + 180f, 0f, 1f));
                        FlagPostGreen.SetActive(false);
                        Logger.LogMessage("GreenFlag Deployed.");
                    }
                    // The preview is spawned the same way and stays hidden except while a held
                    // trigger's downward raycast hits something.
                    if(FlagPostPreView == null)
                    {
                        ItemSpawnerID id = IM.GetSpawnerID("FlagPostPreView");
                        var mainObject = id.MainObject;
                        FlagPostPreView = GameObject.Instantiate(mainObject.GetGameObject(), GM.CurrentMovementManager.gameObject.transform.position + GM.CurrentMovementManager.gameObject.transform.forward * 0.5f, new Quaternion(0f, GM.CurrentMovementManager.Head.rotation.y + 180f, 0f, 1f));
                        FlagPostPreView.SetActive(false);
                        Logger.LogMessage("FlagPostPreView Deployed.");
                    }
                    if(FlagPostPreView != null)
                    {
                        // During a hold, the marker due next is hidden and follows the preview.
                        // Hiding a FlagPostRed fires its OnDisable, which restarts its settle
                        // timer, and the hidden marker fails the anchor check.
                        if(isTriggerHeld == true)
                        {
                            if(shouldsetred == true)
                            {
                                if(FlagPostRed != null)
                                {
                                    FlagPostRed.SetActive(false);
                                    FlagPostRed.transform.position = FlagPostPreView.transform.position;
                                }
                            }
                            if(shouldsetred == false)
                            {
                                if(FlagPostGreen != null)
                                {
                                    FlagPostGreen.SetActive(false);
                                    FlagPostGreen.transform.position = FlagPostPreView.transform.position;
                                }
                            }
                        }
                        // After a release, the marker is activated only if the hold timer reached
                        // 0; a short tap leaves triggercd above 0 and places nothing.
                        if(isTriggerHeld == false)
                        {
                            FlagPostPreView.SetActive(false);
                            // Placing resets triggercd to 1 so the following frames don't place
                            // again, and flips shouldsetred so releases alternate green, red,
                            // green.
                            if(triggercd <= 0)
                            {
                                if(shouldsetred == true)
                                {
                                    if(FlagPostRed != null)
                                    {
                                        FlagPostRed.SetActive(true);
                                        triggercd = 1f;
                                        shouldsetred = false;
                                    }
                                }
                                // Exclusive with the red branch, so a release places one marker.
                                else if(shouldsetred == false)
                                {
                                    if(FlagPostGreen != null)
                                    {
                                        FlagPostGreen.SetActive(true);
                                        triggercd = 1f;
                                        shouldsetred = true;
                                    }
                                }
                            }
                        }
                    }
                        
                    // Trigger input: a value above 0.75 counts as pressed. The first hand to press
                    // owns the hold and locks out the other hand until it releases.
                    if(FlagPostPreView != null)
                    {
                            // On the first frame of a press triggercd restarts at 1 and then drops
                            // by each frame's deltaTime. Example: at 90 frames per second it
                            // reaches 0 after about 90 frames, or one second, and from then on
                            // isTriggerHeld is true and the preview follows the raycast.
                            if(GM.CurrentMovementManager.Hands[0].Input.TriggerFloat > 0.75f && isRight == false)
                        {
                            if(isLeft == false)
                            {
                                triggercd = 1f;
                                isLeft = true;
                            }
                            if(triggercd > 0)
                            {
                                triggercd -= Time.deltaTime;
                            }
                            if(triggercd <= 0)
                            {
                                triggercd = 0;
                                isTriggerHeld = true;
                                
                                RaycastHit hit;
                            // Casts 10 units along the hand's -up axis against lm; when nothing is
                            // hit, the preview keeps its last position and visibility.
                            if (Physics.Raycast(GM.CurrentMovementManager.Hands[0].gameObject.transform.position, -GM.CurrentMovementManager.Hands[0].gameObject.transform.up, out hit, 10.0f, lm))
                            {
                                FlagPostPreView.SetActive(true);
                                FlagPostPreView.transform.position = hit.point;
                                FlagPostPreView.transform.eulerAngles = new Vector3(0, 0, 0);
                            }
                            }
                        }
                            // Mirror of the Hands[0] branch for Hands[1], tracked by isRight.
                            if(GM.CurrentMovementManager.Hands[1].Input.TriggerFloat > 0.75f && isLeft == false)
                        {
                            if(isRight == false)
                            {
                                triggercd = 1f;
                                isRight = true;
                            }
                            if(triggercd > 0)
                            {
                                triggercd -= Time.deltaTime;
                            }
                            if(triggercd <= 0)
                            {
                                triggercd = 0;
                                isTriggerHeld = true;
                                RaycastHit hit;
                            if (Physics.Raycast(GM.CurrentMovementManager.Hands[1].gameObject.transform.position, -GM.CurrentMovementManager.Hands[1].gameObject.transform.up, out hit, 10.0f, lm))
                            {
                                FlagPostPreView.SetActive(true);
                                FlagPostPreView.transform.position = hit.point;
                                FlagPostPreView.transform.eulerAngles = new Vector3(0, 0, 0);
                            }
                            }
                        }
                            // A release counts only for the hand that owns the press. Clearing
                            // isTriggerHeld lets the placement steps, which run before this input
                            // code, hide the preview on the next frame and place the marker if the
                            // timer reached 0.
                            if(GM.CurrentMovementManager.Hands[0].Input.TriggerFloat <= 0.75f)
                        {
                            if(isLeft == true)
                            {
                                isTriggerHeld = false;
                                isLeft = false;
                            }
                        }
                            if(GM.CurrentMovementManager.Hands[1].Input.TriggerFloat <= 0.75f)
                        {
                            if(isRight == true)
                            {
                                isTriggerHeld = false;
                                isRight = false;
                            }
                        }
                    }
                }
                // Feature off: the captured pose and the color order are reset, and every marker,
                // the preview and both anchors are destroyed. After destruction they compare equal
                // to null, so these calls stop repeating, and Temp fields that point at the same
                // markers read null too.
                if(SpawnFlagPosts == false)
                {
                    pos = Vector3.zero;
                    rot = Vector3.zero;
                    shouldsetred = false;
                    if(FlagPostRed != null)
                    {
                        Destroy(FlagPostRed.gameObject);
                    }
                    if(FlagPostGreen != null)
                    {
                        Destroy(FlagPostGreen.gameObject);
                    }
                    if(FlagPostPreView != null)
                    {
                        Destroy(FlagPostPreView.gameObject);
                    }
                    if(Anchor != null)
                    {
                        Destroy(Anchor);
                    }
                    if(AnchorGM != null)
                    {
                        Destroy(AnchorGM);
                    }
                    TransformAccuired = false;
                }
            }
            // Leaving the scene removes the markers and the preview and resets the lock, so the
            // next placement captures a new pose. The anchors stay until the feature is turned off.
            if(SceneManager.GetActiveScene().name != "GreenScreenSpace")
            {
                    if(FlagPostRed != null)
                    {
                        Destroy(FlagPostRed.gameObject);
                    }
                    if(FlagPostGreen != null)
                    {
                        Destroy(FlagPostGreen.gameObject);
                    }
                    if(FlagPostPreView != null)
                    {
                        Destroy(FlagPostPreView.gameObject);
                    }
                    // Resetting shouldsetred makes the first placement after returning to the
                    // scene green again.
                    pos = Vector3.zero;
                    rot = Vector3.zero;
                    shouldsetred = false;
                    TransformAccuired = false;
            }
        }
    }
}
