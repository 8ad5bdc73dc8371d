/*
 * Collapses duplicate red markers. Each enabled marker waits 0.25 s at yaw 90, then either moves
 * onto an already settled marker and destroys itself, or settles as root at yaw 0, the heading
 * FlagPostPlugin's anchor check requires.
 */
using BepInEx;
using FistVR;
using Sodalite.Api;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SeltaRa
{
    public class FlagPostRed : MonoBehaviour
    {
        public FlagPostRed OtherAnchor;//public to reference other anchor
        public bool isRoot = false;//for loop breaking check.
        /// <summary>
        /// Settle timer in seconds; OnDisable restores it to 0.25, so every reactivation waits
        /// again before settling.
        /// </summary>
        public float cd = 0.25f;

        private void FixedUpdate()
        {
            if(isRoot == true)
            {
                gameObject.transform.eulerAngles = new Vector3(0, 0, 0);
            }
            if(isRoot == false)
            {
                gameObject.transform.eulerAngles = new Vector3(0, 90, 0);
            }
            if(cd >0)
            {
                cd -= Time.deltaTime;
            }
            if(cd <= 0)
            {
                cd = 0;
                // Only a copy that has not settled looks for a settled survivor, so one always stays.
                if(OtherAnchor == null && isRoot == false)
                {
                    FlagPostRed[] array = FindObjectsOfType<FlagPostRed>();
                    if(array.Length > 0)
                    {
                        for(int i = 0;i < array.Length;i++)
                        {
                            if(array[i] != this && array[i].isRoot == true)
                            {
                                OtherAnchor = array[i];//Populate it with the found Anchor.
                            }
                        }
                    }
                }
                if(OtherAnchor != null)
                {
                    gameObject.transform.position = OtherAnchor.gameObject.transform.position;
                    Destroy(gameObject);//Kill.
                }
                // Reached even when Destroy was called, because Destroy takes effect at frame end;
                // a surviving copy becomes root and holds yaw 0 from the next step.
                isRoot = true;
            }
        }
        private void OnDisable()
        {
            isRoot = false;
            cd = 0.25f;
        }
    }
}
