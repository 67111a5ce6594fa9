/*
 * Holds an orbit camera's pose as pivot, distance, pitch and yaw, and every LateUpdate clamps
 * these values to their limits and writes the resulting rotation and position to the local
 * transform. In Navigate and Fixed modes the distance is forced to zero, so the camera stands on
 * the target. TopView looks straight down and uses topViewYaw instead of yaw.
 */
using UnityEngine;

namespace Dorlenia.Lib3D
{

	/// <summary>
	/// Keep current state of a Orbit camera, see <see cref="Dorlenia.Lib3D.OrbitCameraController"/> camera controller.
	/// </summary>
	[ExecuteInEditMode]
	[AddComponentMenu("Dorlenia/Lib3D/Camera/Orbit Cam Status")]
	public class OrbitCamStatus : MonoBehaviour
	{
		public enum Mode { Orbit, Navigate, Fixed, TopView }

		/// <summary>
		/// The enable in editor.
		/// </summary>
		[Tooltip("Enable camera parameters in editor mode.\nNote: if enabled override position & orientation of the Camera component.")]
		public bool enableInEditor = true;

		/// <summary>
		/// The mode.
		/// </summary>
		public Mode mode;

		#region Target position
		/// <summary>
		/// current Target point position
		/// </summary>
		[Header("Position")]
		[Tooltip("current Target point position")] // or pivot
		public Vector3 targetPos;

		/// <summary>
		/// the distance. current Distance from Target
		/// </summary> 
		[Tooltip("current Distance from Target")]
		public float distance = 30f;
		[Tooltip("min distance for interactive camera move")]
		public float minDistance = 1f;
		[Tooltip("min distance for reset cam & auto bounds position")]
		public float minResetDistance = 1f;

		public float maxDistance = 100f;

		/// <summary>
		/// current Pitch angle (vertical angle, around X axis)
		/// </summary>
		[Space]
		[Tooltip("current Pitch angle (vertical angle, around X axis)")]
		public float pitch = 30f;
		public float minPitch = -30f;
		public float maxPitch = 80f;

		[Space]
		/// <summary>
		/// the yaw. current Yaw angle (horizontal angle, around Y axis)
		/// </summary>
		[Tooltip("current Yaw angle (horizontal angle, around Y axis)")]
		public float yaw = 180f;
		public float minYaw = -180f;
		public float maxYaw = 180f;

		[Tooltip("fixed Yaw (horizontal angle) used when in Top View mode.")]
		public float topViewYaw = 0f;

		#endregion

		public Mode GetMode() { return mode; }

		/// <summary>
		/// Modes where the camera stands on the target point rather than behind it.
		/// </summary>
		protected bool isZeroDistMode(Mode m)
		{
			return (m == Mode.Navigate) || (m == Mode.Fixed);
		}

		public static Quaternion CalcRotationFromAngles(Mode mode, float pitch, float yaw)
		{
			switch (mode)
			{
				case Mode.Orbit:
					return Quaternion.Euler(pitch, yaw, 0);
				case Mode.Navigate:
					return Quaternion.Euler(pitch, yaw, 0);
				case Mode.Fixed:
					return Quaternion.Euler(pitch, yaw, 0);
				case Mode.TopView:
					// Pitch is ignored here; 90 looks straight down.
					return Quaternion.Euler(90, yaw, 0);
				default:
					return Quaternion.identity;
			}
		}

		protected Quaternion CalcRotation(Mode mode)
		{
			if (mode == Mode.TopView)
			{
				return CalcRotationFromAngles(mode, pitch, topViewYaw);
			}
			else
				return CalcRotationFromAngles(mode, pitch, yaw);
		}

		protected Vector3 CalcPosition(Vector3 target, Quaternion rotation, Vector3 vectDistance)
		{
			// Tests the component's own mode, not a mode passed in.
			if (isZeroDistMode(this.mode))
				return target;
			else
				return target - rotation * vectDistance;
		}

		/// <summary>
		/// Copies only the limits; the current angles, distance, pivot and topViewYaw stay
		/// unchanged.
		/// </summary>
		protected void SetRangesFrom(OrbitCamStatus otherCam)
		{
			minYaw = otherCam.minYaw;
			maxYaw = otherCam.maxYaw;
			minPitch = otherCam.minPitch;
			maxPitch = otherCam.maxPitch;
			minDistance = otherCam.minDistance;
			maxDistance = otherCam.maxDistance;
			minResetDistance = otherCam.minResetDistance;
		}

		public virtual void LateUpdate()
		{
			// Forcing zero discards the stored distance, so switching back to Orbit starts from
			// minDistance after the clamp.
			if (isZeroDistMode(mode))
				distance = 0f;
			else
				distance = Mathf.Clamp(distance, minDistance, maxDistance);
			Vector3 vectDistance = new Vector3(0, 0, distance);
			// Angles are limited every frame, so values set from outside are pulled into range
			// before use.
			yaw = MathUtility.ClampAngle(yaw, minYaw, maxYaw);
			pitch = MathUtility.ClampAngle(pitch, minPitch, maxPitch);
			{
				Quaternion rotation = CalcRotation(mode);
				Vector3 position = CalcPosition(targetPos, rotation, vectDistance);

				this.transform.localRotation = rotation;
				this.transform.localPosition = position;
			}
		}

		private void OnDrawGizmos()
		{
			// A translucent green sphere of radius 1 marks the camera position in the scene view.
			Gizmos.color = new Color(0, 1f, 0f, 0.1f);
			Gizmos.DrawSphere(this.transform.position, 1f);
		}

	}
}
