/*
 * Implements the Dalvatro object system: it turns model and panel identifiers into scene
 * GameObjects, then applies transforms, visibility, animations, materials, AI messages, camera
 * moves and drag interactions through the ObjectID values it is given. GetGameObject does the
 * lookup, and the object type it sets drives later branches, since SetLocalScale and the material
 * methods depend on ObjectType. Most methods keep no state of their own and instead read shared
 * singletons such as ManagersHUB, StatusHolder, ProcedureManager and UserManager, so those must be
 * set up before the methods are called. Preloading builds a serial coroutine of downloads or
 * decryptions. Interrupting a procedure either asks for a reason and saves the checklist, or
 * discards the local status.
 */
using UnityEngine;
using Dorlenia;
using Dorlenia.Lib3D;

namespace Dalvatro
{
    /// <summary>
    /// Scene-side object system that adds 3D lookup, camera and interaction handling to the 2D
    /// media handling inherited from the abstract base.
    /// </summary>
    public class ObjectSystemDalvatro : ObjectSystemDalvatroAbstract
    {
        /// <summary>
        /// Culling mask given to the orbit camera when models are shown; ~0 sets every bit, so by
        /// default all layers are rendered.
        /// </summary>
        [SerializeField] LayerMask showModelsCameraMask = ~0;
        /// <summary>
        /// Orbit camera used by ShowModels, SetCamera, IsCameraMoving and PreventCameraDrag; each
        /// checks it for null first, so leaving it unassigned makes them do nothing.
        /// </summary>
        [SerializeField, Header("Camera")] GestureOrbitCam orbitCam = default;

        public override void ShowModels()
        {
            // Base behaviour runs first, and only then is the mask written to the Camera component
            // on the orbit camera's GameObject.
            base.ShowModels();

            if (orbitCam != null)
            {
                orbitCam.GetComponent<Camera>().cullingMask = showModelsCameraMask;
            }
        }

        /// <summary>
        /// Resolves an identifier pair to a scene object. A numeric modelGuid is tried as a model
        /// first, by mesh name or by numeric transform id depending on meshByName. If no label is
        /// found, or modelGuid is not numeric, the same string is matched against the GUIDs of 3D
        /// multimedia panels. Example: modelGuid "12" with meshIdString "abc" and meshByName false
        /// fails the second parse, so no label is found and the panel list is searched for GUID
        /// "12".
        /// </summary>
        public override GameObject GetGameObject(string modelGuid, string meshIdString, out ObjectType objectType, out TransformLabel label, bool meshByName)
        {
            // label is non-null only when a model match is returned; panel results and not-found
            // results leave it null.
            label = null;

            if (string.IsNullOrEmpty(modelGuid))
            {
                objectType = ObjectType.None;
                return null;
            }

            // Only integer GUIDs can name models; any other string skips straight to the panel
            // search.
            if (int.TryParse(modelGuid, out int modelGuidInt))
            {
                if (meshByName)
                {
                    label = TransformLabel.FindObjectFromMeshName(modelGuidInt, meshIdString);
                }
                else if (int.TryParse(meshIdString, out int idTransform))
                {
                    label = TransformLabel.FindObjectFromTransformId(modelGuidInt, idTransform);
                }

                if (label != null)
                {
                    objectType = ObjectType.Model;
                    return label.fastGameObject;
                }
            }

            // Exact string comparison against each panel GUID; Find returns the first match, so
            // duplicate GUIDs resolve to the earliest entry in the list.
            var multimedia3D = SingleAccessPoint<FrameS.MultimediaManager>.instance.multimedia3DList.Find(x => x.GUID == modelGuid);

            if (multimedia3D != null)
            {
                objectType = ObjectType.Panel;
                return multimedia3D.fastGameObject;
            }

            objectType = ObjectType.None;
            return null;
        }

        /// <summary>
        /// Lazily yields the GameObject of each entry in the models manager's list and skips
        /// entries whose GameObject compares as null, which in Unity includes destroyed objects.
        /// Because this is an iterator, the list is only read when enumeration begins.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<GameObject> EnumerateModelGameobjects()
        {
            var models = ManagersHUB.instance.modelsMan.naveAttiva;

            foreach (var model in models)
            {
                if (model.gameObject != null)
                {
                    yield return model.gameObject;
                }
            }
        }

