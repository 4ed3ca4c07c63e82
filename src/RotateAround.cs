using UnityEngine;

public class RotateAround : MonoBehaviour
{
    [SerializeField]
    public Spherical sphericalPosition;
    [SerializeField]
    private Vector3 speed = new Vector3(0, 0, 1);
    private void Update()
    {
        // speed holds per-second changes: x for radius, y for polar angle and z for elevation. The
        // angles are in degrees.
        sphericalPosition += speed * Time.deltaTime;
        // Sets the world position around the world origin, not an offset from a parent.
        transform.position = sphericalPosition.ToCartesian();
    }
}
[System.Serializable]
public struct Spherical
{
    [SerializeField]
    public float radius;
    [SerializeField]
    public float polarAngles; //AKA azimuth
    [SerializeField]
    public float elevationAngles;

    public Spherical(float r, float p, float a)
    {
        radius = r;
        polarAngles = p;
        elevationAngles = a;
    }

    /// <summary>
    /// Angles are in degrees, and elevation is measured from the horizontal plane with y up. For
    /// example, radius 2, polar 90, elevation 0 gives (0, 0, 2).
    /// </summary>
    public Vector3 ToCartesian()
    {
        // based on https://en.wikipedia.org/wiki/Spherical_coordinate_system , link is for ISO convention
        float polarAnglesR = polarAngles / 180f * Mathf.PI;
        float elevationAnglesR = elevationAngles / 180f * Mathf.PI;

        float xCenter = radius * Mathf.Cos(elevationAnglesR);
        Vector3 res = Vector3.zero;
        res.x = xCenter * Mathf.Cos(polarAnglesR);
        res.y = radius * Mathf.Sin(elevationAnglesR);
        res.z = xCenter * Mathf.Sin(polarAnglesR);

        return res;

    }

    public static Spherical operator +(Spherical sph, Vector3 vec)
    {
        return new Spherical(sph.radius + vec.x, sph.polarAngles + vec.y, sph.elevationAngles + vec.z);
    }

}
