/*
 * Shows a clickable 2D button while the command's interval is active and turns a click into the
 * done status of an interaction. Init resolves the color strings and registers the image. GoToTime
 * creates or destroys the scene object and opens a new interaction each time the interval is
 * entered. OnClick records a click, and InteractionEnded, which InteractionProgress also calls,
 * turns that click into a status and sends changes to the remote side. The button text is also
 * exchanged with translation data keyed by uid.
 */
using System;
using UnityEngine;
using Dorlenia;
using Dorlenia.ExtendColors;

namespace Dalvatro
{
    public class Button2DCommand : InteractiveCommand, Position2DInterface
    {
        public static readonly UnityEngine.Color DEFAULT_TEXT_COLOR = new UnityEngine.Color(1f, 1f, 1f);
        public static readonly UnityEngine.Color DEFAULT_BACKGROUND_COLOR = new UnityEngine.Color(0.29f, 0.34f, 0.27f);
        public static readonly UnityEngine.Color DEFAULT_BORDER_COLOR = new UnityEngine.Color(1f, 1f, 1f);

        public static readonly Vector2 DEFAULT_POSITION = new Vector2(50, 50);
        public static readonly Vector2 DEFAULT_SIZE = new Vector2(20, 10);
        public static readonly float DEFAULT_TEXT_SIZE = 24;

        [System.ComponentModel.DefaultValue(null)]
        public string name;

