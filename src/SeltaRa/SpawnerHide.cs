/*
 * Each frame, finds an ItemSpawnerV2 if none is assigned and sets its object's local scale to
 * zero.
 */
using UnityEngine;
using FistVR;

namespace SeltaRa
{
    public class SpawnerHide : MonoBehaviour
    {
        public ItemSpawnerV2 spawner;

        void Update()
        {
            if (spawner == null)
            {
                // This search repeats every frame until one is found.
                spawner = FindObjectOfType<ItemSpawnerV2>();
            }
            if (spawner != null)
            {
                spawner.gameObject.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
            }
        }
    }
}
