using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;




namespace Dalvatro
{
    /// <summary>
    /// One step of a procedure animation: serialized data plus runtime timing, flow and interaction
    /// state rebuilt by Init and RecalculateTimings.
    /// </summary>
    public class DorleniaStep
    {
        public int uid = -1;

        public string name;
        public const int NO_NEXT_STEP = -1;
        public int nextStepUid = NO_NEXT_STEP;

        [XmlIgnore]
        public int flowStepNumber;


        [XmlIgnore]
        public int index { get; private set; }

        [XmlIgnore]
        public int distanceFromBaseStep = int.MaxValue;

        [XmlIgnore]
        public bool reachable = true;


        //--------------------COMMANDS-------------------------------
        [XmlArray("commands")]
        [XmlArrayItem("BaseCommand")]
        public List<BaseCommand> commands = new List<BaseCommand>();


        [DefaultValue(-1)]
        public int checklistUid = -1;
        /// <summary>
        /// Only -1 means no checklist; any other value, including 0, counts as one.
        /// </summary>
        public bool hasChecklist { get { return (checklistUid == -1 ? false : true); } }



        [XmlIgnore]
        public int duration { get; private set; }

        [XmlIgnore]
        public int absoluteStartTime { get; private set; }

        [XmlIgnore]
        public int absoluteEndTime { get; private set; }


        [XmlIgnore]
        public DorleniaAnimation animation { get; private set; }

        // animation time when the step becomes interactable, computed from the commands
        [XmlIgnore]
        public int interactiveAbsoluteStartTime { get; private set; }

        // animation time when the step becomes NOT interactable, computed from the commands
        [XmlIgnore]
        public int interactiveAbsoluteEndTime { get; private set; }


        [XmlIgnore]
        public bool hasOptionals { get; private set; }

        [XmlIgnore]
        public bool hasConditions { get; private set; }




        [DefaultValue(null)]
        public OrbitCameraData camera;


        [DefaultValue(null)]
        public CameraData cameraVR;


        //List of Objects
        [DefaultValue(null)]
        public List<ObjectID> ARObjectON;


        //List of Objects
        [DefaultValue(null)]
        public List<ObjectID> ARObjectOFF;




        [XmlIgnore]
        public List<ObjectID> movingObjects = new List<ObjectID>();


        [XmlIgnore]
        public bool enabled = true;

        [XmlIgnore]
        public DorleniaStep prevStep;


        [XmlIgnore]
        public DorleniaStep prevExecutedStep;





        //--------------------COMMANDS-------------------------------

        [XmlIgnore]
        public bool isBaseStep
        { get { return (uid == DorleniaAnimation.BASESTEP_UID); } }


        // ----------------------------- CONDITIONS & FLOW ------------------


        public void RemoveConditions()
        {
            // Branches are dropped first, so hasConditions can be cleared unconditionally at the
            // end of this method.
            commands.RemoveAll( command => command is BranchCommand);

            // non-mandatory commands are turned into optional ones.
            var allConditions = commands.OfType<InteractiveCommand>().Where( c => c.executionMode != InteractiveCommand.ExecutionMode.MANDATORY);
            foreach (var condition in allConditions)
            {
                // Every non-mandatory interactive command becomes optional, so the step no longer waits
                // on it but it can still be interacted with.
                condition.executionMode = InteractiveCommand.ExecutionMode.OPTIONAL;
            }

            hasConditions = false;
        }


        public void RecalculateConditions()
        {
            // Same filter as AdjustTimingsForConditions; if one changes, hasOptionals and the
            // interactive window drift apart.
            var interactables = commands.Where(x => x is InteractiveCommand) // interactive commands are notably non lerping highlights
                                        .Where(x => !(x is MoveCommand) || ((MoveCommand)x).interactable) // non interactable moves should not prevent step switching
                                        .Where(x => ((InteractiveCommand)x).executionMode != InteractiveCommand.ExecutionMode.MANDATORY); // mandatory commands do not prevent interaction

            hasOptionals = interactables.Any(); // interct to switch step
            hasConditions = commands.Any(x => x is BranchCommand); // must wait for all branches to finish to switch

        }

