using UnityEngine;

public static class Vector3Extensions
    {

        /// <summary>
        /// Reads x as the radius, y as the polar angle and z as the elevation, with angles in
        /// degrees. For example, (1, 0, 90) gives about (0, 1, 0).
        /// </summary>
        public static Vector3 SphericalToCartesian(this Vector3 spherical)
        {
            return SphericalToCartesian(spherical.x, spherical.y, spherical.z);
        }

        private static Vector3 SphericalToCartesian(float radius, float polarAngles, float elevationAngles)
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

    }
