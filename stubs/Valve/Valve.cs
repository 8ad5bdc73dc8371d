// Stand-in for OpenVR and SteamVR, the headset's tracking: neither can be had here. The headset is
// one device (index 0) whose pose the game's part sets; each SteamVR system event is one event that
// Listen subscribes to and Send raises.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Valve.VR
{
    public enum ETrackingUniverseOrigin
    {
        TrackingUniverseStanding
    }

    /// <summary>Row-major 3x4: rotation in m0-m2, m4-m6, m8-m10, translation in m3, m7, m11.</summary>
    public struct HmdMatrix34_t
    {
        public float m0, m1, m2, m3, m4, m5, m6, m7, m8, m9, m10, m11;
    }

    public struct TrackedDevicePose_t
    {
        public HmdMatrix34_t mDeviceToAbsoluteTracking;
        public bool bPoseIsValid;
    }

    public class OpenVR
    {
        public const uint k_unTrackedDeviceIndex_Hmd = 0;
        public const uint k_unMaxTrackedDeviceCount = 64;

        /// <summary>Null while no headset runs.</summary>
        public static CVRSystem System;
    }

    public class CVRSystem
    {
        private TrackedDevicePose_t headset;

        /// <summary>
        /// Places the headset in OpenVR's right-handed space (metres), turned by heading degrees to
        /// the right of -z as seen from above.
        /// </summary>
        public void SetHeadsetPose(float x, float y, float z, float heading)
        {
            float angle = -heading * MathF.PI / 180f;
            headset.mDeviceToAbsoluteTracking = new HmdMatrix34_t
            {
                m0 = MathF.Cos(angle), m2 = MathF.Sin(angle), m3 = x,
                m5 = 1f, m7 = y,
                m8 = -MathF.Sin(angle), m10 = MathF.Cos(angle), m11 = z
            };
            headset.bPoseIsValid = true;
        }

        /// <summary>Fills the headset's slot; every origin reports the same pose.</summary>
        public void GetDeviceToAbsoluteTrackingPose(ETrackingUniverseOrigin eOrigin, float fPredictedSecondsToPhotonsFromNow, TrackedDevicePose_t[] pTrackedDevicePoseArray)
        {
            pTrackedDevicePoseArray[OpenVR.k_unTrackedDeviceIndex_Hmd] = headset;
        }
    }

    public enum EVREventType
    {
        VREvent_SeatedZeroPoseReset
    }

    public struct VREvent_t
    {
    }

    public static class SteamVR_Events
    {
        private static readonly Dictionary<EVREventType, Event> systemEvents = new Dictionary<EVREventType, Event>();

        public class Event
        {
            private UnityAction<VREvent_t> listeners;

            public void Listen(UnityAction<VREvent_t> action) => listeners += action;
            public void Send(VREvent_t arg) => listeners?.Invoke(arg);
        }

        public static Event System(EVREventType eventType)
        {
            if (!systemEvents.TryGetValue(eventType, out Event systemEvent))
            {
                systemEvent = new Event();
                systemEvents[eventType] = systemEvent;
            }
            return systemEvent;
        }
    }
}

namespace Valve.VR.InteractionSystem
{
    public class Player
    {
    }
}

namespace Valve.Newtonsoft.Json.Linq
{
    public class JObject
    {
    }
}
