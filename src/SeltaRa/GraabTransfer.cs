/*
 * Each frame, col is enabled only while targ is held; once targ is not held, grab's interaction is
 * force-broken and col disabled, so grab cannot stay held without targ.
 */
using UnityEngine;
using FistVR;
using BepInEx;
using UnityEngine.SceneManagement;
using Anvil;
using UnityEngine.UI;

namespace SeltaRa
{
    public class GraabTransfer : MonoBehaviour
    {
        public FVRInteractiveObject grab;
        public FVRInteractiveObject targ;
        public Collider col;

        private void Update()
        {
            if(targ.m_isHeld == false)
            {
                grab.ForceBreakInteraction();
                col.enabled = false;
            }
           if (targ.m_isHeld == true)
            {
                col.enabled = true;
            }
        }
    }
}
