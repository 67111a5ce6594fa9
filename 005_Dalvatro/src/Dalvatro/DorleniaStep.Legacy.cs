using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dalvatro
{
    /// <summary>
    /// a step is a sequence of commands that must be all executed
    /// in serial or parallel way in acoordance with its command list
    /// commands ModifiyPath don't make a visual step but just performs
    /// a change in procedure path to go to another step
    /// </summary>
    public partial class DorleniaStep
    {
        /// <summary>
        /// the main camera pivot needed to draw at its best for the user
        /// the object seen on screen. If this is not available it is ignored and the camera keeps its last position freely
        /// </summary>
        public CameraInfo camera = new CameraInfo();

        /// <summary>
        /// this is the step identifier in the xml file specification. The value is both the
        /// step name in the user UI (if name is empty) and the uid for step redirections (ModifyPath commands).
        /// The text vakue is arbitrary (i.e. "Unscrew the upper part") and no restriction apply for string characters
        /// to be technically valid;
        /// however a ";" section separator is allowed and the UI will be populated with just the first part
        /// while the rest of the text is reserved for operator usage (i.e. execute substeps, task assignements...)
        /// </summary>
        public int uid = -1;
        /// <summary>
        /// The step this one goes to when it has no conditions. -1 ends the path. Conditional steps
        /// use their BranchCommand destinations instead.
        /// </summary>
        public int nextStepUid = -1;
        /// <summary>
        /// during the command iteration runtime, it's necessary to provide a label length for ui buttons drawing
        /// so they can be placed as expected according their actual (duration) width. Since font kerning
        /// is modified during the runtime, due to the need of supporting multiple languages,
        /// a significant approximation is used to compute the lenght, instead of using the
        /// standard text mesh auto size illgoical feature
        /// 0 means uncomputed and it carries a penalty at timing calculation time
        /// if you change step name check this field to be zero so it will be re-computed
        /// </summary>
        public float labelLenght;

        /// <summary>
        /// Serialized as one element per concrete command type through the overrides built by
        /// DorleniaAnimation.GetXmlOverrides. Command uids are expected to be unique within the
        /// procedure.
        /// </summary>
        public List<BaseCommand> commands = new List<BaseCommand>();
        /// <summary>
        /// AR runtime: add these objects to scene
        /// </summary>
        public List<ObjectID> ARObjectON;
        /// <summary>
        /// AR runtime: remove these objects to scene
        /// </summary>
        public List<ObjectID> ARObjectOFF;
        /// <summary>
        /// is the step active (includeded in the procedure path) or not
        /// </summary>
        [XmlIgnore]
        public bool enabled;
        /// <summary>
        /// is the step reachable at least from one path
        /// </summary>
        [XmlIgnore]
        public bool reachable = false;
        /// <summary>
        /// the ordering ignoring disabled steps because of filtering
        /// </summary>
        [XmlIgnore]
        public int flowStepNumber;
    }
}
