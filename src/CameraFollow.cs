/*
 * A MonoBehaviour holding two public float settings, distance and lerpspeed, and no methods.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour {
    public float distance = 9.0f;
    public float lerpspeed = 1.0f;
}
