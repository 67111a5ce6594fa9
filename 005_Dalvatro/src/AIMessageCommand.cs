/*
 * Drives an AI message step on the timeline. While the playback time is inside the command's
 * range, it hands itself to the object system as a message for the AI and reports that it needs
 * interaction. The flag that GoToTime sets then decides whether InteractionEnded and
 * StopInteraction go to the object system's AI response tracking or to the base behaviour.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using Dorlenia;
using Dalvatro;

public class AIMessageCommand : BaseCommand {

    public string message;

    [DefaultValue(false)]
    public bool showQuestion;

    bool requireInteraction;

    public override string GetDescriptiveCommandName() {
        return TextManager.Translate("AIMESSAGE_COMMAND_NAME");
    }

    public override string GetDescriptiveCommandParams() {
        if (!String.IsNullOrEmpty(message)) {
            return message;
        } else {
            return TextManager.Translate("NOMESSAGE_COMMAND_PARAM");
        }
    }

    public override bool GoToTime(int time, float frac) {

        // With no object ID or no live game object, the method warns and reports no interaction,
        // and requireInteraction keeps its previous value.
        if (!objectID?.gameObject) {
            SingleTimeWarning(objectID == null ? "missing gameobject" : "missing gameobject " + objectID.modelGuid + " mesh= " + objectID.meshId);
            return false;
        }
        if (time >= absoluteEndTime) {
            requireInteraction = false;
        } else if (IsTimeBeforeStart(time)) {
            requireInteraction = false;
        } else {
            // Every call that lands inside the range sends the message again.
            objectSystem.SendMessageToAI(this);
            requireInteraction = true;
        }

        return requireInteraction;
    }

    public override bool InteractionEnded() {
        if (requireInteraction) {
            return objectSystem.IsAIMessageResponseCompleted(this);
        }
        return base.InteractionEnded();
    }

    public override void StopInteraction() {
        if (requireInteraction) {
            objectSystem.StopAIMessageResponse(this);
        } else {
            base.StopInteraction();
        }
    }

    public override bool InteractionRequireSync() {
        return true;
    }

    public override string PrettyFormatString() {
        return base.PrettyFormatString() + $", showQuestion= {showQuestion}, message= {message}";
    }
}