        /// <summary>
        /// Builds a SerialCoroutine of the work needed before an animation plays, and returns null
        /// when there is none, so callers must handle a null result. A language switch adds a
        /// download when online, or a decryption of that language's media when offline. Encryption
        /// also adds decryption of the animation's 2D media. Example: offline, same language,
        /// encryption on and three used 2D medias gives one decrypt child weighted 3.
        /// </summary>
        public override BaseCoroutine GetPreloadFilesCoroutine(DorleniaAnimation anim, string language)
        {
            bool hasUsedMedias = anim.used2DMedias != null && anim.used2DMedias.Count > 0;
            ProcedureInfo procedureInfo = LazyCreateSingleton<StatusHolder>.instance.selectedProcedure;
            var coroutine = new SerialCoroutine();

            // A blank language, or one equal to the animation's own language, needs no language
            // media step.
            if (!string.IsNullOrWhiteSpace(language) && language != anim.language)
            {
                if (!LazyCreateSingleton<FrameS.UserManager>.instance.offlineMode)
                {
                    coroutine.AddChildCoroutine(new ProcedureLanguageMediaDownloader(procedureInfo, procedureInfo.checklistVersion, language));
                }
                else
                {
                    // Offline, nothing can be fetched, so only the media list returned for the
                    // language is decrypted; a null list adds no child.
                    var mediaToDecrypt = ProcedureLanguageMediaDownloader.GetMediaToDecryptForLanguage(procedureInfo, language);

                    if (mediaToDecrypt != null)
                    {
                        coroutine.AddChildCoroutine(new DecryptMultiFileCoroutine(mediaToDecrypt).SetWeight(mediaToDecrypt.Count));
                    }
                }
            }

            if (hasUsedMedias && ConfigurationManager.useEncryption)
            {
                coroutine.AddChildCoroutine(new DecryptMultiFileCoroutine(anim.used2DMedias).SetWeight(anim.used2DMedias.Count));
            }

            // No children means nothing needs preloading, which is reported as null instead of an
            // empty coroutine.
            if (coroutine.GetChildNumber() == 0)
            {
                return null;
            }

            return coroutine;
        }

        public override void FreePreloadedFiles(DorleniaAnimation anim)
        {
            // In ARP there is no duplicated existing media to free
        }

        /// <summary>
        /// Position and rotation are written straight to the local transform for every object type,
        /// unlike scale, which depends on the type.
        /// </summary>
        public override void SetLocalPosition(ObjectID objectID, Vector3 position) =>
            objectID.gameObject.transform.localPosition = position;

        public override void SetLocalRotation(ObjectID objectID, Quaternion rotation) =>
            objectID.gameObject.transform.localRotation = rotation;

        /// <summary>
        /// Models that carry an AiPanel3D are scaled relative to the originalLocalScale stored on
        /// their TransformLabel, so scale acts as a per-axis multiplier. Other models and panels
        /// take scale as the absolute local scale. Example: original (2,2,2) with scale (0.5,1,1)
        /// gives (1,2,2). An AiPanel3D model without a TransformLabel is left unchanged, and any
        /// other object type only logs an error.
        /// </summary>
        public override void SetLocalScale(ObjectID objectID, Vector3 scale)
        {
            switch (objectID.objectType)
            {
                case ObjectType.Model:
                    if (objectID.gameObject.GetComponent<FrameS.AiPanel3D>())
                    {
                        var label = objectID.gameObject.GetComponent<TransformLabel>();

                        if (label != null)
                        {
                            objectID.gameObject.transform.localScale = new Vector3(
                                label.originalLocalScale.x * scale.x,
                                label.originalLocalScale.y * scale.y,
                                label.originalLocalScale.z * scale.z);
                        }
                    }
                    else
                    {
                        objectID.gameObject.transform.localScale = scale;
                    }

                    break;
                case ObjectType.Panel:
                    objectID.gameObject.transform.localScale = scale;
                    break;
                default:
                    Debug.LogError("unimplemented object type: " + objectID.objectType);
                    break;
            }
        }

