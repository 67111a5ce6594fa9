using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Dalvatro;

/* Interactive command for a simple virtual button, with an hit test on 3d world coordinates
 */
public abstract class AbstractHitAreaCommand : InteractiveCommand {

    /// <summary>
    /// Names are lowered in Init and compared against lowered tracked names, making the match
    /// case-insensitive.
    /// </summary>
    public List<string> acceptedTrackedObjects = new List<string>();

    /// <summary>
    /// How long the position must stay inside the area to count as a press 
    /// </summary>
    [DefaultValue(0f)]
    public float stayTimeToActivate;

    /// <summary>
    /// Disable interaction after the player event (ex. the button press) has been caught.
    /// </summary>
    [DefaultValue(true)]
    public bool disableAfterHit = true;

    bool requireInteraction;
    float stayTime;

    public override void Init(DorleniaStep step) {
        base.Init(step);
        /* reduces matching complexity */
        acceptedTrackedObjects = acceptedTrackedObjects.Select(x => x.ToLowerInvariant()).ToList();
    }

    /// <summary>
    /// The start time itself is excluded, unlike the end check, so interaction begins only strictly
    /// after start.
    /// </summary>
    public override bool GoToTime(int time, float frac) {
        if (time >= absoluteEndTime) {
            requireInteraction = false;
        } else if (time <= absoluteStartTime) {
            requireInteraction = false;
        } else {
            // With interaction disabled the action is marked skipped and the command does not
            // wait.
            requireInteraction = animation.objectSystem.interactionEnabled;
            actionStatus = requireInteraction ? ActionStatus.untouched: ActionStatus.actionSkipped;
        }
        return requireInteraction;
    }

    public override TimelineExecutionMode GetExecutionMode(){
        
        return TimelineExecutionMode.ALL_IN_RANGE;
    }


    protected bool CheckForHits() {
        List<ObjectSystemFacade.TrackedPosition> trackedPositions = objectSystem.GetTrackedPosition();
        if (trackedPositions == null) {
            return false;
        }

        // Any single accepted tracked object inside the area counts as a hit.
        foreach (ObjectSystemFacade.TrackedPosition trackedPosition in trackedPositions) {
            if (acceptedTrackedObjects.Contains(trackedPosition.name.ToLowerInvariant()) && IsPositionInsideArea(trackedPosition.position)) {
                return true;
            }
        }
        return false;
    }

    /* Should be implemented by derived classes to hit test the pointed object.
     * The object's position as a world coordinates.
     */
    protected abstract bool IsPositionInsideArea(UnityEngine.Vector3 pos);
    

    public override void UpdateInteractionStatus() { // no need to override the remote status: update is invoked systematically
    }

    public override void SetStatus(InteractiveCommand.OptionalStatus newStatus) {
        base.SetStatus(newStatus);
        //needed when syncing interactive objects initial status (which is sent unconditionally)
        if (actionStatus == ActionStatus.actionDone && disableAfterHit) {
            requireInteraction = false;
        }
    }
    

    /// <summary>
    /// Polled every frame: the stay time accumulates only over consecutive frames with a hit and
    /// resets on a miss. With stayTimeToActivate 0.5 and 60 fps about 30 hit frames are needed.
    /// </summary>
    public override bool InteractionEnded() {
        if (requireInteraction) {
            var prevStatus = actionStatus;
            // Reset each frame so a hit must be seen again; the remote is notified only when the
            // status changes.
            actionStatus = ActionStatus.actionSkipped;
            if (CheckForHits()) {
                stayTime += UnityEngine.Time.deltaTime;
                if (stayTime >= stayTimeToActivate) {
                    UnityEngine.Debug.Log($"hitharea {uid} hit");
                    if (disableAfterHit) { 
                        requireInteraction = false;
                    }

                    SetTimeWhenDone();
                    
                    actionStatus = ActionStatus.actionDone;
                }
            } else {
                stayTime = 0;
            }

            if (actionStatus != prevStatus) {
                objectSystem.UpdateInteractionOnRemote(uid, UnityEngine.JsonUtility.ToJson(GetStatus()));
            }
        }

        return (actionStatus == ActionStatus.actionDone);
    }

    public override float InteractionProgress() {
        if (requireInteraction) {
            // This call also advances the hit test and stay timer.
            return InteractionEnded() ? 1f: 0f;
        }
        return base.InteractionProgress();
    }

    public override bool InteractionRequireSync() {
        if (requireInteraction) {
            return true;
        }
        return base.InteractionRequireSync();
    }

    public override void StopInteraction() {
        base.StopInteraction();
        stayTime = 0;
    }
}
