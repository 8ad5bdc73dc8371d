// Stand-in for the game's own types (FistVR) that the mod uses: the game is the host program and
// can't be had here. Plain behaviour only; the game's part (example/) sets the fields it reads.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public static class GM
    {
        public static FVRMovementManager CurrentMovementManager;
        public static FVRPlayerBody CurrentPlayerBody;
        public static FVRSceneSettings CurrentSceneSettings;
    }

    public class FVRSceneSettings : MonoBehaviour
    {
        public bool IsSceneSavingEnabled;
    }

    public class FVRMovementManager : MonoBehaviour
    {
        public FVRViveHand[] Hands;
        public Transform Head;
        public bool m_isTwinStickSmoothTurningClockwise;
        public bool m_isTwinStickSmoothTurningCounterClockwise;
        public float m_timeSinceSnapTurn;
    }

    /// <summary>The body on the rig; its speed is how far the head moved in the last frame, per second.</summary>
    public class FVRPlayerBody : MonoBehaviour
    {
        public Transform Head;
        private Vector3 lastHeadPosition;
        private float speed;

        private void Start()
        {
            lastHeadPosition = Head.position;
        }

        private void Update()
        {
            speed = Vector3.Distance(Head.position, lastHeadPosition) / Time.deltaTime;
            lastHeadPosition = Head.position;
        }

        public float GetBodyMovementSpeed() => speed;

        /// <summary>Moves the body so that source lands on target.</summary>
        public void MoveTransformRelativeToTarget(Transform source, Transform target, bool keepRotation)
        {
            transform.position = transform.position + (target.position - source.position);
        }
    }

    public struct HandInput
    {
        public float TriggerFloat;
        public bool GripPressed;
    }

    public class FVRViveHand : MonoBehaviour
    {
        public HandInput Input;
        public FVRViveHand OtherHand;
        public FVRInteractiveObject m_currentInteractable;
        public SphereCollider Collider_Fingers;
        public SphereCollider Collider_Palm;
        public GameObject Display_Controller;
        public GameObject Display_InteractionSphere;
        public GameObject Display_InteractionSphere_Palm;
        public GameObject Display_Controller_Cosmos;
        public GameObject Display_Controller_HPR2;
        public GameObject Display_Controller_Index;
        public GameObject Display_Controller_Quest2;
        public GameObject Display_Controller_Quest3;
        public GameObject Display_Controller_RiftS;
        public GameObject Display_Controller_Touch;
        public GameObject Display_Controller_Vive;
        public GameObject Display_Controller_WMR;
    }

    public class FVRInteractiveObject : MonoBehaviour
    {
        public bool m_isHeld;
        public FVRViveHand m_hand;
        public bool IsSimpleInteract;

        /// <summary>Lets go of the hand that holds this.</summary>
        public void ForceBreakInteraction()
        {
            if (m_hand != null && m_hand.m_currentInteractable == this)
            {
                m_hand.m_currentInteractable = null;
            }
            m_hand = null;
            m_isHeld = false;
        }
    }

    public class FVRPhysicalObject : FVRInteractiveObject
    {
        public ItemSpawnerID IDSpawnedFrom;
        public bool DistantGrabbable;
    }

    public enum FireArmRoundClass
    {
        FMJ
    }

    public class FVRLoadedRound
    {
        public FireArmRoundClass LR_Class;
    }

    public class FVRFireArmMagazine : FVRPhysicalObject
    {
        public int m_numRounds;
        public FVRLoadedRound[] LoadedRounds = new FVRLoadedRound[0];

        /// <summary>Appends one round to LoadedRounds; m_numRounds is left alone.</summary>
        public void AddRound(FireArmRoundClass rClass, bool makeSound, bool updateDisplay)
        {
            Array.Resize(ref LoadedRounds, LoadedRounds.Length + 1);
            LoadedRounds[LoadedRounds.Length - 1] = new FVRLoadedRound { LR_Class = rClass };
        }
    }

    public class FVRObject : UnityEngine.Object
    {
        internal GameObject prefab;

        public GameObject GetGameObject() => prefab;
    }

    public class ItemSpawnerID : UnityEngine.Object
    {
        public FVRObject MainObject;
    }

    /// <summary>The item manager: item IDs and the prefabs they spawn.</summary>
    public static class IM
    {
        private static readonly Dictionary<string, ItemSpawnerID> spawnerIDs = new Dictionary<string, ItemSpawnerID>();

        /// <summary>Null for an ID that no loaded bundle holds.</summary>
        public static ItemSpawnerID GetSpawnerID(string itemID) => spawnerIDs.TryGetValue(itemID, out ItemSpawnerID id) ? id : null;

        /// <summary>
        /// Registers an item as a loaded bundle would. The prefab leaves the scene: it is no longer
        /// found, updated or destroyed by a scene load, and only its copies are.
        /// </summary>
        public static void RegisterItem(string itemID, GameObject prefab)
        {
            foreach (Transform part in prefab.GetComponentsInChildren<Transform>(true))
            {
                part.gameObject.asset = true;
            }
            spawnerIDs[itemID] = new ItemSpawnerID { name = itemID, MainObject = new FVRObject { name = itemID, prefab = prefab } };
        }
    }

    public class ItemSpawnerV2 : MonoBehaviour
    {
    }

    public class AR15HandleSightFlipper : MonoBehaviour
    {
        public bool m_isLargeAperture;
    }

    public class FVRWristMenu2 : MonoBehaviour
    {
        private void Awake()
        {
        }
    }

    public class AudioEvent
    {
    }

    public enum FVRPooledAudioType
    {
        UIChirp
    }

    /// <summary>The sound manager: writes a line for each sound played.</summary>
    public static class SM
    {
        public static void PlayCoreSound(FVRPooledAudioType type, AudioEvent audioEvent, Vector3 position) =>
            Console.WriteLine("[SM] " + type + " played at " + position);
    }
}

namespace Anvil
{
    public class AnvilAsset
    {
    }
}
