using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    /// <summary>
    /// Base of every timed command in a step. startTime and endTime are seconds relative to the
    /// owning step; RecalculateTimings turns them into absolute milliseconds, which the timeline
    /// queries use.
    /// </summary>
    public abstract class BaseCommand
    {
        // uid -1 means has not been initialized yet
        // uid is serialized in report info only
        public int uid = DorleniaAnimation.UNDEFINED_COMMAND_UID;

        // execution semantics
        public float startTime;
        public float endTime;

        // minimum duration krono+secs in millisec of a stepdependent command
        public static readonly int MIN_ALLOWED_DURATION = 1;

        // absoluteStartTime and absoluteEndTime are filled after deserialization, leave this members
        // just excluded from serialization
        [XmlIgnore] public int absoluteStartTime { get; private set; }
        [XmlIgnore] public int absoluteEndTime { get; private set; }

        // self-reference missing due to default lack of deserialization
        [XmlIgnore] public DorleniaStep step { get; private set; }

        [XmlIgnore] public DorleniaAnimation animation => step?.animation;

        // Do not assume that referenced scene won't change throghout object life time use always properly the scene reference
        [XmlIgnore] public ObjectSystemFacade objectSystem => step?.animation?.objectSystem;

        // id of scene graph object is optional
        [DefaultValue(null)] public ObjectID objectID;

        public static readonly int DEFAULT_PRIORITY = 10;
        private bool warningIssued = false;

        internal string GetCommandName()
        {
            return GetType().Name;
        }

        internal void SetUID(int progressiveUID)
        {
            this.uid = progressiveUID;
        }

        public void SetObjectID(ObjectID objID)
        {
            if (objID != null)
            {
                this.objectID = new ObjectID(objID);
                return;
            }

            this.objectID = null;
        }

        public void SetObjectID(string guid, string meshId = null, int submesh = 0)
        {
            if (string.IsNullOrEmpty(guid))
            {
                this.objectID = null;
                return;
            }

            this.objectID = new ObjectID(guid, meshId, submesh);
        }

        public void RecalculateTimings()
        {
            // Requires Init to have set step first, otherwise step is null here. Example: step at
            // 5000 ms, startTime 1.5 gives absoluteStartTime 6500.
            absoluteStartTime = step.absoluteStartTime + SecToMillisec(startTime);
            absoluteEndTime = step.absoluteStartTime + SecToMillisec(endTime);

            // A zero endTime in a non-base step would give a zero-length interval, so the end is
            // pushed 1 ms past the step start to keep the command reachable.
            if (!step.isBaseStep && endTime == 0)
            {
                absoluteEndTime += MIN_ALLOWED_DURATION;
            }
        }

        //Called only when reading the command from input
        //It is not called when a command is created by another command (see DorleniaAnimation::Init())
        public virtual void Init(DorleniaStep step)
        {
            this.step = step;

            // Keeps a uid read from input; only commands still at -1 get a fresh one from the
            // animation.
            if (uid == DorleniaAnimation.UNDEFINED_COMMAND_UID)
            {
                uid = animation.GetNextCommandGuid();
            }

            // The animation must be known before the object reference can be resolved, which is
            // why step is assigned first.
            if (objectID != null) objectID.Init(animation);
        }

        //Called when procedure is stumbled upon.
        public virtual void Clean()
        {
            CleanObjectID();
        }

        //Called when procedure is stumbled upon.
        protected virtual void CleanObjectID()
        {
            if (objectID != null) objectID.ResetSubmeshId();
        }

        public abstract string GetDescriptiveCommandName();

        public abstract string GetDescriptiveCommandParams();

        public abstract bool GoToTime(int time, float frac);

        public virtual int GetAbsoluteStartTime()
        {
            return absoluteStartTime;
        }

        public virtual int GetAbsoluteEndTime()
        {
            return absoluteEndTime;
        }

        public virtual bool IsInsideInterval(int time)
        {
            // Both ends are inclusive, so a command with equal start and end is still inside at
            // that exact time.
            return time >= absoluteStartTime && time <= absoluteEndTime;
        }

        public bool IsTimeBeforeStart(int time)
        {
            // With enableCommandsAtStepStart the start time itself counts as active; otherwise a
            // command is still "before start" at exactly its start time.
            if (objectSystem.enableCommandsAtStepStart) return time < absoluteStartTime;

            return time <= absoluteStartTime;
        }

        public bool CommandIsInsideInterval(BaseCommand other)
        {
            // A command with no step has no absolute times yet, so the comparison falls back to
            // the local step-relative seconds.
            bool isCurrentCommandPartOfAnimation = this.step != null;
            bool isOtherCommandPartOfAnimation = other.step != null;

            if (isCurrentCommandPartOfAnimation && isOtherCommandPartOfAnimation)
            {
                return RangeIsInsideInterval(other.absoluteStartTime, other.absoluteEndTime);
            }
            else
            {
                return RangeIsInsideLocalStepInterval(other.startTime, other.endTime);
            }
        }

        public bool RangeIsInsideInterval(int t1, int t2)
        {
            return t1 >= absoluteStartTime && t2 <= absoluteEndTime;
        }

        public bool RangeIsInsideLocalStepInterval(float t1, float t2)
        {
            // Both sides are rounded to whole milliseconds before comparing, so tiny float
            // differences below 1 ms do not change the result.
            return SecToMillisec(t1) >= SecToMillisec(startTime) && SecToMillisec(t2) <= SecToMillisec(endTime);
        }

        public static int SecToMillisec(float time)
        {
            // Rounds up: 0.0014 s gives 2 ms, not 1.
            return Mathf.CeilToInt(time * 1000);
        }

        public virtual int SecondarySortField()
        {
            return 0;
        }

        public virtual int TimelinePriority()
        {
            return DEFAULT_PRIORITY;
        }

        public virtual TimelineExecutionMode GetExecutionMode()
        {
            return TimelineExecutionMode.BEST_ONLY;
        }

        public virtual BaseCommand ExtractChildCommand()
        {
            return null;
        }

        public virtual bool RemoveableCommand()
        {
            return false;
        }

        public virtual bool InteractionRequireVisibleObject()
        {
            return false;
        }

        public virtual void StopInteraction()
        {
        }

        public virtual void UpdateInteractionStatus()
        {
        }

        public virtual bool InteractionEnded()
        {
            return true;
        }

        public virtual bool ContinueSkippingAllInteractions()
        {
            return false;
        }

        public virtual float InteractionProgress()
        {
            return 1.0f;
        }

        public virtual bool InteractionRequireSync()
        {
            return false;
        }

        public virtual bool CanProceedWhileInteracting()
        {
            return false;
        }

        public static bool TranslationKeyToUid(string key, out int uid)
        {
            return Int32.TryParse(key, out uid);
        }

        /// <summary>
        ///     Determina se il comando richiede che i suoi dati di visualizzazione
        ///     siano riportati nel file di traduzione
        /// </summary>
        /// <returns>ture se il comando richiede che i suoi dati di visualizzazione siano stati riportati nel file di traduzione
        /// </returns>
        public virtual bool RequireTranslation()
        {
            return false;
        }

        /// <summary>
        ///     restituisci la chiave utilizzabile per la ricerca della traduzione per il testo visualizzato da questo comando
        /// </summary>
        /// <returns>una stringa non vuota se il comando gestisce del testo visibile, null in caso contrario</returns>
        public virtual string GetTranslationKey()
        {
            // Commands without visible text have no key; otherwise the key is the uid as text,
            // which TranslationKeyToUid parses back.
            if (!RequireTranslation()) return null;

            return uid.ToString();
        }

        protected bool ValidateTranslationData(ProcedureTranslationItem data, ProcedureTranslatableElementType wantedType)
        {
            // Rejects data meant for another command or element type, so text is never overwritten
            // from a mismatched entry.
            if (data.key != GetTranslationKey() || data.type != wantedType)
            {
                Debug.LogError($"translation data mismatch, expecting key={GetTranslationKey()}, type={wantedType}.\n" +
                               $"Found {GetType().Name} uid={uid}, data: key={data.key}, type={data.type}");

                return false;
            }

            return true;
        }

        public virtual void SetTranslationData(ProcedureTranslationItem translationData)
        {
        }


        public virtual ProcedureTranslationItem GetTranslationData()
        {
            return null;
        }

        public virtual string PrettyFormatString()
        {
            string s = $"{GetType().Name} uid={uid}: step uid={step.uid}, startTime={startTime}, endTime={endTime}, absStartTime= {absoluteStartTime}, absEndTime= {absoluteEndTime}";
            s += $"\nObjectID {(objectID == null ? "null, " : "")}guid= {objectID?.modelGuid}, mesh= {objectID?.meshId}";

            if (objectID?.submeshId > 0)
            {
                s += $", submeshID= {objectID?.submeshId}";
            }

            s += "\n";
            return s;
        }

        public void SingleTimeWarning(string message)
        {
            // Logs at most once per command instance, so a per-frame failure does not flood the
            // log.
            if (warningIssued)
            {
                return;
            }

            Debug.LogWarning(message);
            warningIssued = true;
        }

        public static Type[] GetDerivedTypes()
        {
            // Only scans the executing assembly; subclasses defined in other assemblies are not
            // returned.
            return Assembly.GetExecutingAssembly().GetTypes().Where(type => type.IsSubclassOf(typeof(BaseCommand))).ToArray();
        }
    }
}