        public Vector2 position { get; set; } = DEFAULT_POSITION;
        public Vector2 size { get; set; } = DEFAULT_SIZE;
        [System.ComponentModel.DefaultValue(null)]
        public string backgroundColor { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public UnityEngine.Color backgroundUnityColor { get; private set; }

        [System.ComponentModel.DefaultValue(null)]
        public string text { get; set; }

        public float textSize { get; set; } = DEFAULT_TEXT_SIZE;

        [System.ComponentModel.DefaultValue(null)]
        public string textColor { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public UnityEngine.Color textUnityColor { get; private set; }

        public bool border { get; set; } = true;

        [System.ComponentModel.DefaultValue(null)]
        public string borderColor { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public UnityEngine.Color borderUnityColor { get; private set; }

        /// <summary>
        /// True from entering the interval until a click is accepted, a done status is set or the
        /// interval is left. OnClick and the interaction methods only act while it is set.
        /// </summary>
        private bool requireInteraction;
        private bool clicked;
        /// <summary>
        /// Lets GoToTime tell a first entry into the interval apart from later calls inside it.
        /// </summary>
        private bool insideInterval;

        [System.ComponentModel.DefaultValue(null)]
        public string image { get; set; }

        public override void Init(DorleniaStep step)
        {
            base.Init(step);

            // Only a non-blank image name is added to the animation's list of used 2D media.
            if (!string.IsNullOrWhiteSpace(image))
            {
                animation.used2DMedias.Add(image);
            }

            // A non-empty color string is converted by ThreadSafeColorFromHexString; null or empty
            // falls back to the matching DEFAULT_* color.
            if (string.IsNullOrEmpty(textColor))
            {
                textUnityColor = DEFAULT_TEXT_COLOR;
            }
            else
            {
                textUnityColor = textColor.ThreadSafeColorFromHexString();
            }

            if (string.IsNullOrEmpty(backgroundColor))
            {
                backgroundUnityColor = DEFAULT_BACKGROUND_COLOR;
            }
            else
            {
                backgroundUnityColor = backgroundColor.ThreadSafeColorFromHexString();
            }

            if (string.IsNullOrEmpty(borderColor))
            {
                borderUnityColor = DEFAULT_BORDER_COLOR;
            }
            else
            {
                borderUnityColor = borderColor.ThreadSafeColorFromHexString();
            }
        }

        public override TimelineExecutionMode GetExecutionMode()
        {
            return Dalvatro.TimelineExecutionMode.ALWAYS;
        }

        /// <summary>
        /// Returns whether the button is still waiting for a click at this time.
        /// </summary>
        public override bool GoToTime(int time, float frac)
        {
            // After the end the button is removed and stops waiting; absoluteEndTime itself still
            // counts as inside.
            if (time > absoluteEndTime)
            {
                insideInterval = false;
                requireInteraction = false;
                objectSystem.DestroySceneObject(this);
                return requireInteraction;
            }
            else if (IsTimeBeforeStart(time))
            {
                // Before the start the same happens. With enableCommandsAtStepStart off, a time
                // equal to absoluteStartTime also counts as before the start.
                insideInterval = false;
                requireInteraction = false;
                objectSystem.DestroySceneObject(this);
                return requireInteraction;
            }
            else
            {
                // Only the first call inside the interval clears an old click and opens a new
                // interaction, so a click or done status reached during the interval survives
                // later calls.
                if (!insideInterval)
                {
                    insideInterval = true;
                    clicked = false;
                    requireInteraction = true;
                }
                // The scene object is requested on every call inside the interval, not only on
                // entry.
                objectSystem.CreateSceneObject(this);
                return requireInteraction;
            }
        }

        protected override void CleanObjectID()
        {
            // The base resets only the submesh id; here the model guid and mesh id are reset too.
            if (objectID != null)
            {
                objectID.ResetModelGuid();
                objectID.ResetMeshId();
                objectID.ResetSubmeshId();
            }
        }

        /// <summary>
        /// Chiamata lato 3D persistence in fase di comunicazione
        /// </summary>
        public void OnClick()
        {
            // Clicks arriving while no interaction is open are dropped.
            if (requireInteraction)
            {
                clicked = true;
            }
        }

        /// <summary>
        /// Se vuoi sapere se il pulsante è stato cliccato dopo l'update
        /// puoi verificare la variabile actionStatus usando i metodi standard status
        /// </summary> 
        public override void UpdateInteractionStatus()
        {
        }

        public override void SetStatus(OptionalStatus newStatus)
        {
            base.SetStatus(newStatus);

            // Once the status is done the button stops waiting, so later clicks are ignored and
            // InteractionEnded leaves the status alone.
            if (actionStatus == ActionStatus.actionDone)
                requireInteraction = false;
        }

        public override bool InteractionEnded()
        {
            if (requireInteraction)
            {
                // While waiting, each call sets the status to skipped unless a click came in. With
                // a click, the done time is recorded and the status becomes done. Example: a call
                // with no click yields actionSkipped; after OnClick, the next call yields
                // actionDone and ends the wait.
                ActionStatus oldActionStatus = actionStatus;

                actionStatus = ActionStatus.actionSkipped;
                if (clicked)
                {
                    UnityEngine.Debug.Log(GetDescriptiveCommandName() + " clicked");
                    requireInteraction = false;
                    SetTimeWhenDone();
                    actionStatus = ActionStatus.actionDone;
                }

                // The remote side is told only when the status changed, so repeated calls without
                // a click send nothing once the status is already skipped.
                if (actionStatus != oldActionStatus)
                    objectSystem.UpdateInteractionOnRemote(uid, UnityEngine.JsonUtility.ToJson(GetStatus()));
            }

            return actionStatus == ActionStatus.actionDone;
        }

        public override float InteractionProgress()
        {
            if (requireInteraction)
            {
                // Calls InteractionEnded, including its status update, so progress is only ever 0
                // or 1 while waiting.
                return InteractionEnded() ? 1.0f : 0.0f;
            }

            return base.InteractionProgress();
        }

        public override bool InteractionRequireSync()
        {
            if (requireInteraction)
            {
                // Sync is required only while the button waits for a click.
                return true;
            }

            return base.InteractionRequireSync();
        }

        public override void StopInteraction()
        {
            base.StopInteraction();
            // Only the pending click is dropped; whether the button still waits is left unchanged.
            clicked = false;
        }

        public override string GetDescriptiveCommandName()
        {
            return TextManager.Translate("BUTTON2D_COMMAND_NAME");
        }

        public override string GetDescriptiveCommandParams()
        {
            // The label comes from the first non-blank of name, text and image. Text is cut to 20
            // characters, so a 35-character text shows only its first 20.
            if (!string.IsNullOrWhiteSpace(name))
            {
                return name;
            }

            if (!string.IsNullOrWhiteSpace(text))
            {
                return text.Substring(0, Mathf.Min(text.Length, 20));
            }

            if (!string.IsNullOrWhiteSpace(image))
            {
                return image;
            }

            return TextManager.Translate("NOBUTTON_COMMAND_PARAM");
        }

        public override string PrettyFormatString()
        {
            return base.PrettyFormatString() + String.Format(", name= '{0}', image= {1}, text= '{2}'\n pos= {3}, size= {4}",
                name, image, text, position, size);
        }

        /// <summary>
        /// Returning true makes GetTranslationKey return the uid as text.
        /// </summary>
        public override bool RequireTranslation()
        {
            return true;
        }

        public override void SetTranslationData(ProcedureTranslationItem data)
        {
            var res = ValidateTranslationData(data, ProcedureTranslatableElementType.PROC_TEXT);

            // Data with another key, or a type other than PROC_TEXT, is logged by
            // ValidateTranslationData and leaves text unchanged.
            if (!res) return;

            text = data.text;
        }

        public override ProcedureTranslationItem GetTranslationData()
        {
            // Reads step.uid, so Init must have set the step first.
            return new ProcedureTranslationItem
            {
                type = ProcedureTranslatableElementType.PROC_TEXT,
                key = GetTranslationKey(),
                step = step.uid,
                text = text,
                status = ProcedureTranslationStatus.USER_MADE
            };
        }
    }
}
