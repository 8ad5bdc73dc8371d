/*
 * Each frame, copies Targ's world position and rotation onto Obj, so Obj rides along with Targ
 * exactly.
 */
using FistVR;
using Sodalite.Api;
using UnityEngine;

public class SnapToPoint : MonoBehaviour
{
    public GameObject Obj;
    public GameObject Targ;

    private void Start()
    {
    }

    private void Update()
    {
        Obj.transform.position = Targ.transform.position;
        Obj.transform.rotation = Targ.transform.rotation;
    }
}
