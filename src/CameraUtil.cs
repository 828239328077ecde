/*
 * Sets up and measures a perspective camera so that a design resolution maps to world units on the
 * z = 0 plane, and projects points onto planes of constant z.
 */
using System;
using UnityEngine;

namespace Quavinix
{
    public static class CameraUtil
    {
        [Serializable]
        public class DesignParameters
        {
            public int PPU = 128;
            public int DesignHeight = 1536;
            public float FovDegrees = 60.0f;
            public float NearPlane = 0.3f;
            public float FarPlane = 1000.0f;
            public float OrthoNearPlane = 0.3f;
            public float OrthoFarPlane = 1000.0f;
        }

        public static void ApplyPerspective(Camera camera, DesignParameters design)
        {
            float halfheight = design.DesignHeight / (float)design.PPU * 0.5f;
            float halffov = Mathf.Deg2Rad * design.FovDegrees / 2.0f;
            // Places the camera so the view height at z = 0 is DesignHeight / PPU units: 1536 /
            // 128 = 12 units, half of that is 6, and with a 60° FOV the distance is 6 / tan 30° ≈
            // 10.39.
            float distance = halfheight / (float)Math.Tan(halffov);

            camera.transform.position = new Vector3(0, 0, -distance);
            camera.transform.eulerAngles = Vector3.zero;
            camera.orthographic = false;
            camera.fieldOfView = design.FovDegrees;
            camera.nearClipPlane = design.NearPlane;
            camera.farClipPlane = design.FarPlane;
        }

        public static float CameraHeightInUnits(Camera camera)
        {
            var halffov = Mathf.Deg2Rad * camera.fieldOfView / 2.0f;
            // Sign of the z matter here... so make sure you always have the distance increase down the negative axis
            return Math.Abs((float)Math.Tan(halffov) * camera.transform.position.z) * 2;
        }

        public static float CameraWidthInUnits(Camera camera)
        {
            return CameraHeightInUnits(camera) * camera.pixelWidth / camera.pixelHeight;
        }

        public static float PixelPerUnit(Camera camera)
        {
            // A 768-pixel-high view over 12 units gives 64 pixels per unit.
            return camera.pixelHeight / CameraHeightInUnits(camera);
        }

        public static Vector3 CameraRayCastOntoZPlane(Camera camera, Vector3 worldPoint, float planeZ)
        {
            Vector3 dir = worldPoint - camera.transform.position;
            float height = planeZ - camera.transform.position.z;
            // Similar triangles scale the direction until it reaches planeZ; x and y are offsets
            // from the camera, which equal world coordinates when it sits at x = y = 0 as
            // ApplyPerspective places it, and a dir.z of zero gives infinity or NaN.
            float find_x = height * (dir.x / dir.z);
            float find_y = height * (dir.y / dir.z);
            return new Vector3(find_x, find_y, planeZ);
        }
    }
}
