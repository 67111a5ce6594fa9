/*
 * Plain data holders for camera state: an orbit pivot, rotation and distance, or a position and
 * rotation.
 */
using UnityEngine;

namespace Dalvatro
{
	public class OrbitCameraData
	{
		public Vector3 pivot;
        public Vector3 rotation;
        public float distance;
    }

    public class CameraData
    {
        public Vector3 position;
        public Vector3 rotation;
    }
}
