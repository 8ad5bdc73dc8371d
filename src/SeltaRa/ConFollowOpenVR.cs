using UnityEngine;
using Valve.VR;

namespace SeltaRa
{
    public partial class ConFollow
    {
        /// <summary>
        /// Reads the headset's pose for origin in Unity's left-handed axes, with the heading as yaw
        /// in degrees. Returns false when there is no OpenVR system or the pose is not valid.
        /// </summary>
        private bool GetOpenVRPose(ETrackingUniverseOrigin origin, out Vector3 position, out float yaw)
        {
            position = Vector3.zero;
            yaw = 0f;
            if (openVRSystem == null) return false;
            TrackedDevicePose_t[] poses = new TrackedDevicePose_t[OpenVR.k_unMaxTrackedDeviceCount];
            openVRSystem.GetDeviceToAbsoluteTrackingPose(origin, 0f, poses);
            TrackedDevicePose_t hmd = poses[OpenVR.k_unTrackedDeviceIndex_Hmd];
            if (!hmd.bPoseIsValid) return false;
            HmdMatrix34_t m = hmd.mDeviceToAbsoluteTracking;
            // OpenVR is right-handed, so z flips; the headset looks down its -z axis, which in
            // Unity's axes is the forward (-m2, m10) on the floor.
            position = new Vector3(m.m3, m.m7, -m.m11);
            yaw = NormalizeAngle(Mathf.Atan2(-m.m2, m.m10) * Mathf.Rad2Deg);
            return true;
        }

        /// <summary>
        /// Reads the standing pose even while UpdateOpenVRPose is frozen, taking OpenVR.System
        /// again when it was not there at Start.
        /// </summary>
        private bool ForceGetOpenVRPose(out Vector3 position, out float yaw)
        {
            if (openVRSystem == null) openVRSystem = OpenVR.System;
            return GetOpenVRPose(ETrackingUniverseOrigin.TrackingUniverseStanding, out position, out yaw);
        }
    }
}