        /// <summary>
        /// Skips null objects, and objects already in the requested active state, so SetActive is
        /// only called when the state actually changes.
        /// </summary>
        public override void SetVisible(ObjectID objectID, bool visible)
        {
            if (objectID?.gameObject == null)
                return;

            if (objectID.gameObject.activeSelf == visible)
                return;

            objectID.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Looks up the AI assistant keyed by the object's long model GUID. Returns null when the
        /// object, its GameObject or the AI manager is missing, and the three AI methods below
        /// treat that as nothing to do.
        /// </summary>
        private FrameS.AbstractAiHelper GetAiAssistantFromObjectID(ObjectID objectID)
        {
            if (objectID?.gameObject != null && ManagersHUB.instance.aiManager != null)
            {
                return ManagersHUB.instance.aiManager.GetAssistant(objectID.modelGuidLong);
            }

            return null;
        }

        public override void SendMessageToAI(AIMessageCommand aIMessageCommand)
        {
            var assistant = GetAiAssistantFromObjectID(aIMessageCommand.objectID);

            if (assistant != null)
            {
                assistant.ShareQuestion(aIMessageCommand.message, false, true, aIMessageCommand.showQuestion);
            }
        }

        public override void StopAIMessageResponse(AIMessageCommand aIMessageCommand)
        {
            var assistant = GetAiAssistantFromObjectID(aIMessageCommand.objectID);

            if (assistant != null)
            {
                assistant.StopMessage();
            }
        }

        /// <summary>
        /// Reports completed unless an assistant exists and is still waiting for its answer, so a
        /// missing assistant counts as completed.
        /// </summary>
        public override bool IsAIMessageResponseCompleted(AIMessageCommand aIMessageCommand)
        {
            var assistant = GetAiAssistantFromObjectID(aIMessageCommand.objectID);

            if (assistant != null && assistant.StillWaitingAnswerCompletion())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Seeks the named clip to a normalized time, 0 by default, on the object's
        /// BaseAnimationPlayer; a blank name stops all clips instead. Objects without a player are
        /// ignored.
        /// </summary>
        public override void PlayModelAnimation(ObjectID objectID, string animationName, float time = 0f)
        {
            if (objectID?.gameObject == null)
                return;

            var animPlayer = objectID.gameObject.GetComponent<BaseAnimationPlayer>();

            if (animPlayer == null)
                return;

            if (string.IsNullOrWhiteSpace(animationName))
            {
                animPlayer.StopAllClip();
            }
            else
            {
                animPlayer.GotoNormalizedTime(animationName, time);
            }
        }

        /// <summary>
        /// Starts the named clip unless it is already playing. With gotoEndIfNotPlaying, a clip
        /// that is not playing jumps to its end (normalized time 1), unless the player's current
        /// clip is a looping one, in which case the named clip is played instead. A blank name
        /// stops all clips.
        /// </summary>
        public override void StartPlayModelAnimation(ObjectID objectID, string animationName, bool gotoEndIfNotPlaying)
        {
            if (objectID?.gameObject == null)
                return;

            var animPlayer = objectID.gameObject.GetComponent<BaseAnimationPlayer>();

            if (animPlayer == null)
                return;

            if (string.IsNullOrWhiteSpace(animationName))
            {
                animPlayer.StopAllClip();
            }
            else if (gotoEndIfNotPlaying)
            {
                if (!animPlayer.IsClipPlaying(animationName))
                {
                    int playIndex = animPlayer.GetCurrentAnimClipIndex();
                    // An index of -1 means there is no current clip, which leads to the
                    // jump-to-end branch.
                    if (playIndex != -1 && animPlayer.allClipList[playIndex].loop)
                    {
                        animPlayer.PlayClip(animationName);
                    }
                    else
                    {
                        animPlayer.GotoNormalizedTime(animationName, 1f);
                    }
                }
            }
            else
            {
                if (!animPlayer.IsClipPlaying(animationName))
                {
                    animPlayer.PlayClip(animationName);
                }
            }
        }

        /// <summary>
        /// Returns 0 when the object has no BaseAnimationPlayer; otherwise the player supplies the
        /// duration for the given clip name.
        /// </summary>
        public override float GetAnimDuration(ObjectID objectID, string animName)
        {
            var animPlayer = objectID.gameObject.GetComponent<BaseAnimationPlayer>();

            if (animPlayer != null)
            {
                return animPlayer.GetClipDuration(animName);
            }

            return 0f;
        }

        /// <summary>
        /// Panels are found by exact GUID match, as in GetGameObject; a missing panel is only
        /// logged as a warning.
        /// </summary>
        public override void SetPanelContent(string modelGuid, string fileName)
        {
            var multimedia3D = SingleAccessPoint<FrameS.MultimediaManager>.instance.multimedia3DList.Find(x => x.GUID == modelGuid);

            if (multimedia3D != null)
            {
                multimedia3D.TranslateMedia(fileName);
            }
            else
            {
                Debug.LogWarning("panel with guid " + modelGuid + " not found while translating PANEL_3D " + fileName);
            }
        }

        /// <summary>
        /// Moves the orbit camera to the pivot, rotation and distance in cameraData, immediately or
        /// not as requested. Nothing happens when applyNewPosition is false, cameraData is null or
        /// no camera is assigned; pauseEngine is not read here.
        /// </summary>
        public override void SetCamera(OrbitCameraData cameraData, bool immediate = false, bool applyNewPosition = true, bool pauseEngine = true)
        {
            if (orbitCam != null && applyNewPosition && cameraData != null)
            {
                orbitCam.SetCameraPos(cameraData.pivot, cameraData.rotation, cameraData.distance, immediate);
            }
        }

        public override bool IsCameraMoving()
        {
            return orbitCam != null && orbitCam.isMoving;
        }

        /// <summary>
        /// Sets a static flag on GestureOrbitCam, so it applies to every orbit camera and not only
        /// to orbitCam; the null check only decides whether the flag is written at all.
        /// </summary>
        public override void PreventCameraDrag(bool lockCamera = true)
        {
            if (orbitCam != null)
            {
                GestureOrbitCam.lockAnyCameraDrag = lockCamera;
            }
        }

        /// <summary>
        /// Only model objects take materials. The request is packed with the object's long GUID,
        /// mesh id and submesh index, and it is assigned only when the material manager reports it
        /// is not already assigned, which avoids a repeat assignment.
        /// </summary>
        public override bool SetMaterial(ObjectID objectID, string materialName, Color color)
        {
            if (objectID.objectType != ObjectType.Model)
                return false;

            var matMan = ManagersHUB.instance.matMan;

            if (matMan == null)
                return false;

            var matData = new SharedMaterialStatus.NetworkableMatData
            {
                matName = materialName,
                col = color,
                idObj = objectID.modelGuidLong,
                idTransform = objectID.meshIdInt,
                sharedMatIdx = objectID.submeshId,
            };

            if (!matMan.CheckAssignedMatNoRecurse(matData, objectID.gameObject))
            {
                matMan.AssignMatNoRecurse(matData, objectID.gameObject);
            }

            return false;
        }

        /// <summary>
        /// Outputs default to null and white, and callers get these when the object is not a model.
        /// For models, the shared material status supplies the original material of the given mesh
        /// and submesh.
        /// </summary>
        public override bool GetInitialMaterial(ObjectID objectID, out string materialName, out Color color)
        {
            materialName = null;
            color = Color.white;

            if (objectID.objectType != ObjectType.Model)
                return false;

            return ManagersHUB.instance.sharedMatStatus.GetInitialMaterialOnMesh(objectID.modelGuidLong, objectID.meshIdInt, objectID.submeshId, out materialName, out color);
        }

        /// <summary>
        /// A material needs an external file unless it matches, by description, a base material
        /// that is not a custom user material. With no material manager, or no match, the answer is
        /// true. FirstOrDefault takes the first entry when descriptions repeat.
        /// </summary>
        public override bool DoesMaterialRequireExternalFile(string materialName)
        {
            var matMan = ManagersHUB.instance.matMan;

            if (matMan == null)
                return true;

            var materialInfo = System.Linq.Enumerable.FirstOrDefault(matMan.BaseMaterialList, (MaterialManager.BaseMaterialInfo x) => x.description == materialName);

            return materialInfo == null || materialInfo.customUserMat;
        }

        /// <summary>
        /// Ghost creation and drag enabling each run only when their manager instance is valid, so
        /// either manager can be absent on its own.
        /// </summary>
        public override void StartInteraction(MoveCommand command)
        {
            if (SingleAccessPoint<GhostManager>.instanceIsValid)
            {
                SingleAccessPoint<GhostManager>.instance.CreateGhost(command);
            }

            if (SingleAccessPoint<DragManager>.instanceIsValid)
            {
                SingleAccessPoint<DragManager>.instance.EnableDrag(command);
            }
        }

        /// <summary>
        /// Mirrors StartInteraction: removes the ghost for the object's GameObject and disables its
        /// drag, passing immediate through to the drag manager.
        /// </summary>
        public override void StopInteraction(ObjectID objectID, bool immediate)
        {
            if (SingleAccessPoint<GhostManager>.instanceIsValid)
            {
                SingleAccessPoint<GhostManager>.instance.DestroyGhost(objectID.gameObject);
            }
            if (SingleAccessPoint<DragManager>.instanceIsValid)
            {
                SingleAccessPoint<DragManager>.instance.DisableDrag(objectID, immediate);
            }
        }

        /// <summary>
        /// Only drags are stopped here; ghosts are left in place.
        /// </summary>
        public override void InterruptAllInteractions()
        {
            if (SingleAccessPoint<DragManager>.instanceIsValid)
            {
                SingleAccessPoint<DragManager>.instance.StopAllDrag();
            }
        }

        /// <summary>
        /// Each call adds a new DraggableObjectDesktop component to the object and returns it as
        /// the base DraggableObject type.
        /// </summary>
        public override DraggableObject AddDraggable(GameObject objToDrag) =>
            objToDrag.AddComponent<DraggableObjectDesktop>();

        public override bool CanInterruptProcedure()
        {
            return !LazyCreateSingleton<FrameS.UserManager>.instance.offlineMode;
        }

        /// <summary>
        /// In maintenance mode with the checklist enabled, interruption waits on an input popup
        /// that asks for a reason. Confirming marks the checklist result and any selected datasheet
        /// as aborted with that reason, saves everything and returns home. Otherwise the current
        /// session's local status is deleted and the app returns home at once.
        /// </summary>
        public override void InterruptProcedure()
        {
            // Read before the popup opens, so the OK handler saves against the procedure selected
            // at this moment.
            var procInfo = LazyCreateSingleton<StatusHolder>.instance.selectedProcedure;

            if (LazyCreateSingleton<StatusHolder>.instance.menuMode == MenuMode.Maintenance && SingleAccessPoint<ProcedureManager>.instance.engine.checklistEnabled)
            {
                // The handler is added with +=, so it runs in addition to any handlers already
                // attached to the main popup's okAction.
                Dorlenia.UI.PopupManager.mainPopup.okAction += () =>
                {
                    SingleAccessPoint<ProcedureManager>.instance.interruptingProcedure = true;
                    SingleAccessPoint<ProcedureManager>.instance.checklistPlayer.checklistResult.status = ExecutionStatus.aborted;
                    // The reason is read from the popup's input field when OK is pressed, not when
                    // the popup opens.
                    SingleAccessPoint<ProcedureManager>.instance.checklistPlayer.checklistResult.interruptionReason = Dorlenia.UI.PopupManager.mainPopup.getInputFieldValue();

                    var datasheet = LazyCreateSingleton<StatusHolder>.instance.selectedDatasheet;

                    if (datasheet != null)
                    {
                        datasheet.status = ExecutionStatus.aborted;
                        datasheet.interruptReason = Dorlenia.UI.PopupManager.mainPopup.getInputFieldValue();
                    }

                    // Going home happens inside the completion callback, so it waits until
                    // SaveEverythingAndClose invokes that callback.
                    ChecklistManager.SaveEverythingAndClose
                    (
                        procInfo,
                        datasheet,
                        SingleAccessPoint<ProcedureManager>.instance.checklistPlayer,
                        SingleAccessPoint<ProcedureManager>.instance.engine.sessionGuid,
                        false,
                        null,
                        () =>
                        {
                            LazyCreateSingleton<StatusHolder>.instance.SaveProcedureList(false);
                            GenericSettings<Dalvatro_AppSettings>.instance.GotoHomeKeepingSelection();
                        }
                    );
                };
                // Set before Open so the setting is already in place when the input popup is
                // shown.
                Dorlenia.UI.PopupManager.mainPopup.inputFieldCanBeEmpty = false;
                Dorlenia.UI.PopupManager.mainPopup.Open("INTERRUPTION_REASON", Dorlenia.UI.PopupManager.PopupType.input);
            }
            else
            {
                // The session's local status is deleted rather than saved, unlike the maintenance
                // branch above.
                procInfo.DeleteLocalStatus(SingleAccessPoint<ProcedureManager>.instance.engine.sessionGuid);
                SingleAccessPoint<ProcedureManager>.instance.interruptingProcedure = true;
                GenericSettings<Dalvatro_AppSettings>.instance.GotoHomeKeepingSelection();
            }
        }
    }
}
