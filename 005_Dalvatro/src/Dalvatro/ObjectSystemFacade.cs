/*
 * Abstract Unity component that a procedure player drives to act on the 3D scene and its 2D media:
 * finding model GameObjects, setting transforms, visibility, animations and materials, running
 * video, PDF and panel content, moving the orbit camera, and creating or destroying scene objects
 * for commands. Subclasses implement the abstract members. The virtual members supply neutral
 * defaults (no-op, true, false, 1.0, null or zero), so a subclass overrides only what its platform
 * supports, such as VR grabbing, remote sync or AI messaging. Inspector fields hold player flags
 * and tolerances, and internal fields hold interaction, AR and procedure-start state that other
 * code in the assembly reads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Dorlenia;

namespace Dalvatro
{
	//ObjectSystemFacade is a class to interface instantiated 3D objects and procedure behavior. 
	public abstract class ObjectSystemFacade : MonoBehaviour
	{
		[Header("PLAYER behaviour parameters")]
        [Tooltip("Enable commands to be executed immediatly at the step selection, without waiting for Play mode")]
        public bool enableCommandsAtStepStart = false;

        [Tooltip("Starts the procedure from step 1 instead of 0, and prevent the user to select the step 0")]
        public bool skipStepZero = false;

		[Header("3D INTERACTION parameters")]
        [Tooltip("Absolute tolerance in position check, in meters")]
        public float positionTolerance = 0.05f;
        [Tooltip("Ratio of the lenght of translation used as position check tolerance for little movements")]
        public float moveToleranceRatio = 0.1f;
        [Tooltip("Tolerance in orientation check, in degree")]
        public float rotationTolerance = 5.0f;
        [Tooltip("Absolute tolerance for projection plane position, in meters")]
        public float prjectionPlaneTolerance = 0.05f;
        [Tooltip("Absolute tolerance on distance from grab point to rotation axis to enable the pivotal rotation, in meters")]
        public float VrPivotalRotationTolerance = 0.05f;

        /// <summary>
        /// Implementations resolve the model and mesh pair to a scene object and report its kind
        /// and transform label through the out parameters; meshByName is passed straight through to
        /// the implementation's lookup.
        /// </summary>
        public abstract GameObject GetGameObject(string modelGuid, string meshId, out ObjectType objectType, out TransformLabel label, bool meshByName);

        public abstract IEnumerable<GameObject> EnumerateModelGameobjects();

        /// <summary>
        /// Preloading is exposed as a BaseCoroutine so the caller decides when to run it; files
        /// loaded for an animation are released through FreePreloadedFiles with that same
        /// animation.
        /// </summary>
        public abstract BaseCoroutine GetPreloadFilesCoroutine(DorleniaAnimation anim, string language);

        public abstract void FreePreloadedFiles(DorleniaAnimation anim);

        public abstract void SetLocalPosition(ObjectID objectID, Vector3 position);

		public abstract void SetLocalRotation(ObjectID objectID, Quaternion rotation);

        public abstract void SetLocalScale(ObjectID objectID, Vector3 scale);

        public abstract void SetVisible(ObjectID objectID, bool visible);

        /// <summary>
        /// normalizedTime defaults to 0, so a call without it positions the clip at its start.
        /// </summary>
        public abstract void PlayModelAnimation(ObjectID objectID, string animationName, float normalizedTime = 0f);

		public abstract void StartPlayModelAnimation(ObjectID objectID, string animationName, bool gotoEndIfNotPlaying);

		public abstract float GetAnimDuration(ObjectID objectID, string animName);

        public abstract void SetPanelContent(string modelGuid, string fileName);

        public abstract void Play2DVideo(Show2DVideoCommand command, float playStart);

        public abstract void Hide2DVideo();

        public abstract bool IsVideoEnded(Show2DVideoCommand command);

        public abstract float GetVideoProgress(Show2DVideoCommand command);

        public abstract void SetVideoPauseStatus(bool paused);

        public abstract bool GetVideoPauseStatus();

        public abstract int GetPdfPage();

        public abstract void SetPdfPage(int page);

        /// <summary>
        /// With only cameraData given, the defaults request a non-immediate move that applies the
        /// new position and pauses the engine.
        /// </summary>
        public abstract void SetCamera(OrbitCameraData cameraData, bool immediate = false, bool applyNewPosition = true, bool pauseEngine = true);

        public abstract bool IsCameraMoving();

        public abstract void PreventCameraDrag(bool lockCamera = true);

        //material (base or color)
        public abstract bool SetMaterial(ObjectID objectID, string materialName, Color color);

        /// <summary>
        /// The out values are meaningful only when the call returns true, so callers test the
        /// result before using materialName or color.
        /// </summary>
        public abstract bool GetInitialMaterial(ObjectID objectID, out string materialName, out Color color);

        public abstract bool DoesMaterialRequireExternalFile(string materialName);

        public abstract ProcedureInfo GetProcedureInfo();

        public abstract void CreateSceneObject(BaseCommand command);
        public abstract void DestroySceneObject(BaseCommand command);

        public abstract void Hide2DElements();

		public virtual void ShowModels() {}

        /// <summary>
        /// Starts false; moveInteractionEnabled below only reads it, so move interactions are
        /// switched on or off through this field.
        /// </summary>
        internal bool interactionEnabled = false;
        internal bool AR_mode = false;
        /// <summary>
        /// Has no initializer here, so it stays 0 until code in the assembly assigns it.
        /// </summary>
        internal ulong timestampProcedureInit;

        internal bool moveInteractionEnabled { get => interactionEnabled; }

		public virtual void StartInteraction(MoveCommand command) {}
        public virtual void StopInteraction(ObjectID objectID, bool immediate) {}

        public virtual void InterruptAllInteractions () {}

        /// <summary>
        /// Defaults mean no wait is started after an interaction ends and the procedure may resume
        /// at once.
        /// </summary>
        public virtual bool BeginWaitAfterInteractionEnded() { return false; }
        public virtual bool CanResumeAfterInteractionEnded() { return true; }

        public abstract void FreeAll();
		
        /// <summary>
        /// Defaults report material assignment as already finished (true and full progress), so
        /// subclasses without asynchronous assignment need no override.
        /// </summary>
        public virtual bool IsMaterialAssignDone() { return true; }
        public virtual float GetMaterialAssignProgress () { return 1.0f; }

        /// <summary>
        /// Default returns null, so callers must handle a platform that offers no draggable
        /// support.
        /// </summary>
        public virtual DraggableObject AddDraggable(GameObject objToDrag) { return null; }

        /// <summary>
        /// Orientation is stored as a Vector3, not a Quaternion, alongside the name and position of
        /// a tracked item.
        /// </summary>
        public struct TrackedPosition
        {
            public string name;
            public Vector3 position;
            public Vector3 orientation;
        }
        /// <summary>
        /// Default returns null rather than an empty list, so callers must null-check before
        /// iterating.
        /// </summary>
        public virtual List<TrackedPosition> GetTrackedPosition () { return null; }

        public virtual bool IsObjectGrabbedInVR(GameObject obj) { return false; }

        public virtual Vector3 GetGrabbingHandPosition(GameObject obj) { return Vector3.zero; }

        public virtual int GetLocalPlayerActorID () { return 0; }

        /// <summary>
        /// Default interval is 0.1 seconds.
        /// </summary>
        public virtual float GetTransformUpdateTime(){return 0.1f;}

        public virtual void UpdateInteractionOnRemote(int uid, string payload) { }
        #region training
        /// <summary>
        /// Default is false, which pairs with the no-op InterruptProcedure.
        /// </summary>
        public virtual bool CanInterruptProcedure() { return false; }
        public virtual void InterruptProcedure() { }

        public virtual void SendMessageToAI(AIMessageCommand aIMessageCommand) { }
        public virtual void StopAIMessageResponse(AIMessageCommand aIMessageCommand) { }
        /// <summary>
        /// Default returns true, so code waiting on an AI response finds it complete immediately
        /// when no subclass overrides it.
        /// </summary>
        public virtual bool IsAIMessageResponseCompleted(AIMessageCommand aIMessageCommand) { return true; }
        #endregion
    }

}