        // should be called only after timings are all recalculated
        private void AdjustTimingsForConditions()
        {
            // hasOptionals comes from RecalculateConditions, so Init must run before the first
            // timing pass.
            if (hasOptionals)
            {
                var optionals = commands.Where(x => x is InteractiveCommand)
                                        .Where(x => !(x is MoveCommand) || ((MoveCommand)x).interactable);
                // Only non-mandatory commands open the interactive window, while the window's end also
                // counts mandatory interactive commands.
                var currentCommands = optionals.Where(x => ((InteractiveCommand)x).executionMode != InteractiveCommand.ExecutionMode.MANDATORY);


                if (currentCommands.Any())
                {
                    // Example: optional commands starting at 1200 and 800 open the window at 800.
                    interactiveAbsoluteStartTime = currentCommands.Min((x) => x.absoluteStartTime);
                }
                else
                {
                    interactiveAbsoluteStartTime = this.absoluteStartTime;
                }

                if (optionals.Any())
                {
                    // Example: interactive commands ending at 1500 and 2300 close the window at
                    // 2300, even if the step runs longer.
                    interactiveAbsoluteEndTime = optionals.Max((x) => x.absoluteEndTime);
                }
                else
                {
                    interactiveAbsoluteEndTime = this.absoluteEndTime;
                }
            }
            else
            {
                interactiveAbsoluteStartTime = this.absoluteStartTime;
                interactiveAbsoluteEndTime = this.absoluteEndTime;
            }
        }


        // ----------------------------- TIME ------------------------------
        public void RecalculateTimings(int stepAbsoluteStartTime)
        {
            // Commands recalculate their own absolute times, so the step start is set before they
            // are visited.
            absoluteStartTime = stepAbsoluteStartTime;

            // FIRST STEP: duration is calculated by commands
            duration = isBaseStep ? 0 : BaseCommand.MIN_ALLOWED_DURATION;
            foreach (BaseCommand command in commands)
            {
                command.RecalculateTimings();
                // Duration is measured from the step start to the latest command end; example:
                // start 1000, ends 1400 and 1900 give 900. It never drops below the floor.
                duration = Mathf.Max(duration, command.absoluteEndTime - stepAbsoluteStartTime);
            }

            // SECOND STEP: the step end time is derived from the duration
            absoluteEndTime = duration + stepAbsoluteStartTime;

            // Needs absoluteStartTime and absoluteEndTime already set, so it has to stay last.
            AdjustTimingsForConditions();
        }


        /// <summary>
        /// Resets runtime state; uid is assigned only when the step has none, so a loaded uid is
        /// kept.
        /// </summary>
        public void Init(int index, DorleniaAnimation animation)
        {
            // -1 marks a step that never got a uid.
            if (uid == -1)
                uid = animation.GetNextStepGuid();
            
            this.index = index;
            this.flowStepNumber = index;  // at the beginning step order and executed order are the same
            
            this.animation = animation;

            prevStep = null;
            prevExecutedStep = null;
            // int.MaxValue stands for no known distance from the base step until flow is computed.
            this.distanceFromBaseStep = int.MaxValue;

            this.movingObjects.Clear();

            // Commands are initialized before RecalculateConditions, which reads their
            // executionMode and interactable flags.
            foreach (BaseCommand baseCommand in commands)
                baseCommand.Init(this);

            RecalculateConditions();


            //Get a list of the new Object
            // List Of all object that need to be cleared
            List<ObjectID> listNullObj = new List<ObjectID>();

            if (ARObjectON != null)
            {
                //Go Through all Object
                foreach (ObjectID tmpObj in ARObjectON)
                {
                    // Entries whose object cannot be resolved in this animation are collected here
                    // and removed after the loop, because a list cannot be changed while it is
                    // enumerated.
                    tmpObj.Init(this.animation);
                    //If object not in the procedure
                    if (tmpObj.gameObject == null)
                    {
                        listNullObj.Add(tmpObj);
                    }
                }


                //Remove all nul object
                foreach (ObjectID nullObj in listNullObj)
                {
                    ARObjectON.Remove(nullObj);
                }
            }


            if (ARObjectOFF != null)
            {
                //Get a list of the new Object
                // List Of all object that need to be cleared
                List<ObjectID> listNullObj2 = new List<ObjectID>();

                //Go Through all Object
                foreach (ObjectID tmpObj in ARObjectOFF)
                {
                    tmpObj.Init(this.animation);
                    //If object not in the procedure
                    if (tmpObj.gameObject == null)
                    {
                        listNullObj2.Add(tmpObj);
                    }
                }


                //Remove all nul object
                foreach (ObjectID nullObj in listNullObj2)
                {
                    ARObjectOFF.Remove(nullObj);
                }
            }

        }


        public bool ContainsTime(int time)
        {
            // Both ends are inclusive, so a time equal to one step's end and the next step's start
            // matches both steps.
            return time >= absoluteStartTime && time <= absoluteEndTime;
        }

        public string PrettyFormatString()
        {
            return string.Format("STEP uid={0}, flowNumber={1}, '{2}' nextStep={3}, enabled={4}, reachable={5}, startTime={6}, endTime={7}, interactStart={8}, interactEnd={9}", 
                this.uid, this.flowStepNumber, this.name, nextStepUid, enabled, reachable, absoluteStartTime, absoluteEndTime, interactiveAbsoluteStartTime, interactiveAbsoluteEndTime
            );
        }
    }
}
