/*
 * Object system for 2D procedures, where there are no scene models: every lookup and query returns
 * a neutral value (null, zero, false or an empty default) and every setter does nothing. Callers
 * therefore get no game object or object type for any mesh, no preload coroutine, a stopped camera
 * and no materials. The one positive answer is DoesMaterialRequireExternalFile, which always
 * returns true.
 */
using FrameS;
using System.Collections.Generic;
using UnityEngine;
using Dorlenia;
using Dorlenia.HTTP;

namespace Dalvatro
{
	public class ObjectSystemDalvatro2D : ObjectSystemDalvatroAbstract
	{
		/// <summary>
		/// Both out values are set to their empty defaults before returning null, so callers always
		/// receive ObjectType.None and a null label.
		/// </summary>
		public override GameObject GetGameObject(string modelGuid, string meshId, out ObjectType objectType, out TransformLabel label, bool meshByName)
		{
			label = null;
			objectType = ObjectType.None;

			return null;
		}

		public override IEnumerable<GameObject> EnumerateModelGameobjects()
		{
			// Yields a single null element rather than an empty sequence, so a caller's loop body
			// runs once with null.
			yield return null;
		}

		public override BaseCoroutine GetPreloadFilesCoroutine(DorleniaAnimation anim, string language)
		{
			return null;
		}

		public override void FreePreloadedFiles(DorleniaAnimation anim)
		{
		}

		public override void SetLocalPosition(ObjectID objectID, Vector3 position)
		{
		}

		public override void SetLocalRotation(ObjectID objectID, Quaternion rotation)
		{
		}

		public override void SetLocalScale(ObjectID objectID, Vector3 scale)
		{
		}

		public override void SetVisible(ObjectID objectID, bool visible)
		{
		}

		public override void PlayModelAnimation(ObjectID objectID, string animationName, float time = 0)
		{
		}

		public override void StartPlayModelAnimation(ObjectID objectID, string animationName, bool gotoEndIfNotPlaying)
		{
		}

		public override float GetAnimDuration(ObjectID objectID, string animName)
		{
			return 0;
		}

		public override void SetPanelContent(string panelUid, string fileName)
		{
		}

		public override void SetCamera(OrbitCameraData cameraData, bool immediate = false, bool applyNewPosition = true, bool pauseEngine = true)
		{
		}

		public override bool IsCameraMoving()
		{
			return false;
		}

		public override void PreventCameraDrag(bool lockCamera = true)
		{
		}

		public override bool SetMaterial(ObjectID objectID, string materialName, Color color)
		{
			return false;
		}

		public override bool GetInitialMaterial(ObjectID objectID, out string materialName, out Color color)
		{
			materialName = null;
			color = Color.white;

			return false;
		}

		public override bool DoesMaterialRequireExternalFile(string materialName)
		{
			return true;
		}
	}
}
