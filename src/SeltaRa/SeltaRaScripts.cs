/*
 * Holds the player rig at a fixed pose, undoes SteamVR recenters and merges anchor posts.
 * ConFollow pins the movement manager's transform to temppos/temprot every frame unless
 * FlagPostPlugin.SpawnFlagPosts is set, in which case the held pose follows the rig instead. Each
 * frame it samples the OpenVR standing pose. A reset event, or a jump back to the tracking origin,
 * starts a coroutine that turns and moves the rig and rewrites the held pose, while a flag and a
 * ten-frame cooldown keep Update and LateUpdate out of its way. LateUpdate separately pulls the
 * head back for a few frames when it shifts while the body moves fast. A FlagPostGreen post that
 * finds a settled post after its countdown snaps onto it and is destroyed; otherwise it settles
 * itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sodalite.Api;
using FistVR;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Random = UnityEngine.Random;

namespace SeltaRa
{
    public partial class ConFollow : MonoBehaviour
    {
        /// <summary>
        /// Hidden by FixedUpdate while hand 0 holds an interactable; conGeoR does the same for hand
        /// 1.
        /// </summary>
        public GameObject colGeoL;
        public GameObject conGeoR;
        /// <summary>
        /// Moved onto hand 0's and hand 1's finger colliders every Update.
        /// </summary>
        public GameObject ConL;
        public GameObject ConR;
        /// <summary>
        /// Shown while the matching flipper (conltog, conrtog) is not at its large aperture, with a
        /// click on each change.
        /// </summary>
        public GameObject ConGeoLSub;
        public GameObject ConGeoRSub;
        public AR15HandleSightFlipper conltog;
        public AR15HandleSightFlipper conrtog;
        /// <summary>
        /// Materials whose colors Update fades toward one of two targets depending on
        /// SpawnFlagPosts.
        /// </summary>
        public Material White;
        public Material Green;
        /// <summary>
        /// The pose the rig is pinned to; Update forces y to 0 when applying it, and the reset
        /// coroutine rewrites both values.
        /// </summary>
        public Vector3 temppos;
        public Vector3 temprot;
        public AudioEvent click;
        private bool hasInitialized = false;
        private Vector3 lastStableHeadPos;
        private Vector3 lastStableHeadRot;
        private Vector3 lastStableLocalPos;
        private Vector3 lastStableLocalRot;
        private Vector3 lastStableWorldPos;
        private Vector3 lastStableWorldRot;
        private Vector3 forceFixLocalPos;
        private Vector3 forceFixLocalRot;
        public float speedThreshold = 3f;
        public float rotSpeedThreshold = 180f;
        private bool needForceFix = false;
        private int lockRemainingFrames = 0;
        /// <summary>
        /// The head must move more than this many metres (86) or degrees of yaw (87) in local space
        /// between LateUpdate frames to count as a jump.
        /// </summary>
        private float localPosThreshold = 0.01f;
        private float localRotThreshold = 1f;
        /// <summary>
        /// Frames left during which LateUpdate keeps pulling the head toward lockTr instead of
        /// checking for jumps.
        /// </summary>
        private int lockFrames = 0;
        /// <summary>
        /// Minimum body movement speed for a head shift to be treated as a jump.
        /// </summary>
        public float speedvelthr = 0.5f;
        public float cd;
        public bool needfix;
        /// <summary>
        /// Last frame's head copy, or the live head during reset handling so that the next
        /// comparison yields zero.
        /// </summary>
        private Transform tempTr;
        private Transform curTr;
        /// <summary>
        /// Head copy taken when a jump was detected; it is not refreshed while lockFrames counts
        /// down.
        /// </summary>
        private Transform lockTr;
        /// <summary>
        /// Created once and reparented under the head's parent, so OnDestroy must remove it
        /// separately.
        /// </summary>
        private Transform headCopyTr;
        private CVRSystem openVRSystem;
        private Vector3 openVRCurrentStanding;
        private Vector3 openVRCurrentSeated;
        private Vector3 openVRCurrentRaw;
        /// <summary>
        /// Standing position and yaw from the sample before the current one; the reset checks
        /// compare this pair.
        /// </summary>
        private Vector3 openVRPreviousStanding;
        private Vector3 openVRPreviousSeated;
        private Vector3 openVRPreviousRaw;
        public bool logOpenVRPose = false;
        public float openVRLogInterval = 1f;
        /// <summary>
        /// Distances in metres in the XZ plane: how near the tracking origin a pose must end (105),
        /// how far out it must start (106), and the minimum jump between samples (107).
        /// </summary>
        public float resetZeroThreshold = 0.08f;
        public float resetMovementThreshold = 0.12f;
        public float resetJumpThreshold = 0.1f;
        /// <summary>
        /// Yaw change in degrees between samples (108) and the maximum distance from yaw 0
        /// afterwards (109) for a rotation reset.
        /// </summary>
        public float resetRotationJumpThreshold = 20f;
        public float resetYawZeroThreshold = 8f;
        /// <summary>
        /// False until the first pose sample, so ApplyResetCompensation does nothing before a
        /// previous pose exists.
        /// </summary>
        private bool hasOpenVRPose = false;
        private float openVRCurrentYaw = 0f;
        private float openVRPreviousYaw = 0f;
        public float xSign;
        public float zSign;
        private bool steamVRResetEventReceived = false;
        private float nextOpenVRLogTime = 0f;
        /// <summary>
        /// While set, UpdateOpenVRPose freezes the samples, Update stops pinning the rig and
        /// LateUpdate skips its jump check.
        /// </summary>
        private bool resetCompensationInProgress = false;
        /// <summary>
        /// Counts down in Update after a compensation; no reset detection runs until it reaches
        /// zero.
        /// </summary>
        private int resetCooldownFrames = 0;
        private bool rotationCompensationActive = false;
        private float forcedManagerYaw = 0f;

        /// <summary>
        /// Takes the rig's pose at start as the pose to hold.
        /// </summary>
        public void Start()
        {
            Transform footTr = GM.CurrentMovementManager.gameObject.transform;
            lastStableHeadPos = footTr.position;
            lastStableHeadRot = footTr.eulerAngles;
            hasInitialized = true;
            temppos = footTr.position;
            temprot = footTr.eulerAngles;
            try
            {
                // The event only sets a flag; compensation itself is started from Update.
                SteamVR_Events.System(EVREventType.VREvent_SeatedZeroPoseReset).Listen(OnSteamVRReset);
                Debug.Log("[ConFollow] SteamVR Reset listener installed.");
            }
            catch (Exception e)
            {
                Debug.LogWarning("[ConFollow] Failed to install SteamVR Reset listener: " + e.Message);
            }
            // A null or failing OpenVR.System is logged and left null without stopping the
            // component.
            InitializeOpenVR();
        }

        private void InitializeOpenVR()
        {
            try
            {
                openVRSystem = OpenVR.System;
                if (openVRSystem == null)
                {
                    Debug.LogWarning("[ConFollow] OpenVR.System is NULL.");
                    return;
                }
                Debug.Log("[ConFollow] OpenVR system initialized.");
            }
            catch (Exception e)
            {
                openVRSystem = null;
                Debug.LogWarning("[ConFollow] OpenVR initialization failed: " + e.Message);
            }
        }

        private void OnSteamVRReset(VREvent_t e)
        {
            steamVRResetEventReceived = true;
            Debug.Log("[ConFollow] SteamVR Reset event received.");
        }

        /// <summary>
        /// Wraps by whole turns into the range -180 to 180; 350 becomes -10 and -190 becomes 170.
        /// </summary>
        private float NormalizeAngle(float angle)
        {
            while (angle > 180f) angle -= 360f;
            while (angle < -180f) angle += 360f;
            return angle;
        }

        private void UpdateOpenVRPose()
        {
            // Frozen while compensation runs; afterwards sampling resumes from the last stored
            // pair.
            if (resetCompensationInProgress) return;
            Vector3 standing;
            float yaw;
            // A failed read leaves both samples unchanged, so the next comparison spans the missed
            // frames.
            if (!GetOpenVRPose(ETrackingUniverseOrigin.TrackingUniverseStanding, out standing, out yaw)) return;
            // The first sample fills both slots, so no jump from the zero vector is reported.
            if (!hasOpenVRPose)
            {
                openVRCurrentStanding = standing;
                openVRPreviousStanding = standing;
                openVRCurrentYaw = yaw;
                openVRPreviousYaw = yaw;
                hasOpenVRPose = true;
            }
            else
            {
                openVRPreviousStanding = openVRCurrentStanding;
                openVRPreviousYaw = openVRCurrentYaw;
                openVRCurrentStanding = standing;
                openVRCurrentYaw = yaw;
            }
        }

        private bool DetectOpenVRPositionReset(Vector3 previous, Vector3 current)
        {
            // Only the XZ plane counts, not height. With the defaults, previous (0.5, 0.3) and
            // current (0.02, 0.01) give distances 0.58 ≥ 0.12 and 0.022 ≤ 0.08 and a jump of 0.56
            // ≥ 0.1, so this is a reset.
            Vector2 prev = new Vector2(previous.x, previous.z);
            Vector2 curr = new Vector2(current.x, current.z);
            float prevMag = prev.magnitude;
            float currMag = curr.magnitude;
            float jump = Vector2.Distance(prev, curr);
            // Each check rules out one case: a head already near the origin, a head not ending
            // near it, or a move too small.
            if (prevMag < resetMovementThreshold) return false;
            if (currMag > resetZeroThreshold) return false;
            if (jump < resetJumpThreshold) return false;
            return true;
        }

        private bool DetectOpenVRRotationReset(float previousYaw, float currentYaw)
        {
            // DeltaAngle takes the short way around, so 350 to 10 is 20 degrees and meets the
            // default threshold.
            float deltaYaw = Mathf.Abs(Mathf.DeltaAngle(previousYaw, currentYaw));
            return deltaYaw >= resetRotationJumpThreshold;
        }

        /// <summary>
        /// A recenter lands the head at the origin, so a jump counts only when it ends within the
        /// zero thresholds: a turn of resetRotationJumpThreshold or more to within
        /// resetYawZeroThreshold of yaw 0, or a move that DetectOpenVRPositionReset accepts.
        /// </summary>
        private bool DetectOpenVRReset()
        {
            // A received SteamVR event counts as a reset without any pose check.
            if (steamVRResetEventReceived) return true;
            // Yaw going from 135 to 3 changes by 132 and ends 3 degrees from 0, so it qualifies;
            // 135 to 60 does not end near 0.
            bool yawZeroReset = DetectOpenVRRotationReset(openVRPreviousYaw, openVRCurrentYaw) && Mathf.Abs(NormalizeAngle(openVRCurrentYaw)) <= resetYawZeroThreshold;
            bool positionJumpReset = DetectOpenVRPositionReset(openVRPreviousStanding, openVRCurrentStanding);
            return positionJumpReset || yawZeroReset;
        }

        public void ApplyResetCompensation()
        {
            // Blocks a second coroutine while one runs, and any compensation before a previous
            // pose is stored.
            if (resetCompensationInProgress || !hasOpenVRPose) return;
            StartCoroutine(ApplyResetCompensationCoroutine());
        }

        private IEnumerator ApplyResetCompensationCoroutine()
        {
            resetCompensationInProgress = true;

            Transform footTr = GM.CurrentMovementManager.gameObject.transform;

            // With no head it stops here with steamVRResetEventReceived still set, so a later
            // Update tries again.
            if (GM.CurrentPlayerBody == null || GM.CurrentPlayerBody.Head == null)
            {
                resetCompensationInProgress = false;
                yield break;
            }

            // Drops any pending head lock so LateUpdate does not pull the head toward a pre-reset
            // pose.
            lockFrames = 0;
            lockTr = null;
            tempTr = null;

            // The rig's pose when the reset was seen; the rig is rebuilt from it after the frame
            // wait.
            Vector3 originalWorldPos = footTr.position;
            Quaternion originalWorldRot = footTr.rotation;

            // The standing position and yaw from just before the reset.
            Vector3 resetPosePreviousStanding = openVRPreviousStanding;
            float resetPosePreviousYaw = openVRPreviousYaw;

            // Waits one frame before the fresh pose read below; the rig is then put back to the
            // saved pose, so any change made to it in between is dropped.
            yield return null;

            Vector3 rawCurrentStanding;
            float rawCurrentYaw;

            // On failure it stops with the event flag still set, so detection fires again on a
            // later frame.
            if (!ForceGetOpenVRPose(out rawCurrentStanding, out rawCurrentYaw))
            {
                resetCompensationInProgress = false;
                yield break;
            }

            // How far the tracked head moved in tracking space across the reset, with height
            // ignored.
            Vector3 xzDelta = new Vector3(
                rawCurrentStanding.x - resetPosePreviousStanding.x,
                0f,
                rawCurrentStanding.z - resetPosePreviousStanding.z
            );

            Transform headTr = GM.CurrentPlayerBody.Head.gameObject.transform;
            float currentHeadYaw = headTr.eulerAngles.y;

            // Turns that offset by the head's current world yaw before it is applied to the rig.
            Vector3 rotatedXzDelta = Quaternion.Euler(0f, currentHeadYaw, 0f) * xzDelta;

            footTr.position = originalWorldPos;
            footTr.rotation = originalWorldRot;

            // The yaw the reset removed, as the short signed turn from the new yaw back to the
            // old; old 90 and new 0 give +90, turning the rig 90 degrees about world up.
            float toGivenYaw = Mathf.DeltaAngle(rawCurrentYaw, resetPosePreviousYaw);

            if (Mathf.Abs(toGivenYaw) > 0.001f)
            {
                footTr.Rotate(Vector3.up, toGivenYaw, Space.World);
            }

            // Shifts the rig opposite to the rotated offset: an offset of (0.5, 0, -0.3) moves it
            // by (-0.5, 0, 0.3) from its saved spot, with height then forced to 0.
            Vector3 compensatedFootPos = originalWorldPos - rotatedXzDelta;
            compensatedFootPos.y = 0f;

            footTr.position = compensatedFootPos;
            // Makes Update hold the compensated pose from now on rather than snap the rig back.
            temppos = footTr.position;
            temprot = footTr.eulerAngles;

            steamVRResetEventReceived = false;
            // For ten Update frames no reset detection runs, and LateUpdate stays off its jump
            // check.
            resetCooldownFrames = 10;
            resetCompensationInProgress = false;
        }

        private void Update()
        {
            // Sampled every frame in both modes, so the previous/current pair stays one frame
            // apart.
            UpdateOpenVRPose();
            Transform footTr = GM.CurrentMovementManager.gameObject.transform;
            // While SpawnFlagPosts is set, the rig moves freely and its latest pose becomes the
            // one held once the flag clears.
            if (FlagPostPlugin.SpawnFlagPosts)
            {
                temppos = footTr.position;
                temprot = footTr.eulerAngles;
            }
            else
            {
                // During cooldown nothing is detected, so a reset event that arrives then waits
                // until the cooldown ends.
                if (resetCooldownFrames > 0)
                {
                    resetCooldownFrames--;
                }
                else if (DetectOpenVRReset())
                {
                    ApplyResetCompensation();
                }
                else if (steamVRResetEventReceived)
                {
                    steamVRResetEventReceived = false;
                }
                // Pins the rig every frame to the held pose flattened to y 0; skipped while the
                // coroutine moves the rig.
                if (!resetCompensationInProgress)
                {
                    temppos.y = 0f;
                    footTr.position = temppos;
                    footTr.eulerAngles = temprot;
                }
            }
            // These turn fields are overwritten every frame in both modes.
            GM.CurrentMovementManager.m_isTwinStickSmoothTurningClockwise = false;
            GM.CurrentMovementManager.m_isTwinStickSmoothTurningCounterClockwise = false;
            GM.CurrentMovementManager.m_timeSinceSnapTurn = 999f;
            // With flag posts on, White fades to opaque white and Green to fully transparent
            // green; the next branch reverses this.
            if (FlagPostPlugin.SpawnFlagPosts)
            {
                if (White != null)
                {
                    // Lerping by deltaTime * 2.5 eases toward the target; at 90 frames per second
                    // about 2.8% of the remaining gap closes each frame.
                    White.SetColor("_Color", Color.Lerp(White.GetColor("_Color"), Color.white, Time.deltaTime * 2.5f));
                }
                if (Green != null)
                {
                    Green.SetColor("_Color", Color.Lerp(Green.GetColor("_Color"), new Color(0f, 1f, 0f, 0f), Time.deltaTime * 2.5f));
                }
            }
            if (!FlagPostPlugin.SpawnFlagPosts)
            {
                if (White != null)
                {
                    White.SetColor("_Color", Color.Lerp(White.GetColor("_Color"), new Color(1f, 1f, 1f, 0f), Time.deltaTime * 2.5f));
                }
                if (Green != null)
                {
                    Green.SetColor("_Color", Color.Lerp(Green.GetColor("_Color"), Color.green, Time.deltaTime * 2.5f));
                }
            }
            // Each controller model follows only when its hand exists: hand 0 drives ConL and hand
            // 1 drives ConR.
            if (ConL != null && GM.CurrentMovementManager.Hands != null
                && GM.CurrentMovementManager.Hands.Length > 0
                && GM.CurrentMovementManager.Hands[0] != null
                && GM.CurrentMovementManager.Hands[0].Collider_Fingers != null)
            {
                ConL.transform.position = GM.CurrentMovementManager.Hands[0].Collider_Fingers.transform.position;
                ConL.transform.rotation = GM.CurrentMovementManager.Hands[0].Collider_Fingers.transform.rotation;
            }
            if (ConR != null && GM.CurrentMovementManager.Hands != null
                && GM.CurrentMovementManager.Hands.Length > 1
                && GM.CurrentMovementManager.Hands[1] != null
                && GM.CurrentMovementManager.Hands[1].Collider_Fingers != null)
            {
                ConR.transform.position = GM.CurrentMovementManager.Hands[1].Collider_Fingers.transform.position;
                ConR.transform.rotation = GM.CurrentMovementManager.Hands[1].Collider_Fingers.transform.rotation;
            }
        }

        private void FixedUpdate()
        {
            // Both checks read activeSelf, so the click plays and SetActive runs only when the
            // flipper state and the geometry disagree.
            if (conltog != null && ConGeoLSub != null && ConL != null)
            {
                if (!conltog.m_isLargeAperture)
                {
                    if (!ConGeoLSub.activeSelf)
                    {
                        if (click != null)
                        {
                            SM.PlayCoreSound(FVRPooledAudioType.UIChirp, click, ConL.transform.position);
                        }
                        ConGeoLSub.SetActive(true);
                    }
                }
                if (conltog.m_isLargeAperture)
                {
                    if (ConGeoLSub.activeSelf)
                    {
                        if (click != null)
                        {
                            SM.PlayCoreSound(FVRPooledAudioType.UIChirp, click, ConL.transform.position);
                        }
                        ConGeoLSub.SetActive(false);
                    }
                }
            }
            if (conrtog != null && ConGeoRSub != null && ConR != null)
            {
                if (!conrtog.m_isLargeAperture)
                {
                    if (!ConGeoRSub.activeSelf)
                    {
                        if (click != null)
                        {
                            SM.PlayCoreSound(FVRPooledAudioType.UIChirp, click, ConR.transform.position);
                        }
                        ConGeoRSub.SetActive(true);
                    }
                }
                if (conrtog.m_isLargeAperture)
                {
                    if (ConGeoRSub.activeSelf)
                    {
                        if (click != null)
                        {
                            SM.PlayCoreSound(FVRPooledAudioType.UIChirp, click, ConR.transform.position);
                        }
                        ConGeoRSub.SetActive(false);
                    }
                }
            }
            // Each hand's geometry is hidden while that hand holds any interactable and shown
            // otherwise, checked every physics step.
            if (GM.CurrentMovementManager.Hands != null && GM.CurrentMovementManager.Hands.Length > 0
                && GM.CurrentMovementManager.Hands[0] != null && colGeoL != null)
            {
                if (GM.CurrentMovementManager.Hands[0].m_currentInteractable != null)
                {
                    colGeoL.SetActive(false);
                }
                else
                {
                    colGeoL.SetActive(true);
                }
            }
            if (GM.CurrentMovementManager.Hands != null && GM.CurrentMovementManager.Hands.Length > 1
                && GM.CurrentMovementManager.Hands[1] != null && conGeoR != null)
            {
                if (GM.CurrentMovementManager.Hands[1].m_currentInteractable != null)
                {
                    conGeoR.SetActive(false);
                }
                else
                {
                    conGeoR.SetActive(true);
                }
            }
        }

        private void LateUpdate()
        {
            // In flag-post mode no jump check or lock runs, and tempTr keeps whatever it pointed
            // to last.
            if (FlagPostPlugin.SpawnFlagPosts) return;

            // During compensation and cooldown tempTr points at the live head, so the first normal
            // frame afterwards compares the head with itself, sees no shift and only refreshes the
            // copy.
            if (resetCompensationInProgress || resetCooldownFrames > 0)
            {
                if (GM.CurrentPlayerBody != null && GM.CurrentPlayerBody.Head != null)
                {
                    tempTr = GM.CurrentPlayerBody.Head.gameObject.transform;
                }
            }
            else
            {
                if (GM.CurrentPlayerBody == null || GM.CurrentPlayerBody.Head == null)
                {
                    return;
                }
                // tempTr holds a copy of the head's last pose under the same parent, so the deltas
                // below compare this frame's head with the last one.
                curTr = GM.CurrentPlayerBody.Head.gameObject.transform;
                if (!hasInitialized)
                {
                    tempTr = curTr;
                    hasInitialized = true;
                    return;
                }
                // While a lock runs, the head is pulled toward lockTr every frame and the copy is
                // not refreshed, so each corrective frame aims at the pre-jump pose.
                if (lockFrames > 0)
                {
                    if (lockTr != null)
                    {
                        GM.CurrentPlayerBody.MoveTransformRelativeToTarget(GM.CurrentPlayerBody.Head.gameObject.transform, lockTr, true);
                    }
                    lockFrames--;
                    return;
                }
                if (tempTr != null)
                {
                    float localPosDelta = Vector3.Distance(curTr.localPosition, tempTr.localPosition);
                    float localRotDelta = Mathf.Abs(Mathf.DeltaAngle(curTr.localEulerAngles.y, tempTr.localEulerAngles.y));
                    // A shift counts only when it passes either threshold while the body moves
                    // faster than speedvelthr; a 0.03 m head shift at body speed 0.8 locks, but
                    // the same shift at 0.3 just refreshes the copy.
                    if (localPosDelta > localPosThreshold || localRotDelta > localRotThreshold)
                    {
                        if (GM.CurrentPlayerBody.GetBodyMovementSpeed() > speedvelthr)
                        {
                            GM.CurrentPlayerBody.MoveTransformRelativeToTarget(GM.CurrentPlayerBody.Head.gameObject.transform, tempTr, true);
                            // This frame's pull is followed by ten more from the lock branch
                            // above.
                            lockFrames = 10;
                            lockTr = tempTr;
                            return;
                        }
                    }
                }
                // The copy stores local values under the head's parent, matching the local deltas
                // compared above.
                if (headCopyTr == null)
                {
                    headCopyTr = new GameObject("ConFollowHeadCopy").transform;
                }
                headCopyTr.SetParent(curTr.parent);
                headCopyTr.localPosition = curTr.localPosition;
                headCopyTr.localRotation = curTr.localRotation;
                tempTr = headCopyTr;
            }
        }

        private void OnDestroy()
        {
            if (headCopyTr != null)
            {
                Destroy(headCopyTr.gameObject);
            }
        }
    }
}

namespace SeltaRa
{
    /// <summary>
    /// Merges anchor posts: after a short countdown, a post either moves onto an existing settled
    /// post and destroys itself or becomes the settled post.
    /// </summary>
    public class FlagPostGreen : MonoBehaviour
    {
        public FlagPostGreen OtherAnchor;
        /// <summary>
        /// Marks a settled post; set after the countdown whether or not a settled post was found.
        /// </summary>
        public bool isRoot;
        /// <summary>
        /// Seconds to wait after enabling before a post settles or merges; FixedUpdate counts it
        /// down by the fixed step.
        /// </summary>
        public float cd = 0.25f;

        private void FixedUpdate()
        {
            // Settled posts face yaw 0 and unsettled ones yaw 90, reapplied every physics step.
            if (isRoot)
            {
                gameObject.transform.eulerAngles = new Vector3(0f, 0f, 0f);
            }
            if (!isRoot)
            {
                gameObject.transform.eulerAngles = new Vector3(0f, 90f, 0f);
            }
            if (cd > 0f)
            {
                cd -= Time.deltaTime;
            }
            if (cd <= 0f)
            {
                cd = 0f;
                if (OtherAnchor == null && !isRoot)
                {
                    // Only a post that has not settled looks, and only for a settled one. If more
                    // than one has settled, the last one found is used.
                    FlagPostGreen[] array = GameObject.FindObjectsOfType<FlagPostGreen>();
                    if (array.Length > 0)
                    {
                        for (int i = 0; i < array.Length; i++)
                        {
                            if (array[i] != this && array[i].isRoot)
                            {
                                OtherAnchor = array[i];
                            }
                        }
                    }
                }
                // Destroy takes effect after this step, so the line below still marks the doomed
                // post as settled.
                if (OtherAnchor != null)
                {
                    gameObject.transform.position = OtherAnchor.gameObject.transform.position;
                    GameObject.Destroy(gameObject);
                }
                // A post that found no settled post settles itself; the first post placed settles
                // after 0.25 s, and a second one placed later then snaps onto it.
                isRoot = true;
            }
        }

        private void OnDisable()
        {
            // Re-enabling restarts the post as unsettled with a full countdown.
            isRoot = false;
            cd = 0.25f;
        }
    }
}
