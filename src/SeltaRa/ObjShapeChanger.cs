/*
 * Resizes a capsule, cube, cylinder or sphere: while main and grab are both held, a paired
 * reference object follows the other hand, and the local position of refpos drives the mesh scale
 * and collider size. The shape's magazine keeps an ID in m_numRounds. A reference magazine named
 * after the shape and carrying the same ID is found or spawned, then listed in a static claim list
 * so no two changers share one. Each Update binds the reference, sets up handles and material
 * copies, tops up rounds, rescales, and moves an edit timer cd that gates the collider, grabbing
 * and colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FistVR;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Valve.VR;
using Valve.VR.InteractionSystem;
using BepInEx;
using HarmonyLib;

namespace SeltaRa
{
	/// <summary>
	/// Two statics are shared by every instance: the counter new IDs are drawn from, and the list
	/// of claimed reference objects.
	/// </summary>
	public class ObjShapeChanger : MonoBehaviour
	{
		/// <summary>
		/// Picks the collider type, reference name and scale rule that Update and ApplyRefWorld
		/// use.
		/// </summary>
		public enum Type
		{
			Capsule,
			Cube,
			Cylinder,
			Sphere
		}
		/// <summary>
		/// Only checked for null before spawning; the spawned model comes from the spawner ID
		/// instead.
		/// </summary>
		public FVRObject refposID;
		/// <summary>
		/// Prefab cloned into the up and down handle objects whenever they are missing.
		/// </summary>
		public GameObject SphereInst;
        public FVRFireArmMagazine main;
		public Type Shape;
		/// <summary>
		/// Its local scale is rebuilt every Update from refpos, at 20 times its local offset on
		/// each axis the shape uses.
		/// </summary>
		public GameObject whole;
		public GameObject up;
		public GameObject down;
		public GameObject uppos;
		public GameObject downpos;
		/// <summary>
		/// Detached from its parent in Start, then moved onto main's position and rotation every
		/// Update, so it tracks the shape without being its child.
		/// </summary>
		public GameObject refposholderout;
		public GameObject refposholder;
		/// <summary>
		/// Its local position is the single size source: z is the radius, y the height term, and x
		/// as well for the cube.
		/// </summary>
		public GameObject refpos;
		/// <summary>
		/// The reference magazine bound to this shape; while it is null, Update tries to find or
		/// create one every frame.
		/// </summary>
		public GameObject refposWorld;
		public MeshRenderer Green;
		public MeshRenderer White;
		public MeshRenderer GreenUp;
		public MeshRenderer WhiteUp;
		public MeshRenderer GreenDown;
		public MeshRenderer WhiteDown;
		public FVRInteractiveObject grab;
		public Collider col;
		/// <summary>
		/// GreenMat and WhiteMat are per-instance copies made from GreenMatS and WhiteMatS the
		/// first Update they are null, so fading one shape's colors does not change the templates.
		/// </summary>
		public Material GreenMat;
		public Material WhiteMat;
		public Material GreenMatS;
		public Material WhiteMatS;
		/// <summary>
		/// Set true whenever TryFindRefWorld or CreateRefWorld binds a reference.
		/// </summary>
		public bool refFound;
		/// <summary>
		/// Set true just before a spawn attempt and cleared only when the spawn succeeds, so it
		/// stays true while CreateRefWorld keeps failing.
		/// </summary>
		public bool noRef;
		public int r;
		/// <summary>
		/// Edit timer, eased toward 5 or 0 each Update; 1 is the threshold at which the collider
		/// and full grabbing come on.
		/// </summary>
		public float cd = 0f;
        /// <summary>
        /// Highest ID seen in Start or handed out; new IDs are always drawn above it.
        /// </summary>
        private static int s_nextRoundNumber = 0;
		/// <summary>
		/// References already taken by a changer. Destroyed entries compare equal to null under
		/// Unity's overloaded equality, so they are pruned before every lookup.
		/// </summary>
		private static List<GameObject> s_claimedRefObjects = new List<GameObject>();

        /// <summary>
        /// An ID of zero or less means none was assigned, so a fresh one is drawn. A positive ID
        /// already on the magazine raises the counter instead, so later IDs land above it: with the
        /// counter at 2 and a loaded ID of 7, the counter becomes 7 and the next new ID is 8.
        /// </summary>
        public void Start()
        {
            if (main != null)
            {
                if (main.m_numRounds <= 0)
                {
                    main.m_numRounds = AllocateUniqueRoundNumber();
                }
                else
                {
                    if (main.m_numRounds > s_nextRoundNumber)
                    {
                        s_nextRoundNumber = main.m_numRounds;
                    }
                }
            }
            if (refposholderout != null)
            {
                refposholderout.transform.SetParent(null);
            }
        }

		/// <summary>
		/// Counts up from one above the counter, skipping any number already in use, and stores the
		/// result as the new counter. With the counter at 3 and magazines holding 4 and 5, it tests
		/// 4 and 5, then returns 6 and sets the counter to 6.
		/// </summary>
		private int AllocateUniqueRoundNumber()
		{
			int candidate = s_nextRoundNumber + 1;
			while (IsPersistentRoundNumberUsed(candidate))
			{
				candidate++;
			}
			s_nextRoundNumber = candidate;
			return candidate;
		}

		/// <summary>
		/// A number counts as used if any magazine in the scene holds it as its round count, or if
		/// any other changer's main does. Each call searches the whole scene, so the allocation
		/// loop costs two scene searches per candidate.
		/// </summary>
		private bool IsPersistentRoundNumberUsed(int number)
		{
			FVRFireArmMagazine[] everyMagazine = UnityEngine.Object.FindObjectsOfType<FVRFireArmMagazine>();
			for (int i = 0; i < everyMagazine.Length; i++)
			{
				if (everyMagazine[i] != null && everyMagazine[i].m_numRounds == number)
				{
					return true;
				}
			}
			ObjShapeChanger[] everyChanger = UnityEngine.Object.FindObjectsOfType<ObjShapeChanger>();
			for (int i = 0; i < everyChanger.Length; i++)
			{
				if (everyChanger[i] != null && everyChanger[i].main != null && everyChanger[i].main != main && everyChanger[i].main.m_numRounds == number)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Unity appends "(Clone)" to instantiated objects, so only spawned reference objects match
		/// these names. Any value other than the first three falls through to the sphere name.
		/// </summary>
		private string GetRefObjectName()
		{
			if (Shape == Type.Capsule)
			{
				return "refCapsule(Clone)";
			}
			if (Shape == Type.Cube)
			{
				return "refCube(Clone)";
			}
			if (Shape == Type.Cylinder)
			{
				return "refCylinder(Clone)";
			}
			return "refSphere(Clone)";
		}

		private void CleanupClaimedRefObjects()
		{
			// Walks backward so RemoveAt does not shift entries that are still to be checked.
			for (int i = s_claimedRefObjects.Count - 1; i >= 0; i--)
			{
				if (s_claimedRefObjects[i] == null)
				{
					s_claimedRefObjects.RemoveAt(i);
				}
			}
		}

		private bool IsRefClaimed(GameObject obj)
		{
			// A null object never counts as claimed.
			if (obj == null)
			{
				return false;
			}
			CleanupClaimedRefObjects();
			return s_claimedRefObjects.Contains(obj);
		}

		private void ClaimRef(GameObject obj)
		{
			if (obj == null)
			{
				return;
			}
			CleanupClaimedRefObjects();
			if (!s_claimedRefObjects.Contains(obj))
			{
				s_claimedRefObjects.Add(obj);
			}
		}

		/// <summary>
		/// A reference counts as bound when any changer other than this one holds it as
		/// refposWorld.
		/// </summary>
		private bool IsRefAlreadyBoundToAnotherChanger(GameObject obj)
		{
			if (obj == null)
			{
				return false;
			}
			ObjShapeChanger[] everyChanger = UnityEngine.Object.FindObjectsOfType<ObjShapeChanger>();
			for (int i = 0; i < everyChanger.Length; i++)
			{
				if (everyChanger[i] != null && everyChanger[i] != this && everyChanger[i].refposWorld == obj)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Replaces main's ID with a fresh one; does nothing without main.
		/// </summary>
		private void AssignNewPersistentId()
		{
			if (main == null)
			{
				return;
			}
			main.m_numRounds = AllocateUniqueRoundNumber();
		}

		/// <summary>
		/// A candidate must carry this shape's reference name and main's ID, and must be neither
		/// claimed nor bound elsewhere. The first match is bound, filled with rounds and claimed.
		/// Returns false when none qualifies.
		/// </summary>
		private bool TryFindRefWorld()
		{
			if (main == null)
			{
				return false;
			}
			FVRFireArmMagazine[] magazines = UnityEngine.Object.FindObjectsOfType<FVRFireArmMagazine>();
			string targetName = GetRefObjectName();
			for (int i = 0; i < magazines.Length; i++)
			{
				if (magazines[i] == null)
				{
					continue;
				}
				if (magazines[i].gameObject.name != targetName)
				{
					continue;
				}
				if (magazines[i].m_numRounds != main.m_numRounds)
				{
					continue;
				}
				if (IsRefClaimed(magazines[i].gameObject) || IsRefAlreadyBoundToAnotherChanger(magazines[i].gameObject))
				{
					continue;
				}
				refposWorld = magazines[i].gameObject;
				FVRFireArmMagazine magInstance = refposWorld.GetComponent<FVRFireArmMagazine>();
				if (magInstance != null)
				{
					magInstance.m_numRounds = main.m_numRounds;
					EnsureMagazineRounds(magInstance);
				}
				ClaimRef(refposWorld);
				refFound = true;
				noRef = false;
				// Must follow the assignment of refposWorld, because ApplyRefWorld returns early
				// while it is null; calling it gives the collider the stored size at once.
				ApplyRefWorld();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Adds FMJ rounds one call at a time until LoadedRounds is at least m_numRounds long. It
		/// stops after 256 additions, or as soon as an addition leaves the array no longer, so a
		/// call that cannot add ends the loop instead of spinning.
		/// </summary>
		private void EnsureMagazineRounds(FVRFireArmMagazine magazine)
		{
			if (magazine == null)
			{
				return;
			}
			int limit = 0;
			while (magazine.LoadedRounds != null && magazine.LoadedRounds.Length < magazine.m_numRounds && limit < 256)
			{
				int beforeCount = magazine.LoadedRounds.Length;
				magazine.AddRound(FireArmRoundClass.FMJ, false, false);
				limit++;
				if (magazine.LoadedRounds == null || magazine.LoadedRounds.Length <= beforeCount)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Spawns a new reference object for the shape. The object must have a magazine component
		/// to hold the ID; without one it is destroyed and this returns false. It also returns false
		/// while the shape's spawner ID is not registered yet, so Update tries again.
		/// </summary>
		private bool CreateRefWorld()
		{
			// "ref" + Shape uses the enum's name, so Cube checks "refCube", the same name its
			// branch below looks up.
			if (refposID == null || refposholder == null || refpos == null || main == null || IM.GetSpawnerID("ref" + Shape) == null)
			{
				return false;
			}
			if (Shape == Type.Capsule)
			{
				ItemSpawnerID spawnerID = IM.GetSpawnerID("refCapsule");
				FVRObject refModel = spawnerID.MainObject;
				refposWorld = UnityEngine.Object.Instantiate(refModel.GetGameObject(), refposholder.transform.position, refposholder.transform.rotation);
				if (refposWorld.GetComponent<FVRPhysicalObject>() != null)
				{
					refposWorld.GetComponent<FVRPhysicalObject>().IDSpawnedFrom = spawnerID;
				}
				Debug.Log("refCapsule Deployed.");
			}
			if (Shape == Type.Cube)
			{
				ItemSpawnerID spawnerID = IM.GetSpawnerID("refCube");
				FVRObject refModel = spawnerID.MainObject;
				refposWorld = UnityEngine.Object.Instantiate(refModel.GetGameObject(), refposholder.transform.position, refposholder.transform.rotation);
				if (refposWorld.GetComponent<FVRPhysicalObject>() != null)
				{
					refposWorld.GetComponent<FVRPhysicalObject>().IDSpawnedFrom = spawnerID;
				}
				Debug.Log("refCube Deployed.");
			}
			if (Shape == Type.Cylinder)
			{
				ItemSpawnerID spawnerID = IM.GetSpawnerID("refCylinder");
				FVRObject refModel = spawnerID.MainObject;
				refposWorld = UnityEngine.Object.Instantiate(refModel.GetGameObject(), refposholder.transform.position, refposholder.transform.rotation);
				if (refposWorld.GetComponent<FVRPhysicalObject>() != null)
				{
					refposWorld.GetComponent<FVRPhysicalObject>().IDSpawnedFrom = spawnerID;
				}
				Debug.Log("refCylinder Deployed.");
			}
			if (Shape == Type.Sphere)
			{
				ItemSpawnerID spawnerID = IM.GetSpawnerID("refSphere");
				FVRObject refModel = spawnerID.MainObject;
				refposWorld = UnityEngine.Object.Instantiate(refModel.GetGameObject(), refposholder.transform.position, refposholder.transform.rotation);
				if (refposWorld.GetComponent<FVRPhysicalObject>() != null)
				{
					refposWorld.GetComponent<FVRPhysicalObject>().IDSpawnedFrom = spawnerID;
				}
				Debug.Log("refSphere Deployed.");
			}
			if (refposWorld == null)
			{
				return false;
			}
			FVRFireArmMagazine refMagazine = refposWorld.GetComponent<FVRFireArmMagazine>();
			if (refMagazine == null)
			{
				// Clearing refposWorld matters as well: Update only retries while it is null.
				UnityEngine.Object.Destroy(refposWorld);
				refposWorld = null;
				return false;
			}
			// Copying main's ID onto the reference is what lets TryFindRefWorld pair them again
			// later.
			refMagazine.m_numRounds = main.m_numRounds;
			EnsureMagazineRounds(refMagazine);
			// Spawned at the holder, then moved to refpos, so the new reference starts where the
			// current size places it.
			refposWorld.transform.position = refpos.transform.position;
			ClaimRef(refposWorld);
			refFound = true;
			noRef = false;
			return true;
		}

		/// <summary>
		/// Looks for a free existing reference first. If none is free but a reference with main's
		/// ID is claimed or bound by another changer, that ID is taken, so a new one is drawn
		/// before spawning. This keeps the new reference from matching the other shape's.
		/// </summary>
		private void FindOrCreateRefWorld()
		{
			if (refposWorld != null)
			{
				return;
			}
			if (main == null)
			{
				return;
			}
			refFound = false;
			noRef = false;
			if (TryFindRefWorld())
			{
				return;
			}
			if (HasClaimedRefWithSameId())
			{
				AssignNewPersistentId();
			}
			noRef = true;
			CreateRefWorld();
		}

		/// <summary>
		/// True when a reference object with this shape's name and main's ID exists but is claimed
		/// or bound elsewhere.
		/// </summary>
		private bool HasClaimedRefWithSameId()
		{
			if (main == null)
			{
				return false;
			}
			FVRFireArmMagazine[] magazines = UnityEngine.Object.FindObjectsOfType<FVRFireArmMagazine>();
			string targetName = GetRefObjectName();
			for (int i = 0; i < magazines.Length; i++)
			{
				if (magazines[i] != null && magazines[i].gameObject.name == targetName && magazines[i].m_numRounds == main.m_numRounds)
					if (IsRefClaimed(magazines[i].gameObject) || IsRefAlreadyBoundToAnotherChanger(magazines[i].gameObject))
					{
						return true;
					}
			}
			return false;
		}

		/// <summary>
		/// Sets refpos from the world reference and rebuilds the collider from it. The local z is
		/// the radius, and y is half the height (a quarter for the capsule, as while editing), or
		/// for a cube half of each side.
		/// </summary>
		private void ApplyRefWorld()
		{
			if (refposWorld == null || refpos == null || main == null)
			{
				return;
			}
			// Moving refpos to the reference's world position first lets its local offset carry
			// the stored size into the colliders below.
			refpos.transform.position = refposWorld.transform.position;
			if (Shape == Type.Capsule)
			{
				CapsuleCollider mainCollider = main.gameObject.GetComponent<CapsuleCollider>();
				if (mainCollider != null)
				{
					mainCollider.radius = refpos.transform.localPosition.z;
					// A refpos local y of 0.05 gives a capsule height of 0.2; the cylinder below
					// uses y*2, giving 0.1 for the same y.
					mainCollider.height = refpos.transform.localPosition.y * 4f;
				}
			}
			if (Shape == Type.Cube)
			{
				BoxCollider mainCollider = main.gameObject.GetComponent<BoxCollider>();
				if (mainCollider != null)
				{
					// Local x, y and z are half extents, so a refpos at (0.1, 0.05, 0.2) gives a
					// box size of (0.2, 0.1, 0.4).
					mainCollider.size = new Vector3(refpos.transform.localPosition.x * 2f, refpos.transform.localPosition.y * 2f, refpos.transform.localPosition.z * 2f);
				}
			}
			if (Shape == Type.Cylinder)
			{
				CapsuleCollider mainCollider = main.gameObject.GetComponent<CapsuleCollider>();
				if (mainCollider != null)
				{
					mainCollider.radius = refpos.transform.localPosition.z;
					mainCollider.height = refpos.transform.localPosition.y * 2f;
				}
			}
			if (Shape == Type.Sphere)
			{
				SphereCollider mainCollider = main.gameObject.GetComponent<SphereCollider>();
				if (mainCollider != null)
				{
					mainCollider.radius = refpos.transform.localPosition.z;
				}
			}
		}

		/// <summary>
		/// Returns the index-th MeshRenderer in the order GetComponentsInChildren lists them,
		/// inactive ones included. Returns null when root is missing or index is past the end.
		/// </summary>
		private MeshRenderer FindMeshRendererInChildren(GameObject root, int index)
		{
			if (root == null)
			{
				return null;
			}
			MeshRenderer[] renderers = root.GetComponentsInChildren<MeshRenderer>(true);
			if (renderers == null || renderers.Length <= index)
			{
				return null;
			}
			return renderers[index];
		}

		/// <summary>
		/// Takes the first two renderers under each handle as its green and white parts, which
		/// Update then gives the green and white copies. It runs every Update while SphereInst is
		/// set, so the renderers are re-read each frame, and detaching only acts while a handle
		/// still has a parent.
		/// </summary>
		private void SetupUpDownRenderers()
		{
			if (up != null)
			{
				MeshRenderer[] renderers = up.GetComponentsInChildren<MeshRenderer>(true);
				if (renderers != null)
				{
					if (renderers.Length > 0)
					{
						GreenUp = renderers[0];
					}
					if (renderers.Length > 1)
					{
						WhiteUp = renderers[1];
					}
				}
				if (up.transform.parent != null)
				{
					up.transform.SetParent(null);
				}
			}
			if (down != null)
			{
				MeshRenderer[] renderers = down.GetComponentsInChildren<MeshRenderer>(true);
				if (renderers != null)
				{
					if (renderers.Length > 0)
					{
						GreenDown = renderers[0];
					}
					if (renderers.Length > 1)
					{
						WhiteDown = renderers[1];
					}
				}
				if (down.transform.parent != null)
				{
					down.transform.SetParent(null);
				}
			}
		}

		 /// <summary>
		 /// Once LoadedRounds is at least m_numRounds long, slots 1 to m_numRounds-1 of the
		 /// reference and of main get the same round object as slot 0; with m_numRounds 4 that is
		 /// slots 1, 2 and 3. Nothing is copied while slot 0 is empty.
		 /// </summary>
		 void FixedUpdate()
        {
			if (refposWorld != null)
			{
				if (refposWorld.GetComponent<FVRFireArmMagazine>() != null)
				{
                    if (refposWorld.GetComponent<FVRFireArmMagazine>().LoadedRounds.Length >= refposWorld.GetComponent<FVRFireArmMagazine>().m_numRounds)
					{
						for (int i = 0; i < refposWorld.GetComponent<FVRFireArmMagazine>().m_numRounds; i++)
						{
							if (i > 0 && refposWorld.GetComponent<FVRFireArmMagazine>().LoadedRounds[0] != null)
							{
								refposWorld.GetComponent<FVRFireArmMagazine>().LoadedRounds[i] = refposWorld.GetComponent<FVRFireArmMagazine>().LoadedRounds[0];
							}
						}
				    }
				}
			}
			if (main.LoadedRounds.Length >= main.m_numRounds)
			{
				for (int i = 0; i < main.m_numRounds; i++)
				{
					if (i > 0 && main.LoadedRounds[0] != null)
					{
						main.LoadedRounds[i] = main.LoadedRounds[0];
					}
				}
			}
		}

		void Update()
		{
			// Runs every frame until a reference is bound, so a spawner ID registered later is
			// picked up on a later frame.
			if (refposWorld == null && main != null)
			{
				FindOrCreateRefWorld();
			}
			if (SphereInst != null)
			{
				// Handles are recreated whenever they are missing, so a destroyed handle is
				// rebuilt on the next Update.
				if (up == null)
				{
					up = Instantiate(SphereInst, uppos.transform.position, uppos.transform.rotation);
				}
				if (down == null)
				{
					down = Instantiate(SphereInst, downpos.transform.position, downpos.transform.rotation);
				}
				SetupUpDownRenderers();
				if (Shape == Type.Capsule)
				{
					if (up != null)
					{
						up.transform.localScale = new Vector3(refpos.transform.localPosition.z*20, refpos.transform.localPosition.z*20, refpos.transform.localPosition.z*20);
						up.transform.position = uppos.transform.position;
					}
					if (down != null)
					{
						up.transform.localScale = new Vector3(refpos.transform.localPosition.z*20, refpos.transform.localPosition.z*20, refpos.transform.localPosition.z*20);
						down.transform.position = downpos.transform.position;
					}
				}
			}
			// On the first frame this runs after SetupUpDownRenderers, so the handle renderers
			// already exist when the copy is assigned; a handle created later keeps the material
			// it came with.
			if (GreenMat == null)
			{
				GreenMat = new Material(GreenMatS);
				if (Green != null)
				{
					Green.material = GreenMat;
				}
				if (GreenUp != null)
				{
					GreenUp.material = GreenMat;
				}
				if (GreenDown != null)
				{
					GreenDown.material = GreenMat;
				}
			}
			if (WhiteMat == null)
			{
				WhiteMat = new Material(WhiteMatS);
				if (White != null)
				{
					White.material = WhiteMat;
				}
				if (WhiteUp != null)
				{
					WhiteUp.material = WhiteMat;
				}
				if (WhiteDown != null)
				{
					WhiteDown.material = WhiteMat;
				}
			}
			// At most one round is added to each magazine per frame, so a shortfall closes over
			// several frames. The reference is only topped up when refpos itself carries a
			// magazine component.
			if (refpos != null && refposWorld != null && refpos.GetComponent<FVRFireArmMagazine>() != null)
			{
				if (refposWorld.GetComponent<FVRFireArmMagazine>() != null && refposWorld.GetComponent<FVRFireArmMagazine>().LoadedRounds.Length < refposWorld.GetComponent<FVRFireArmMagazine>().m_numRounds)
				{
					refposWorld.GetComponent<FVRFireArmMagazine>().AddRound(FireArmRoundClass.FMJ, false, false);
				}
			}
			if (main != null)
			{
				if (main.LoadedRounds.Length < main.m_numRounds)
				{
					main.AddRound(FireArmRoundClass.FMJ, false, false);
				}
			}
			// From here on main, whole, refpos, col, grab, refposholder and refposholderout are
			// used without null checks and must be assigned.
			if (Shape == Type.Capsule)
			{
				// A refpos at (0, 0.05, 0.025) scales a capsule to (0.5, 1, 0.5); the cylinder
				// halves the y factor, so the same offset gives it (0.5, 0.5, 0.5).
				whole.transform.localScale = new Vector3(refpos.transform.localPosition.z*20, refpos.transform.localPosition.y*20, refpos.transform.localPosition.z*20);
				if (up != null)
				{
					up.transform.localScale = new Vector3(refpos.transform.localPosition.z*20, refpos.transform.localPosition.z*20, refpos.transform.localPosition.z*20);
					up.transform.position = uppos.transform.position;
				}
				if (down != null)
				{
					down.transform.localScale = new Vector3(refpos.transform.localPosition.z*20, refpos.transform.localPosition.z*20, refpos.transform.localPosition.z*20);
					down.transform.position = downpos.transform.position;
				}
			}
			if (Shape == Type.Cube)
			{
				whole.transform.localScale = new Vector3(refpos.transform.localPosition.x*20, refpos.transform.localPosition.y*20, refpos.transform.localPosition.z*20);
			}
			if (Shape == Type.Cylinder)
			{
				whole.transform.localScale = new Vector3(refpos.transform.localPosition.z*20, refpos.transform.localPosition.y*10, refpos.transform.localPosition.z*20);
			}
			if (Shape == Type.Sphere)
			{
				whole.transform.localScale = new Vector3(refpos.transform.localPosition.z*20, refpos.transform.localPosition.z*20, refpos.transform.localPosition.z*20);
			}
			// The shape's own collider is off while it is held. After release it stays on only
			// until cd decays below 1.
			if (main.m_isHeld)
			{
				col.enabled = false;
			}
			if (!main.m_isHeld)
			{
				if (cd >= 1f)
				{
					col.enabled = true;
				}
				if (cd < 1f)
				{
					col.enabled = false;
				}
			}
            refposholderout.transform.position = main.gameObject.transform.position;
            refposholderout.transform.rotation = main.gameObject.transform.rotation;
			// cd eases toward 5 when both hands grip with nothing held, or while main is held, and
			// toward 0 otherwise. Lerp with t = deltaTime closes that share of the gap each frame:
			// at 90 frames per second, cd rises from 0 past 1 in about 20 frames, and after
			// release falls from 5 below 1 in about 145 frames.
			if (GM.CurrentMovementManager.Hands[0].m_currentInteractable == null && GM.CurrentMovementManager.Hands[1].m_currentInteractable == null && GM.CurrentMovementManager.Hands[0].Input.GripPressed && GM.CurrentMovementManager.Hands[1].Input.GripPressed)
			{
				cd = Mathf.Lerp(cd, 5f, Time.deltaTime);
			}
			if (GM.CurrentMovementManager.Hands[0].m_currentInteractable != null || GM.CurrentMovementManager.Hands[1].m_currentInteractable != null || !GM.CurrentMovementManager.Hands[0].Input.GripPressed || !GM.CurrentMovementManager.Hands[1].Input.GripPressed)
			{
				if (main.m_isHeld)
				{
					cd = Mathf.Lerp(cd, 5f, Time.deltaTime);
				}
				if (!main.m_isHeld)
				{
					cd = Mathf.Lerp(cd, 0f, Time.deltaTime);
				}
			}
			// White fades in and green fades out as cd goes from 0 to 5; at cd 1 the white alpha
			// is 0.2 and the green alpha 0.8.
			WhiteMat.SetColor("_Color", Color.Lerp(new Color(1f, 1f, 1f, 0f), Color.white, cd / 5f));
			GreenMat.SetColor("_Color", Color.Lerp(Color.green, new Color(0f, 1f, 0f, 0f), cd / 5f));
			// At cd 1 or more, both interactables allow normal grabbing and main can be grabbed
			// from a distance. Below 1, any hold is broken every frame and both fall back to
			// simple interaction, so neither stays held.
			if (cd >= 1f)
			{
				main.IsSimpleInteract = false;
				grab.IsSimpleInteract = false;
				main.DistantGrabbable = true;
			}
			if (cd < 1f)
			{
				main.ForceBreakInteraction();
				main.IsSimpleInteract = true;
				main.DistantGrabbable = false;
				grab.ForceBreakInteraction();
				grab.IsSimpleInteract = true;
			}
			// Unless main and grab are both held, the reference is pinned to refpos so it travels
			// with the shape and keeps the stored size, and the holder's local rotation is reset.
			if (!main.m_isHeld || !grab.m_isHeld)
			{
				if (refposWorld != null)
				{
					refposWorld.transform.position = refpos.transform.position;
				}
				refposholder.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			}
			// While both are held, refpos first takes the reference's position from the previous
			// frame, and the reference then jumps to main's other hand, so the size trails that
			// hand by one frame. The collider is rebuilt from refpos with the same factors as
			// ApplyRefWorld.
			if (main.m_isHeld && grab.m_isHeld)
			{
				if (refposWorld != null)
				{
					refpos.transform.position = refposWorld.transform.position;
					refposWorld.transform.position = main.m_hand.OtherHand.gameObject.transform.position;
				}
				if (Shape == Type.Capsule)
				{
					if (up != null)
					{
						up.transform.position = uppos.transform.position;
					}
					if (down != null)
					{
						down.transform.position = downpos.transform.position;
					}
					// Turns the holder so its forward axis faces the other hand, keeping only its
					// local yaw.
					AxisLookAt(refposholder.transform, main.m_hand.OtherHand.gameObject.transform.position, Vector3.forward);
					if (main.gameObject.GetComponent<CapsuleCollider>() != null)
					{
						main.gameObject.GetComponent<CapsuleCollider>().radius = refpos.transform.localPosition.z;
						// The capsule height uses y*4 here and in ApplyRefWorld, matching the mesh's y*20.
						main.gameObject.GetComponent<CapsuleCollider>().height = refpos.transform.localPosition.y*4;
					}
				}
				if (Shape == Type.Cube)
				{
					refposholder.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
					if (main.gameObject.GetComponent<BoxCollider>() != null)
					{
						main.gameObject.GetComponent<BoxCollider>().size = new Vector3(refpos.transform.localPosition.x*2, refpos.transform.localPosition.y*2, refpos.transform.localPosition.z*2);
					}
				}
				if (Shape == Type.Cylinder)
				{
					AxisLookAt(refposholder.transform, main.m_hand.OtherHand.gameObject.transform.position, Vector3.forward);
					if (main.gameObject.GetComponent<CapsuleCollider>() != null)
					{
						main.gameObject.GetComponent<CapsuleCollider>().radius = refpos.transform.localPosition.z;
						main.gameObject.GetComponent<CapsuleCollider>().height = refpos.transform.localPosition.y*2;
					}
				}
				if (Shape == Type.Sphere)
				{
					// Unlike the capsule and cylinder, the sphere's holder keeps local pitch as
					// well as yaw.
					AxisLookAt2(refposholder.transform, main.m_hand.OtherHand.gameObject.transform.position, Vector3.forward);
					if (main.gameObject.GetComponent<SphereCollider>() != null)
					{
						main.gameObject.GetComponent<SphereCollider>().radius = refpos.transform.localPosition.z;
					}
				}
			}
		}

		/// <summary>
		/// Rotates tr_self by the shortest arc that brings directionAxis onto the direction to
		/// lookPos, pivoting about their cross product by the angle between them. It then zeroes
		/// the local x and z Euler angles, so only yaw remains.
		/// </summary>
		private void AxisLookAt(Transform tr_self, Vector3 lookPos, Vector3 directionAxis)
		{
			Quaternion rotation = tr_self.rotation;
			Vector3 lookDirection = (lookPos - tr_self.position).normalized;
			Vector3 axisDirection = tr_self.rotation * directionAxis;
			Vector3 pivotAxis = Vector3.Cross(axisDirection, lookDirection).normalized;
			float pivotAngle = Vector3.Angle(axisDirection, lookDirection);
			tr_self.rotation = Quaternion.AngleAxis(pivotAngle, pivotAxis) * rotation;
			tr_self.localEulerAngles = new Vector3(0f, tr_self.localEulerAngles.y, 0f);
		}

		/// <summary>
		/// Uses the same shortest-arc turn as AxisLookAt, but clears only local roll, keeping pitch
		/// and yaw.
		/// </summary>
		private void AxisLookAt2(Transform tr_self, Vector3 lookPos, Vector3 directionAxis)
		{
			Quaternion rotation = tr_self.rotation;
			Vector3 lookDirection = (lookPos - tr_self.position).normalized;
			Vector3 axisDirection = tr_self.rotation * directionAxis;
			Vector3 pivotAxis = Vector3.Cross(axisDirection, lookDirection).normalized;
			float pivotAngle = Vector3.Angle(axisDirection, lookDirection);
			tr_self.rotation = Quaternion.AngleAxis(pivotAngle, pivotAxis) * rotation;
			tr_self.localEulerAngles = new Vector3(tr_self.localEulerAngles.x, tr_self.localEulerAngles.y, 0f);
		}

		/// <summary>
		/// The handles and holder were unparented, so destroying this object does not destroy them;
		/// they must be removed here, with the material copies made for this shape.
		/// </summary>
		private void OnDestroy()
		{
			if (up != null)
			{
				UnityEngine.Object.Destroy(up);
			}
			if (down != null)
			{
				UnityEngine.Object.Destroy(down);
			}
			if (refposholderout != null)
			{
				UnityEngine.Object.Destroy(refposholderout);
			}
			// These are the per-instance copies made in Update, not the GreenMatS and WhiteMatS
			// templates.
			if (GreenMat != null)
			{
				UnityEngine.Object.Destroy(GreenMat);
			}
			if (WhiteMat != null)
			{
				UnityEngine.Object.Destroy(WhiteMat);
			}
		}
	}

}
