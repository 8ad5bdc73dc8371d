// Stand-in for Unity's colliders and raycasts: the engine can't be had here. Raycast hits the enabled
// BoxColliders on active GameObjects whose layer is in the mask.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1f, 1f, 1f);
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool found = false;
            direction = direction.normalized;
            // Only BoxColliders are tested; Unity's Raycast also hits sphere, capsule and other
            // colliders.
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (!box.enabled || (layerMask & (1 << box.gameObject.layer)) == 0)
                {
                    continue;
                }
                // In the box's space the ray stays a line, and its parameter still counts world metres.
                Vector3 start = box.transform.InverseTransformPoint(origin);
                Vector3 step = box.transform.InverseTransformPoint(origin + direction) - start;
                // An origin inside a box keeps near at 0, a hit at distance 0; Unity reports no
                // collider containing the origin.
                float near = 0f;
                float far = maxDistance;
                for (int axis = 0; axis < 3 && near <= far; axis++)
                {
                    float half = box.size[axis] / 2f;
                    if (Math.Abs(step[axis]) < 1e-9f)
                    {
                        far = Math.Abs(start[axis]) > half ? -1f : far;
                        continue;
                    }
                    float t1 = (-half - start[axis]) / step[axis];
                    float t2 = (half - start[axis]) / step[axis];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far && (!found || near < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { point = origin + direction * near, distance = near };
                }
            }
            return found;
        }
    }
}
