/*
 * Holds a guided maintenance procedure as a list of steps linked by uid, read from and written to
 * XML. Deserialize parses the XML and calls Init. Init upgrades older formats, indexes steps by
 * uid and initializes each step. It then weights every link, running a shortest-path pass to set
 * each step's predecessor, and builds the current flow from the main path. Finally it marks
 * reachability and computes absolute timings. The uid dictionaries, the link weights, currentFlow
 * and importErrors are shared state that Init must fill before lookups and visits return anything.
 * InitFromProcedureFileFormat builds steps and commands from an imported procedure, then runs the
 * same Init while keeping the conversion errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using Dorlenia;
using UnityEngine;
using Dorlenia.DorleniaCommand;

namespace Dalvatro
{
    /// <summary>
    /// Main class that contains the entire guided maintenance recipe
    /// it can be deserialized from its persistent XML representation
    /// i.e.: var anim = DorleniaAnimation.Deserialize(XML_TEXT, objectSystem);
    /// and can be serialized back to XML.
    /// i.e.: var xml = anim.Serialize();
    /// </summary>
    public class DorleniaAnimation
    {
        public DorleniaAnimation() {}        // needed for xml deserialization

        /// <summary>
        /// Set by Init. When it is null, GetGameObject skips the lookup and returns null with
        /// ObjectType.None, and AdjustUsedLists keeps every material.
        /// </summary>
        [XmlIgnore]
        public ObjectSystemFacade objectSystem { get; private set; } = null;

        /// <summary>
        /// the version of the DorleniaAnim.xml file format
        /// </summary>
        public string version = CURRENT_VERSION;
        /// <summary>
        /// name of the procedure
        /// </summary>
        public string name;
        /// <summary>
        /// short description of the procedure 
        /// </summary>
        public string description;
        /// <summary>
        /// true if the procedure is unpublished (development)
        /// </summary>
        public bool draft;
        /// <summary>
        /// when name match is enabled, transfer properties and color between the same objects (1:1 matching by name)
        /// </summary>
        [DefaultValue(false)]
        public bool meshByName = false;
        /// <summary>
        /// at runtime, full visit of the steps with the main path could loop forever without and end
        /// if the fisrt revisited node is the baseStep, then this is the regular behaviour
        /// but if not this means that the procedure had an error or what reachable step that leads to loop
        /// </summary>
        [DefaultValue(false)]
        public bool isMainPathLooping = false;
        /// <summary>
        /// type of procedure, default or 2D
        /// </summary>
        [DefaultValue(ProcedureType.PROC_3D)]
        public ProcedureType procedureType = ProcedureType.PROC_3D;
        /// <summary>
        /// the main model to animate, could be left empty
        /// </summary>
        public string modelGuid;
        /// <summary>
        /// the options of the procedure
        /// </summary>
        public FrameS.ProcedureOptions procedureOptions;
        /// <summary>
        /// the language code e.g. en, it..
        /// </summary>
        [DefaultValue("en")]
        public string language = "en";

        /// <summary>
        /// all the Q&A and images, it's the contents table of the procedure
        /// </summary>
        public List<DorleniaStep> steps = new List<DorleniaStep>();

        // for fast lookup set after deserialization (see Init() function)
        private Dictionary<int, DorleniaStep> stepsByUidDictionary = new Dictionary<int, DorleniaStep>();
        /// <summary>
        /// Filled only through AddCommandInDictionary, which keeps the first command registered for
        /// a uid and ignores later ones with the same uid.
        /// </summary>
        private Dictionary<int, BaseCommand> commandsByUidDictionary = new Dictionary<int, BaseCommand>();

        /// <summary>
        /// Starts at -1 so that the first GetNextStepGuid on an empty procedure returns 0, the base
        /// step uid. Init raises it to the highest step uid it sees.
        /// </summary>
        [XmlIgnore]
        private int lastUsedStepUid = -1;
        /// <summary>
        /// Same scheme as lastUsedStepUid, but for command uids. Init raises it to the highest
        /// command uid found in any step.
        /// </summary>
        [XmlIgnore]
        private int lastUsedCommandUid = -1;

        /// <summary>
        /// Gets every model guid passed to GetGameObject, whether or not the object was found. Init
        /// clears it before the steps are initialized, and AdjustUsedLists deduplicates it.
        /// </summary>
        [XmlIgnore]
        public List<string> allUsedGuids = new List<string>();
        /// <summary>
        /// GetGameObject adds a guid here only when an object was found and its type is Model.
        /// ResetUsedModelsTransform parses each entry as an integer model id.
        /// </summary>
        [XmlIgnore]
        public List<string> usedModelGuids = new List<string>();
        [XmlIgnore]
        public List<string> used2DMedias = new List<string>();
        /// <summary>
        /// AdjustUsedLists deduplicates these. When an object system is set, it also keeps only the
        /// materials that the system says need an external file.
        /// </summary>
        [XmlIgnore]
        public List<string> usedMaterials = new List<string>();

        /// <summary>
        /// Init called through the public overload clears this list, while the import path keeps
        /// it. Entries are deduplicated at the end of Init, which reports success only when the
        /// list is empty.
        /// </summary>
        [XmlIgnore]
        public List<string> importErrors { get; private set; } = new List<string>();

        /// <summary>
        /// Set by AdjustVersion when the file's version is newer than CURRENT_VERSION. Loading
        /// still continues.
        /// </summary>
        [XmlIgnore]
        public bool invalidVersion = false;

        /// <summary>
        /// The largest absoluteEndTime among the enabled steps of the current flow, in
        /// milliseconds. It is computed by RecalculateTimings.
        /// </summary>
        [XmlIgnore]
        public int duration { get; private set; }

        /// <summary>
        /// Set by Init from CalculateLongestPathLenght, which returns the step count minus one; six
        /// steps give 5.
        /// </summary>
        [XmlIgnore]
        public int longestPathLength { get; private set; }

        /// <summary>
        /// A step counts as having a checklist when its checklistUid is anything other than -1.
        /// </summary>
        public bool HasChecklist ()
        {
            return steps.Any (s => s.hasChecklist);
        }


        /// <summary>
        /// Spans 0 to 1 on both axes.
        /// </summary>
        public static readonly Rect FULLSCREEN_2D = new Rect (0f, 0f, 1f, 1f);

        /// <summary>
        /// AdjustVersion compares the stored version with this value using System.Version. Newer
        /// files are flagged, older ones are upgraded, and afterwards the stored version is
        /// overwritten with this value.
        /// </summary>
        private static readonly string CURRENT_VERSION = "0.4.1";

        /// <summary>
        /// A step with this name is given BASESTEP_UID during Init, whatever uid was stored for it.
        /// </summary>
        public static readonly string BASESTEP_LABEL = "baseStep";
        public const int BASESTEP_UID = 0;
        /// <summary>
        /// Equal to DorleniaStep.NO_NEXT_STEP; both mean that a link leads nowhere.
        /// </summary>
        public const int END_STEP_UID = -1;
        public const string DEFAULT_STEP_LABEL = "Step";
        /// <summary>
        /// Commands with this start and end time belong to the base step. FixVersion010 raises any
        /// lower time to this value, and CleanCommands skips steps whose first command starts at or
        /// below it.
        /// </summary>
        public static readonly float BASE_STEP_TIME_SEC = -1f;
        public static readonly int BASE_STEP_TIME_MS = -1000;
        public static readonly int RESET_TIME_MS = -2000;
        /// <summary>
        /// Gap in milliseconds between the end of a step and the start of the next one. When the
        /// previous step ends at 4000, the next one starts at 4100.
        /// </summary>
        public static readonly int STEP_INTERTIME_MS = 100;
        /// <summary>
        /// With a base step that ends at 0, the first real step starts at 0 + STEP_INTERTIME_MS =
        /// 100.
        /// </summary>
        public static readonly int FIRST_STEP_START_MS = STEP_INTERTIME_MS;
        public const int UNDEFINED_COMMAND_UID = -1;
        public static readonly float MIN_ANIM_TIME_SEC = 0.10f;      // anims < of this will use tween system

        public static readonly int  WEIGHT_DEFAULT_PATH        = 1;
        public static readonly int  WEIGHT_ALTERNATIVE_PATH    = 500;  // a value > WEIGHT_DEFAULT_PATH so the default always wins
        /// <summary>
        /// Cost of each link, keyed by (from uid, to uid). It is built by
        /// RecalculateWeightsFunction and read by UpdateDistance.
        /// </summary>
        private Dictionary<(int, int), int> weights = new Dictionary<(int, int), int>();

        /// <summary>
        /// Returns true only when no import errors remain after initialization.
        /// </summary>
        public bool Init (ObjectSystemFacade objectSystem)
        {
            return Init (objectSystem, true);
        }

        /// <summary>
        /// The import path passes resetErrors false so that errors found while converting commands
        /// survive into the final result.
        /// </summary>
        private bool Init(ObjectSystemFacade objectSystem, bool resetErrors)
        {
            if (resetErrors)
                importErrors.Clear ();
            this.objectSystem = objectSystem;
            // This must come before the steps are indexed, because UpgradeTo040 renumbers the step
            // uids of older files.
            AdjustVersion();            // check and in case update version

            // setup steps and commands
            stepsByUidDictionary.Clear();
            foreach (DorleniaStep vstep in steps)
            {
                if (vstep.name == BASESTEP_LABEL)
                {
                    vstep.uid = BASESTEP_UID;
                }

                // When uids repeat, the first step keeps the dictionary slot. Later steps with
                // that uid are recorded as errors and cannot be found through GetStepByUid.
                if (stepsByUidDictionary.ContainsKey(vstep.uid))
                {
                    string err = string.Format ("duplicate step uid {0}", vstep.uid);
                    importErrors.Add (err);
                    Debug.LogWarning (err);
                } else
                {
                    stepsByUidDictionary[vstep.uid] = vstep;
                }
            }

            CleanCommands();
            // Clearing these lists keeps repeated Init calls from piling up entries.
            allUsedGuids.Clear ();
            usedModelGuids.Clear ();
            used2DMedias.Clear ();
            usedMaterials.Clear ();

            // Each step gets its list position. Tracking the highest uid here means later calls to
            // CreateStep hand out fresh uids: stored uids 0, 3 and 7 make the next one 8.
            for (int index = 0; index < steps.Count; index++)
            {
                var step = steps[index];
                step.Init(index, this);
                lastUsedStepUid = Mathf.Max(lastUsedStepUid, step.uid);

                // The Any check is needed because Max throws on an empty sequence.
                if (step.commands.Any())
                    lastUsedCommandUid = Mathf.Max(lastUsedCommandUid, step.commands.Max(x => x.uid));
            }
            // Weights must exist before RecalculatePreviousSteps, which looks up the weight of
            // every link it follows.
            RecalculateWeightsFunction();
            // Sets prevStep, prevExecutedStep and distanceFromBaseStep along the cheapest route
            // from the base step.
            RecalculatePreviousSteps();

            // Only steps on the main path end up enabled and in the flow. Each one's
            // prevExecutedStep is overwritten with its predecessor on that path, and the base
            // step's becomes null.
            currentFlow.Clear ();
            // default initial flow: all steps
            foreach (DorleniaStep step in steps)
                step.enabled = false;
            DorleniaStep stepPrec = null;
            foreach (DorleniaStep step in MainPathVisit ())
            {
                step.enabled = true;
                step.prevExecutedStep = stepPrec;
                stepPrec = step;
                currentFlow.Add (step);
            }

            if (procedureOptions != null)
                procedureOptions.RefreshColor ();

            // Runs after the flow is built, so that steps left off the main path can still be
            // marked reachable through branches.
            RecalculateReachability ();
            // This depends on currentFlow and prevExecutedStep, so it has to follow the flow
            // construction above.
            RecalculateTimings();

            longestPathLength = CalculateLongestPathLenght ();
            AdjustUsedLists ();

            importErrors = importErrors.Distinct ().ToList ();
            return (importErrors.Count == 0);
        }

        /// <summary>
        /// Also called after Init, to deduplicate entries added by later GetGameObject calls.
        /// </summary>
        public void AdjustUsedLists ()
        {
            allUsedGuids = allUsedGuids.Distinct ().ToList ();
            usedModelGuids = usedModelGuids.Distinct ().ToList ();
            used2DMedias = used2DMedias.Distinct ().ToList ();

            if (objectSystem != null)
            {
                usedMaterials = usedMaterials.Distinct ().Where (x => objectSystem.DoesMaterialRequireExternalFile (x)).ToList ();
            } else
            {
                usedMaterials = usedMaterials.Distinct ().ToList ();
            }
        }

        /// <summary>
        /// Set from the file's own version, before AdjustVersion overwrites it. It is true for
        /// version 0.2.0 and later.
        /// </summary>
        [XmlIgnore]
        public bool supportsParallelCommands { get; private set; } = false;

        /// <summary>
        /// Increments first and then returns, so the value -1 yields 0 and then 1, 2 and so on.
        /// </summary>
        public int GetNextStepGuid()
        {
            lastUsedStepUid++;
            return lastUsedStepUid;
        }

        public int GetNextCommandGuid()
        {
            lastUsedCommandUid++;
            return lastUsedCommandUid;
        }

        /// <summary>
        /// It logs an error on a non-empty procedure but still creates the step. Its uid comes from
        /// the step counter, so it is 0 only when no uid has been handed out yet.
        /// </summary>
        public DorleniaStep CreateBaseStep()
        {
            if (steps.Any())
                Debug.LogError("Creating base step for a not empty procedure");
            return CreateStep(BASESTEP_LABEL);
        }

        /// <summary>
        /// The new step is only returned; it is not added to steps or to the uid dictionary here.
        /// When prevStep is given, that step's link is pointed at the new uid.
        /// </summary>
        public DorleniaStep CreateStep(string stepName = DEFAULT_STEP_LABEL, DorleniaStep prevStep = null)
        {
            var step = new DorleniaStep()
            {
                name = stepName,
                uid = GetNextStepGuid()
            };
            if (prevStep != null)
            {
                prevStep.nextStepUid = step.uid;
            }
            return step;
        }

        public bool HasConditions ()
        {
            return steps.Any(s => s.hasConditions);
        }

        /// <summary>
        /// A step is reachable when a depth-first walk from the base step, following every branch,
        /// reaches it.
        /// </summary>
        public void RecalculateReachability()
        {
            // first clear
            foreach (var step in steps)
                step.reachable = false;

            // the visit mark the reachables
            foreach (var step in DepthFirstVisit(DorleniaAnimation.BASESTEP_UID))
                step.reachable = true;
        }

        /// <summary>
        /// Pairs with SetCurrentFlowByUids: the uids returned here, in flow order, can later
        /// restore the same flow.
        /// </summary>
        public List< int> GetCurrentFlowUids()
        {
            return currentFlow?.Select(s => s.uid).ToList();
        }
        /// <summary>
        /// Uids that are unknown are skipped with a warning, and the chain closes over them: for
        /// [0, 5, 9] with 5 missing, step 9's prevExecutedStep becomes step 0. Timings are not
        /// recomputed here.
        /// </summary>
        public void SetCurrentFlowByUids (List<int> uids)
        {
            foreach (var step in steps)
                step.enabled = false;
            currentFlow.Clear();
            DorleniaStep prevStep = null;
            foreach (var uid in uids)
            {
                var step = GetStepByUid (uid);
                if (step == null)
                    Debug.LogWarning (string.Format ("invalid step {0} in received status for procedure {1}", uid, name));
                else
                {
                    step.enabled = true;
                    step.prevExecutedStep = prevStep;
                    prevStep = step;
                    currentFlow.Add (step);
                }
            }
        }

        [XmlIgnore]
        public List<DorleniaStep> currentFlow = new List<DorleniaStep>();

        /// <summary>
        /// An iterative, lazy depth-first walk. A step is yielded when it is popped from the stack
        /// and skipped if it was already visited. Links to missing uids are never pushed, and a
        /// missing start yields nothing.
        /// </summary>
        public IEnumerable<DorleniaStep> DepthFirstVisit(int startStepUid = BASESTEP_UID)
        {
            if (startStepUid == DorleniaStep.NO_NEXT_STEP)
                yield break;
            if (!stepsByUidDictionary.ContainsKey(startStepUid))
                yield break;

            var visited = new HashSet<int>();
            var stack = new Stack<int>();
            stack.Push(startStepUid);

            while (stack.Count > 0)
            {
                int currentNodeUid = stack.Pop();

                if (!visited.Contains(currentNodeUid) && stepsByUidDictionary.ContainsKey(currentNodeUid))
                {
                    DorleniaStep currentStep = stepsByUidDictionary[currentNodeUid];
                    yield return currentStep;
                    visited.Add(currentNodeUid);

                    if (currentStep.hasConditions)
                    {
                        // Branches are pushed in reverse so that the first branch in the command
                        // list is popped and visited first.
                        foreach (BranchCommand branch in currentStep.commands.OfType<BranchCommand>().Reverse ())
                        {
                            if (branch.destinationStep != DorleniaStep.NO_NEXT_STEP && stepsByUidDictionary.ContainsKey(branch.destinationStep))
                            {
                                stack.Push(branch.destinationStep);
                            }
                        }
                    } else if (currentStep.nextStepUid != DorleniaStep.NO_NEXT_STEP && stepsByUidDictionary.ContainsKey(currentStep.nextStepUid))
                    {
                        stack.Push(currentStep.nextStepUid);
                    } 
                }
            }
        }

        /// <summary>
        /// Yields the flow from the first step with the given uid to the end. Because the method is
        /// lazy, the error for a uid that is not in the flow is logged only once enumeration
        /// finishes.
        /// </summary>
        public IEnumerable<DorleniaStep> CurrentPathVisit (int startingStepUi = BASESTEP_UID)
        {
            bool found = false;
            foreach (var step in currentFlow)
            {
                if (step.uid == startingStepUi)
                    found = true;
                if (found)
                    yield return step;
            }
            if (!found)
                Debug.LogError (string.Format ("starting step {0} not on the current flow", startingStepUi));
        }

        /// <summary>
        /// visit the steps using the MainBranch as flow branching choice.
        /// If also referred with branch, anyway a step is visited once
        /// </summary>
        /// <param name="startingStepUi"></param>
        /// <returns></returns>
        public IEnumerable<DorleniaStep> MainPathVisit (int startingStepUi = BASESTEP_UID)
        {
            // handles revisits (should not happen) to enforce termination
            HashSet<int> visited = new HashSet<int>();

            // Follows one link per step, so the walk is linear and stops at NO_NEXT_STEP.
            int nextToVisitUid = startingStepUi;
            // Reset at the start of every walk and set when a uid comes up a second time. It
            // therefore reflects the whole path only after the enumeration has run to completion.
            isMainPathLooping = false;
            while (nextToVisitUid != DorleniaStep.NO_NEXT_STEP)
            {
                if (!visited.Contains (nextToVisitUid))
                    visited.Add (nextToVisitUid);
                else
                {
                    isMainPathLooping = true;
                    break;
                }

                // The walk ends quietly at a link to a uid that is not indexed.
                if (!stepsByUidDictionary.ContainsKey(nextToVisitUid))
                    break;
                var step = stepsByUidDictionary[nextToVisitUid];
                yield return step;

                // At a conditional step, the walk follows the destination of the branch that
                // reports itself as the main branch.
                if (step.hasConditions)
                    nextToVisitUid = ((BranchCommand)step.commands.FirstOrDefault (c => (c as BranchCommand)?.IsMainBranch() == true)).destinationStep;
                else
                    nextToVisitUid = step.nextStepUid;
            }
        }

        /// <summary>
        /// Returns the number of steps minus one.
        /// </summary>
        int CalculateLongestPathLenght()
        {
            HasConditions();
            return steps.Count-1;
        }

        /// <summary>
        /// First, every link reachable from the base step gets WEIGHT_ALTERNATIVE_PATH. Then the
        /// links along the main path are overwritten with WEIGHT_DEFAULT_PATH. For base→A, with A
        /// branching to B (main) and C, this gives (0,A)=1, (A,B)=1 and (A,C)=500.
        /// </summary>
        private void RecalculateWeightsFunction ()
        {
            weights.Clear();
            
            // all the destinations from conditional steps are weighted as fallback option (greater than default)
            foreach (var step in DepthFirstVisit())
            {
                // This resets the shortest-path state of every reachable step, which
                // RecalculatePreviousSteps relies on before it starts.
                step.prevStep = null;
                step.distanceFromBaseStep = int.MaxValue;
                if (step.hasConditions)
                {
                    foreach (BranchCommand branch in step.commands.OfType<BranchCommand>().ToList())
                    {
                        if(branch.destinationStep != DorleniaStep.NO_NEXT_STEP) {
                            if (!weights.ContainsKey((step.uid, branch.destinationStep)))
                            {
                                weights.Add((step.uid, branch.destinationStep), DorleniaAnimation.WEIGHT_ALTERNATIVE_PATH);
                            } else
                            {
                                // there is already a connecting weight with default or fallback value, don't want to override main branches, if they ain't, take the smaller
                                weights[(step.uid, branch.destinationStep)] = Math.Min(weights[(step.uid, branch.destinationStep)], DorleniaAnimation.WEIGHT_ALTERNATIVE_PATH );
                            }
                        } 
                    }
                } else
                {
                    if (step.nextStepUid != DorleniaStep.NO_NEXT_STEP)
                    {
                        if (!weights.ContainsKey((step.uid, step.nextStepUid)))
                        {
                            weights.Add((step.uid, step.nextStepUid), DorleniaAnimation.WEIGHT_ALTERNATIVE_PATH);
                        } else
                        {
                            // there is already a connecting weight with default or fallback value, don't want to override main branches, if they ain't, take the smaller
                            weights[(step.uid, step.nextStepUid)] = Math.Min(weights[(step.uid, step.nextStepUid)], DorleniaAnimation.WEIGHT_ALTERNATIVE_PATH );
                        }
                    }
                }
            }
            // The base step has no incoming link, so it is skipped. The first real step then links
            // from uid 0.
            int prevUid = BASESTEP_UID;
            foreach (var step in MainPathVisit())
            {
                if (step.uid != BASESTEP_UID)
                {
                    weights[(prevUid, step.uid)] = DorleniaAnimation.WEIGHT_DEFAULT_PATH;
                    prevUid = step.uid;
                }
            }
        }
        
        /// <summary>
        /// This is Dijkstra's algorithm over the weighted links. Queue entries are (uid, distance).
        /// The base step must be indexed under uid 0, since the dictionary indexer throws
        /// KeyNotFoundException otherwise.
        /// </summary>
        private void RecalculatePreviousSteps()
        {
            // priority queue sorted by distance and then by uid (base step at uid 0 always gets processed first)
            SortedSet<(int, int)> prioQueue = new SortedSet<(int, int)>(Comparer<(int, int)>.Create((a, b) => a.Item2 == b.Item2 ? a.Item1.CompareTo(b.Item1) : a.Item2.CompareTo(b.Item2)));

            stepsByUidDictionary[0].distanceFromBaseStep = 0;
            prioQueue.Add((0, 0));
            
            while (prioQueue.Count > 0)
            {
                (int prevUid, _) = prioQueue.First();
                // Takes out the entry with the smallest distance. The same tuple is used to remove
                // it.
                prioQueue.Remove (prioQueue.First());

                if (stepsByUidDictionary.ContainsKey(prevUid))
                {
                    DorleniaStep stepPrev = stepsByUidDictionary[prevUid];
                    // A conditional step relaxes the link to each of its branch destinations,
                    // while a plain step relaxes only its next link.
                    if (stepPrev.hasConditions)
                    {
                        foreach (BranchCommand branch in stepPrev.commands.OfType<BranchCommand>().ToList())
                        {
                            if (branch.destinationStep != DorleniaStep.NO_NEXT_STEP && stepsByUidDictionary.ContainsKey(branch.destinationStep))
                            {
                                UpdateDistance(stepPrev, stepsByUidDictionary[branch.destinationStep], prioQueue);
                            }
                        }
                    } else
                    {
                        if (stepPrev.nextStepUid != DorleniaStep.NO_NEXT_STEP && stepsByUidDictionary.ContainsKey(stepPrev.nextStepUid))
                        {
                            UpdateDistance (stepPrev, stepsByUidDictionary[stepPrev.nextStepUid], prioQueue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the link weight to the current step's distance. Step A at distance 1 with a 500
        /// link to C offers C a distance of 501, which is kept only when it is smaller than C's
        /// present distance.
        /// </summary>
        private void UpdateDistance (DorleniaStep currentStep, DorleniaStep destinationStep, SortedSet<(int, int)> priorityQueue)
        {
            // The weights lookup expects the link to exist. RecalculateWeightsFunction builds it
            // from the same links that are walked here.
            int distanceThroughCurrent = currentStep.distanceFromBaseStep + weights[(currentStep.uid, destinationStep.uid)];

            if (distanceThroughCurrent < destinationStep.distanceFromBaseStep)
            {
                // remove the old distance from the priority queue
                if (destinationStep.distanceFromBaseStep != int.MaxValue)
                    priorityQueue.Remove ((destinationStep.uid, destinationStep.distanceFromBaseStep));

                // update the distance and previous step
                destinationStep.distanceFromBaseStep = distanceThroughCurrent;
                destinationStep.prevStep = currentStep;
                // Both predecessor fields take the shortest-path predecessor. Init later
                // overwrites prevExecutedStep for the steps on the main path.
                destinationStep.prevExecutedStep = currentStep;

                // add the new distance to the priority queue
                priorityQueue.Add ((destinationStep.uid, destinationStep.distanceFromBaseStep));
            }
        }

        /// <summary>
        /// Returns null for unknown uids instead of throwing.
        /// </summary>
        public DorleniaStep GetStepByUid(int uid)
        {
            if (stepsByUidDictionary.ContainsKey(uid))
                return stepsByUidDictionary[uid];
            return null;
        }

        public BaseCommand GetCommandByUid(int uid)
        {
            if (commandsByUidDictionary.ContainsKey(uid))
                return commandsByUidDictionary[uid];
            return null;
        }

        public void AddCommandInDictionary(BaseCommand command)
        {
            if (!commandsByUidDictionary.ContainsKey(command.uid))
                commandsByUidDictionary[command.uid] = command;
        }

        /// <summary>
        /// Walks the current flow from the base step and numbers its steps consecutively. Each
        /// non-base step starts STEP_INTERTIME_MS after its prevExecutedStep ends. If the base ends
        /// at 0, the first step starts at 100; if that step lasts 2000, it ends at 2100 and the
        /// next one starts at 2200.
        /// </summary>
        public void RecalculateTimings()
        {
            int count = 0;
            duration = 0;
            foreach (DorleniaStep step in CurrentPathVisit ())
            {
                if (step.enabled)
                {
                    step.flowStepNumber = count++;
                    if (step.isBaseStep)
                        step.RecalculateTimings(0);
                    else
                    {
                        if (step.prevExecutedStep == null)
                        {
                            var err = string.Format("prevExecutedStep of step {0} not set in procedure {1}", step.uid, name);
                            importErrors.Add(err);
                            Debug.LogWarning(err);
                            // Returning here leaves the remaining steps untimed, and duration
                            // keeps only the maximum reached so far.
                            return;
                        }
                        step.RecalculateTimings(step.prevExecutedStep.absoluteEndTime + STEP_INTERTIME_MS);
                    }
                    duration = Mathf.Max(duration, step.absoluteEndTime);
                    // A non-base step with no duration is recorded as an error, but timing
                    // continues with the next step.
                    if (!step.isBaseStep && step.duration <= 0)
                    {
                        var err = "invalid step " + step.uid + " with zero duration";
                        importErrors.Add(err);
                        Debug.LogWarning(err);
                    }
                }
            }
        }

        // reset affected part of the model 
        // (i.e. reset move/rotations/scale to null and magicPos to XML original
        public void ResetUsedModelsTransform ()
        {
            // search for model and reset every one
            foreach (var modelGuidS in usedModelGuids)
            {
                // Model guids must be decimal integers, because Int32.Parse throws on any other
                // text.
                int modelId = Int32.Parse (modelGuidS);
                DatiNave datiNave = ManagersHUB.instance.modelsMan.FindNaveById(modelId);
                if (datiNave != null)
                {
                    datiNave.ResetAllMeshesTransform(true);
                }
            }
        }


        /// <summary>
        /// retrieve game object from model guid and mesh guid
        /// </summary>
        /// <param name="modelGuid">if null/empty procedure target model is returned</param>
        /// <param name="meshIdString">empty field is for model transformation, "Root" is for the parent mesh, "All" is for all the childs recursively, otherwise find the mesh with the assigned name or guid</param>
        /// <returns></returns>
        public GameObject GetGameObject (string modelGuid, string meshIdString, out ObjectType objectType, out TransformLabel label)
        {
            // This records the requested guid before the lookup, even when it is empty or cannot
            // be resolved.
            allUsedGuids.Add (modelGuid);
            GameObject ret = null;
            label = null;
            try
            {
                if (objectSystem != null)
                {
                    ret = objectSystem.GetGameObject (modelGuid, meshIdString, out objectType, out label, meshByName);
                } else
                {
                    // for unit tests
                    objectType = ObjectType.None;
                }
            } catch (Exception e)
            {
                // exception on missed guid retrieve
                objectType = ObjectType.None;
                // A failed lookup is logged and handled as not found, with ObjectType.None.
                Debug.LogException (e);
            }
            if (ret != null && objectType == ObjectType.Model)
            {
                if (!usedModelGuids.Contains (modelGuid))
                    usedModelGuids.Add (modelGuid);
            }
            // A missing object counts as an import error only when an object system is present and
            // a guid was given. An empty guid stands for the procedure's own model.
            if (objectSystem != null && !string.IsNullOrEmpty (modelGuid) && ret == null)
            {
                importErrors.Add ("Object not found, GUID = " + modelGuid);
            }

            return ret;
        }

        /// <summary>
        /// The Version constructor throws on malformed text. A file at 0.1.0 runs FixVersion010 and
        /// UpgradeTo040, a file at 0.3.0 runs only UpgradeTo040, and both end up stored as
        /// CURRENT_VERSION.
        /// </summary>
        void AdjustVersion()
        {
            Version versionObj = new Version(version);
            Version CURRENT = new Version(CURRENT_VERSION);
            if (versionObj > CURRENT)
            {
                invalidVersion = true;
                Debug.LogWarning("Unsupported DorleniaAnimation format " + version + ", max allowed= " + CURRENT_VERSION);
                // unsupported features handled when possible
            }

            supportsParallelCommands = versionObj >= new Version("0.2.0");
            
            if (versionObj < CURRENT)
            {
                if (versionObj == new Version("0.1.0"))
                {
                    FixVersion010();
                }
                if (versionObj < new Version("0.4.0"))
                {
                    UpgradeTo040();
                }
            }

            version = CURRENT_VERSION;
        }

        /// <summary>
        /// Raises command start and end times below BASE_STEP_TIME_SEC up to that value.
        /// </summary>
        void FixVersion010()
        {
            foreach (var step in steps)
            {
                foreach (var command in step.commands)
                {
                    if (command.startTime < BASE_STEP_TIME_SEC) command.startTime = BASE_STEP_TIME_SEC;
                    if (command.endTime < BASE_STEP_TIME_SEC) command.endTime = BASE_STEP_TIME_SEC;
                }
            }
        }
        /// <summary>
        /// Renumbers the steps 0 to n-1 in list order and chains each one to the next, replacing
        /// any stored uids. Command uids count up across the whole procedure, so three steps become
        /// uids 0, 1 and 2 with next links 1, 2 and -1.
        /// </summary>
        void UpgradeTo040 ()
        {
            int uidCounterStep = -1;
            int uidCounterCommand = -1;
            foreach (var step in steps) // uids were not mandatory for steps at previous versions
            {
                step.uid = ++uidCounterStep;
                step.nextStepUid = step.uid + 1;

                foreach (var command in step.commands)
                {
                    command.SetUID(++uidCounterCommand);
                }
            }
            // Last() throws on an empty list, so this upgrade needs at least one step.
            steps.Last().nextStepUid = DorleniaStep.NO_NEXT_STEP;
        }

        /// <summary>
        /// Only steps whose first command starts after BASE_STEP_TIME_SEC have their commands
        /// cleaned, so commands timed for the base step are left as they are.
        /// </summary>
        void CleanCommands()
        {
            foreach (var step in steps)
            {
                if (step.commands.Any())
                {
                    var first = step.commands.First();
                    if (first.startTime > BASE_STEP_TIME_SEC)
                    {
                        foreach (var c in step.commands)
                            c.Clean();
                    }
                }
            }
        }

        /// <summary>
        /// By default the commands are cleaned before writing. The same cached overrides used for
        /// reading write each command as its concrete type.
        /// </summary>
        public string Serialize(bool indent = false, bool cleanCommands = true)
        {
            if (cleanCommands)
                CleanCommands();
            return XmlSerialize<DorleniaAnimation>.Serialize(this, indent, GetXmlOverrides());
        }

        /// <summary>
        /// The result of Init is not returned here; callers can inspect importErrors or
        /// invalidVersion instead.
        /// </summary>
        public static DorleniaAnimation Deserialize(string xml, ObjectSystemFacade objectSystem)
        {
            var animation = XmlSerialize<DorleniaAnimation>.Deserialize(xml, GetXmlOverrides());
            animation.Init(objectSystem);
            return animation;
        }

        /// <summary>
        /// Built once under the lock and then shared, because every call to Serialize and
        /// Deserialize needs the same overrides.
        /// </summary>
        static XmlAttributeOverrides xmlOverrides = null;
        private static object lockHandle = new object();

        /// <summary>
        /// Registers one XML element for each BaseCommand subclass on DorleniaStep.commands, so a
        /// command list with mixed types can be read and written back.
        /// </summary>
        static XmlAttributeOverrides GetXmlOverrides()
        {
            lock (lockHandle)
            {
                if (xmlOverrides != null)
                    return xmlOverrides;

                xmlOverrides = new XmlAttributeOverrides();
                Type[] derivedTypes = BaseCommand.GetDerivedTypes();

                XmlAttributes xmlAttributes = new XmlAttributes();

                foreach (Type t in derivedTypes)
                {
                    xmlAttributes.XmlElements.Add(new XmlElementAttribute(t));
                }

                xmlOverrides.Add(typeof(DorleniaStep), "commands", xmlAttributes);
            }
            return xmlOverrides;
        }

        #region OPENHMI4.0import
        /// <summary>
        /// The imported steps are appended to any existing ones. A command that is not of step type
        /// throws, while unknown sub-commands are logged and skipped. Returns the Init result.
        /// </summary>
        public bool InitFromProcedureFileFormat (ProcedureFileFormat procedure, ObjectSystemFacade objectSystem)
        {
            importErrors.Clear ();
            if (procedure == null)
            {
                Debug.LogWarning ("procedure null");
                importErrors.Add ("nothing to convert");
                return false;
            }
            draft = procedure.header.draft;
            name = procedure.displayName;
            description = procedure.data.description;
            modelGuid = procedure.header.modelGuid;
            // Forcing the oldest format makes AdjustVersion run FixVersion010 and UpgradeTo040,
            // which assigns uids and links the steps in import order.
            version = "0.1.0";   // force version to update

            foreach (DorleniaCommand command in procedure.data.Commands)
            {
                if (command.Command != DEFAULT_STEP_LABEL)  // no other types at import support
                    throw new Exception ("invalid step type " + command.Command);
                
                DorleniaCommandStep commandStep = command as DorleniaCommandStep;
                DorleniaStep newStep = new DorleniaStep { camera = new OrbitCameraData() };
                steps.Add (newStep);

                newStep.camera.pivot = commandStep.CameraData.Coordinate;
                newStep.camera.rotation = commandStep.CameraData.CameraRotation;
                newStep.camera.distance = commandStep.CameraData.CameraDistance;

				if (commandStep.ARObjectON != null && commandStep.ARObjectON.Length != 0)
				{
					newStep.ARObjectON = new List<ObjectID> (commandStep.ARObjectON.Length);
					foreach (var objData in commandStep.ARObjectON)
					{
						newStep.ARObjectON.Add(new ObjectID (objData.Guid, objData.MeshID.ToString (), 0));
					}
				}
				if (commandStep.ARObjectOFF != null && commandStep.ARObjectOFF.Length != 0)
				{
					newStep.ARObjectOFF = new List<ObjectID> (commandStep.ARObjectOFF.Length);
					foreach (var objData in commandStep.ARObjectOFF)
					{
						newStep.ARObjectOFF.Add(new ObjectID (objData.Guid, objData.MeshID.ToString (), 0));
					}
				}

				// A step counts as the base step when either its Name or its Step field holds the
				// base label.
				bool isBaseStep = commandStep.Name == BASESTEP_LABEL || commandStep.Step == BASESTEP_LABEL;
				newStep.name = isBaseStep ? BASESTEP_LABEL : ("Step " + commandStep.Step);

				// Converts bound units into seconds. A ForwardSpeed of 0.5 gives 2 seconds per
				// unit, and a speed of 0 gives positive infinity under float division.
				var substepMaxDuration = 1f / commandStep.AnimationData.ForwardSpeed;

				// Maps each priority to its cumulative end, in bound units, counting every
				// priority at or below it.
				var subStepEndTime = new Dictionary<int, float>();
				float imageDuration = 0f;
                {
					if (!isBaseStep)
					{
						// compute single substep durations by priority
						var subStepDuration = new Dictionary<int, float>();
						// For each priority, keeps the longest Bounds.y. Message, image and video
						// commands count as 0.01 so they barely affect the step length.
						foreach (var cmd in commandStep.Commands)
						{
							var eCommandObject = cmd as DorleniaCommandObject;
							if (eCommandObject != null)
							{
								float duration = eCommandObject.Bounds.y;
								if (eCommandObject is DorleniaCommandShowMessage
									|| eCommandObject is DorleniaCommandShowImage
									|| eCommandObject is DorleniaCommandShowVideo)
								{
									duration = 0.01f; // minimum possible duration for 2d medias, used in order to forget the 2D command duration for base step computation
								}
								if (subStepDuration.ContainsKey(eCommandObject.Priority))
								{
									subStepDuration[eCommandObject.Priority] = Mathf.Max(subStepDuration[eCommandObject.Priority], duration);
								}
								else
								{
									subStepDuration.Add(eCommandObject.Priority, duration);
								}
							}
						}

						// set absolute endTime for each substep including the previous
						foreach (var baseSubstep in subStepDuration)
						{
							foreach (var substep in subStepDuration)
							{
								if (substep.Key <= baseSubstep.Key)
								{
									if (subStepEndTime.ContainsKey(baseSubstep.Key))
										subStepEndTime[baseSubstep.Key] += substep.Value;
									else
										subStepEndTime.Add(baseSubstep.Key, substep.Value);
								}
							}
						}
						// find max base endTime
						foreach (var time in subStepEndTime)
						{
							imageDuration = Mathf.Max(imageDuration, time.Value);
						}
						// Continuing the example, a maximum end of 3.5 at 2 seconds per unit gives
						// a 7 second span for the 2D media commands.
						imageDuration *= substepMaxDuration;
					}

					// create the command list
					foreach (DorleniaCommand dorleniaCommand in commandStep.Commands)
					{
						switch (dorleniaCommand.Command)
						{
							// Move and rotation are merged into one MoveCommand, while scale
							// becomes a separate ScaleCommand.
							case "Transform":
								DorleniaCommandTransform cmd = (dorleniaCommand as DorleniaCommandTransform);
								var highlight = cmd.Highlight;
								
								if (cmd.CommandMoveLocal != null || cmd.CommandRotateLocal != null)
								{
									MoveCommand moveCommand = new MoveCommand();
									SetBaseCommandDataForSubStep(moveCommand, cmd, substepMaxDuration, subStepEndTime, isBaseStep);
									if (cmd.CommandMoveLocal != null)
									{
										moveCommand.moveEnabled = true;
										moveCommand.startPos = cmd.CommandMoveLocal.FromDataStruct.Coordinate;
										moveCommand.endPos = cmd.CommandMoveLocal.ToDataStruct.Coordinate;
									}
									if (cmd.CommandRotateLocal != null)
									{
										moveCommand.rotationEnabled = true;

										var rotFrom = cmd.CommandRotateLocal.FromDataStruct.CoordinateRot;
										var rotTo = cmd.CommandRotateLocal.ToDataStruct.CoordinateRot;
										moveCommand.startEulers = rotFrom.eulerAngles;
										moveCommand.endEulers = rotTo.eulerAngles;
									}
									moveCommand.highlight = highlight;
									// Clearing the flag here hands the highlight to the first
									// command created from this source command only.
									highlight = false;

									// Times are already in seconds. A move lasting 0.1 s or less
									// is made non-interactable, and RecalculateConditions then
									// ignores it.
									if (moveCommand.endTime - moveCommand.startTime <= 0.1f)
									{
										moveCommand.interactable = false;
									}

									newStep.commands.Add (moveCommand);
								}

								if (cmd.CommandScaleLocal != null)
								{
									ScaleCommand scaleCommand = new ScaleCommand();
									SetBaseCommandDataForSubStep(scaleCommand, cmd, substepMaxDuration, subStepEndTime, isBaseStep);
									// Only the x component is read, so the scale is taken as
									// uniform.
									scaleCommand.startScale = cmd.CommandScaleLocal.FromDataStruct.Coordinate.x; // supposed uniform
									scaleCommand.endScale = cmd.CommandScaleLocal.ToDataStruct.Coordinate.x; // supposed uniform
									scaleCommand.highlight = highlight;
									
									// fake 0 scaling to not uniform
									if (Mathf.Approximately(scaleCommand.startScale, 0f))
										scaleCommand.startScale = 1f;
									if (Mathf.Approximately(scaleCommand.endScale, 0f))
										scaleCommand.endScale = 1f;

									newStep.commands.Add(scaleCommand);

								}
								break;

							case "SetHighlight":
								{
									var sourceCommand = dorleniaCommand as DorleniaCommandSetHighlight;
									HighlightCommand highlightCommand = new HighlightCommand();

									SetBaseCommandDataForSubStep(highlightCommand, sourceCommand, substepMaxDuration, subStepEndTime, isBaseStep);
									highlightCommand.applyToChildrens = true;
									highlightCommand.keepEnabled = sourceCommand.Active;
									newStep.commands.Add(highlightCommand);
									break;
								}

							case "SetActive":
								{
									var sourceCommand = dorleniaCommand as DorleniaCommandSetActive;
									SetActiveCommand setActiveCommand = new SetActiveCommand();
									SetBaseCommandDataForSubStep(setActiveCommand, sourceCommand, substepMaxDuration, subStepEndTime, isBaseStep);
									setActiveCommand.startVisible = sourceCommand.ActiveSelf;
									setActiveCommand.endVisible = sourceCommand.Active;
									newStep.commands.Add(setActiveCommand);
									break;
								}

							case "ShowMessage":
								{
									var sourceCommand = dorleniaCommand as DorleniaCommandShowMessage;
									Show2DMessageCommand show2DCommand = new Show2DMessageCommand();
									// 2D media commands span the whole step, from 0 to the
									// computed media duration.
									SetBaseCommandDataForFullStep(show2DCommand, sourceCommand, imageDuration, isBaseStep);
									show2DCommand.message = sourceCommand.Message;
									show2DCommand.SetObjectID(null);
									newStep.commands.Add(show2DCommand);
									break;
								}

							case "ShowImage":
								{
									var sourceCommand = dorleniaCommand as DorleniaCommandShowImage;
									Show2DImageCommand show2DCommand = new Show2DImageCommand();
									SetBaseCommandDataForFullStep(show2DCommand, sourceCommand, imageDuration, isBaseStep);
									show2DCommand.image = sourceCommand.Image;
									show2DCommand.SetObjectID(null);
									newStep.commands.Add(show2DCommand);
									break;
								}

							case "ShowVideo":
								{
									var sourceCommand = dorleniaCommand as DorleniaCommandShowVideo;
									Show2DVideoCommand show2DCommand = new Show2DVideoCommand();
									SetBaseCommandDataForFullStep(show2DCommand, sourceCommand, imageDuration, isBaseStep);
									// Videos last at least 10 seconds: a span of 0 to 7 becomes 0
									// to 10.
									if (show2DCommand.endTime - show2DCommand.startTime < 10f)
                                    {
										show2DCommand.endTime = show2DCommand.startTime + 10f;
                                    }
									show2DCommand.video = sourceCommand.Video;
									show2DCommand.SetObjectID(null);
									newStep.commands.Add(show2DCommand);
									break;
								}

							case "SetDoubleMesh":
								{
									var sourceCommand = dorleniaCommand as DorleniaCommandSetDoubleMesh;
									SetDoubleFaceCommand doubleFaceCommand = new SetDoubleFaceCommand();
									SetBaseCommandDataForSubStep(doubleFaceCommand, sourceCommand, substepMaxDuration, subStepEndTime, isBaseStep);
									doubleFaceCommand.endDoubleFace = sourceCommand.Active;
									newStep.commands.Add(doubleFaceCommand);
									break;
								}

							// Unknown command types are skipped and recorded as errors, and the
							// conversion goes on.
							default:
								var err = "unmanaged command type " + dorleniaCommand.Command;
								Debug.LogWarning(err);
								importErrors.Add(err);
								break;
						}
					}
                }
			}

			// This upgrades the forced 0.1.0 version. The AdjustVersion call inside Init then
			// finds CURRENT_VERSION, so it only sets supportsParallelCommands to true.
			AdjustVersion ();
            // Passing false keeps the conversion errors gathered above.
            return Init (objectSystem, false); 
        }

        /// <summary>
        /// A command starts where the nearest lower priority that has an entry ends. With the ends
        /// above, a priority 3 command with bounds (0.2, 1.0) at 2 s per unit runs from
        /// (1.5+0.2)*2=3.4 to (1.5+1.0)*2=5.0. Priority 0 starts at 0.
        /// </summary>
        void SetBaseCommandDataForSubStep (BaseCommand command, DorleniaCommandObject dalvatroCommand, float substepMaxDuration, Dictionary<int, float> subStepEndTime, bool isBaseStep = false)
        {
            command.SetObjectID (dalvatroCommand.Obj.Guid, dalvatroCommand.Obj.MeshID.ToString (), 0);
            float subStepStartTime = 0f;
            if (dalvatroCommand.Priority > 0)
            {
                for (int i=dalvatroCommand.Priority-1; i>=0; i--)
				{
					if (subStepEndTime.ContainsKey(i))
					{
						subStepStartTime = subStepEndTime[i];
						break;
                    }
				}
            }
            if (isBaseStep)
            {
				// Base step commands get the marker time for both start and end.
				command.startTime = command.endTime = BASE_STEP_TIME_SEC;
			} else
            {
				command.startTime = (subStepStartTime + dalvatroCommand.Bounds.x) * substepMaxDuration;
				command.endTime = (subStepStartTime + dalvatroCommand.Bounds.y) * substepMaxDuration;
            }
        }
        /// <summary>
        /// Commands shown across the full step run from 0 to stepEndTime, or carry the base step
        /// marker when they belong to the base step.
        /// </summary>
        void SetBaseCommandDataForFullStep(BaseCommand command, DorleniaCommandObject dalvatroCommand, float stepEndTime, bool isBaseStep = false)
        {
            command.SetObjectID(dalvatroCommand.Obj.Guid, dalvatroCommand.Obj.MeshID.ToString(), 0);
            if (isBaseStep)
            {
                command.startTime = command.endTime = BASE_STEP_TIME_SEC;
            } else
            {
                command.startTime = 0f;
                command.endTime = stepEndTime;
            }
        }

        #endregion
    }
}
