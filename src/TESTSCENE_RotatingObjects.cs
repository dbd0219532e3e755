/*
 * Orbits this object around RotatingPoint on the world up axis at Speed degrees per second, e.g.
 * 1.5 degrees a frame for 90 at 60 fps.
 */
using UnityEngine;

public class TESTSCENE_RotatingObjects : MonoBehaviour
{
    public Transform RotatingPoint;
    public float Speed;

    void Start()
    {

    }

    void Update()
    {
        //get angle
        float angle = Time.deltaTime * Speed;

        //orbit
        transform.RotateAround(RotatingPoint.position, Vector3.up, angle);
    }
}
