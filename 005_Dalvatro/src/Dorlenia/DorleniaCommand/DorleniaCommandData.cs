/*
 * Defines a command tree that a visitor walks, plus a holder for one object's animation state.
 * Blocks and steps are parent commands that hold arrays of child commands; the leaves are object
 * commands that move or rotate an object, and some of them carry live, grab-driven settings. Each
 * class's AcceptStart calls its own visitor hook before its base class's hook, while AcceptEnd
 * calls the base first. Start hooks therefore run from the most specific class to the most
 * general, and end hooks run in the reverse order. Neither method visits a parent's Commands.
 */
using System;
using UnityEngine;

namespace Dorlenia.DorleniaCommand
{
    /// <summary>
    /// Holds an object's start, reference, local and final transform values, plus the two matrices
    /// it was built with; only the constructors can set those matrices.
    /// </summary>
    public class ObjectAnimateData
    {
        public Vector3 DefinedStartPosition { get; set; }
        public Vector3 DefinedRefPosition { get; set; }
        public Quaternion DefinedStartRotation { get; set; }
        public Quaternion DefinedRefRotation { get; set; }
        public Vector3 DefinedStartScale { get; set; }
        public Vector3 DefinedRefScale { get; set; }
        public Vector3 LocalDisplacement { get; set; }
        public Quaternion LocalRotation { get; set; }
        public Vector3 LocalScale { get; set; }
        public Matrix4x4 WorldToLocalMatrix { get; private set; }
        public Matrix4x4 LocalToWorldMatrix { get; private set; }
        public Boolean IsEvaluated { get; set; }
        public Boolean IsRef { get; set; }
        public Boolean EqualRef { get; set; }
        public Vector3 FinalFrom { get; set; }
        public Quaternion FinalFromQ { get; set; }
        public Vector3 FinalFromSca { get; set; }
        public Vector3 FinalTo { get; set; }
        public Quaternion FinalToQ { get; set; }
        public Vector3 FinalToSca { get; set; }

        public ObjectAnimateData(Matrix4x4 _WorldToLocalMatrix, Matrix4x4 _LocalToWorldMatrix)
        {
            // Start position and rotation begin as NaN, while every other vector and quaternion,
            // DefinedStartScale included, keeps its default zero value.
            DefinedStartPosition = new Vector3(float.NaN, float.NaN, float.NaN);
            DefinedStartRotation = new Quaternion(float.NaN, float.NaN, float.NaN, float.NaN);
            WorldToLocalMatrix = _WorldToLocalMatrix;
            LocalToWorldMatrix = _LocalToWorldMatrix;
            IsEvaluated = false;
            IsRef = false;
            EqualRef = false;
        }

        /// <summary>
        /// Copies every value except the Final* results, which stay at their defaults in the copy.
        /// </summary>
        public ObjectAnimateData(ObjectAnimateData animateData)
        {
            DefinedStartPosition = animateData.DefinedStartPosition;
            DefinedRefPosition = animateData.DefinedRefPosition;
            DefinedStartRotation = animateData.DefinedStartRotation;
            DefinedRefRotation = animateData.DefinedRefRotation;
            LocalDisplacement = animateData.LocalDisplacement;
            LocalRotation = animateData.LocalRotation;
            LocalScale = animateData.LocalScale;
            DefinedStartScale = animateData.DefinedStartScale;
            DefinedRefScale = animateData.DefinedRefScale;
            WorldToLocalMatrix = animateData.WorldToLocalMatrix;
            LocalToWorldMatrix = animateData.LocalToWorldMatrix;
            IsEvaluated = animateData.IsEvaluated;
            IsRef = animateData.IsRef;
            EqualRef = animateData.EqualRef;
        }
    }


    public abstract class DorleniaCommand
    {
        public string Command;

        /// <summary>
        /// Command holds the type name that each subclass passes, such as "Block" or "MoveGlobal".
        /// </summary>
        public DorleniaCommand(string command)
        {
            Command = command;
        }

        public virtual void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitCommandStart(this);
        }
        public virtual void AcceptEnd(DorleniaCommandVisitor visitor)
        {
            visitor.VisitCommandEnd(this);
        }

        /// <summary>
        /// No class here overrides this, so every command reports itself valid.
        /// </summary>
        public virtual bool IsValid()
        {
            return true;
        }
    }

    /// <summary>
    /// Adds child commands, objects to switch on and off, PlayNext and MaxPriority to a command.
    /// </summary>
    public abstract class DorleniaCommandParent : DorleniaCommand
    {
        public DorleniaCommand[] Commands;
        public ObjectData[] ARObjectON;
        public ObjectData[] ARObjectOFF;
        public bool PlayNext;
        /// <summary>
        /// Only the step constructor sets MaxPriority, and only the block built from a step copies
        /// it; otherwise it stays 0.
        /// </summary>
        internal int MaxPriority;

        public DorleniaCommandParent(string command) : base(command)
        {
        }

        public DorleniaCommandParent(string command, DorleniaCommand[] commands, bool playNext) : base(command)
        {
            Commands = commands;
            PlayNext = playNext;
        }

        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitParentStart(this);
            base.AcceptStart(visitor);
        }
        public override void AcceptEnd(DorleniaCommandVisitor visitor)
        {
            // Calling the base first mirrors the start order; for a DorleniaCommandLiveStep the
            // end hooks run CommandEnd, ParentEnd, StepEnd, LiveStepEnd.
            base.AcceptEnd(visitor);
            visitor.VisitParentEnd(this);
        }
    }

    public class DorleniaCommandBlock : DorleniaCommandParent
    {
        public string id;
        public string description;
        public bool IsSameCommand;

        /// <summary>
        /// A default block has no children, PlayNext false and a single space as id and
        /// description.
        /// </summary>
        public DorleniaCommandBlock()
            : base("Block", new DorleniaCommand[0], false)
        {
            id = " ";
            description = " ";
        }

        public DorleniaCommandBlock(DorleniaCommand[] commands, string id, string description)
            : base("Block", commands, false)
        {
            this.id = id;
            this.description = description;
        }

        /// <summary>
        /// Converts a step into a block: the step's Name becomes id, Step becomes description, and
        /// the same Commands array is shared rather than copied. PlayNext is false whatever the
        /// step's value was, and camera data, animation data and tags are not carried over.
        /// </summary>
        public DorleniaCommandBlock(DorleniaCommandStep command)
            : base("Block", command.Commands, false)
        {
            id = command.Name;
            description = command.Step;
            MaxPriority = command.MaxPriority;
            ARObjectON = command.ARObjectON;
            ARObjectOFF = command.ARObjectOFF;
        }

        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitBlockStart(this);
            base.AcceptStart(visitor);
        }
        public override void AcceptEnd(DorleniaCommandVisitor visitor)
        {
            base.AcceptEnd(visitor);
            visitor.VisitBlockEnd(this);
        }
    }

    /// <summary>
    /// Names a step and carries its camera and animation settings; its MaxPriority is the highest
    /// Priority among its direct object children.
    /// </summary>
    public class DorleniaCommandStep : DorleniaCommandParent
    {
        public string Step;
        public string ActionLabel;
        public string Name;
        public CameraDataStruct CameraData;
        public AnimationDataStruct AnimationData;
        internal string[] Tags;

        /// <summary>
        /// PlayNext comes from the animation data. Camera and animation data are copied through
        /// their copy constructors, while tags and commands are stored as given. commands must not
        /// be null, because the loop below reads it.
        /// </summary>
        public DorleniaCommandStep(string step, string actionLabel, string name, CameraDataStruct cameraData, AnimationDataStruct animationData, string[] tags, DorleniaCommand[] commands)
            : base("Step", commands, animationData.PlayNext)
        {
            Step = step;
            ActionLabel = actionLabel;
            Name = name;
            CameraData = new CameraDataStruct(cameraData);
            AnimationData = new AnimationDataStruct(animationData);
            Tags = tags;
            // Only DorleniaCommandObject entries count toward the priority; other entries are
            // skipped. With no such entries, MaxPriority stays at
            // -100.
            int maxPriority = -100;
            foreach (DorleniaCommand cmd in commands)
            {
                DorleniaCommandObject obj = cmd as DorleniaCommandObject;
                // For example, object children with priorities 2 and 5 plus one block child give
                // 5.
                if (obj != null && obj.Priority > maxPriority)
                {
                    maxPriority = obj.Priority;
                }
            }
            MaxPriority = maxPriority;
        }

        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitStepStart(this);
            base.AcceptStart(visitor);
        }
        public override void AcceptEnd(DorleniaCommandVisitor visitor)
        {
            base.AcceptEnd(visitor);
            visitor.VisitStepEnd(this);
        }
    }

    /// <summary>
    /// Adds only the LiveStep visitor hooks; all data handling is the step's.
    /// </summary>
    public class DorleniaCommandLiveStep : DorleniaCommandStep
    {
        public DorleniaCommandLiveStep(string step, string actionLabel, string name, CameraDataStruct cameraData, AnimationDataStruct animationData, string[] tags, DorleniaCommand[] commands) :
            base(step, actionLabel, name, cameraData, animationData, tags, commands) { }

        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitLiveStepStart(this);
            base.AcceptStart(visitor);
        }
        public override void AcceptEnd(DorleniaCommandVisitor visitor)
        {
            base.AcceptEnd(visitor);
            visitor.VisitLiveStepEnd(this);
        }
    }

    /// <summary>
    /// A leaf that names a step to call; it is not a parent and holds no children.
    /// </summary>
    public class DorleniaCommandCallStep : DorleniaCommand
    {
        public string Name;
        public bool IsPreStep;

        public DorleniaCommandCallStep(string name) : base("CallStep")
        {
            Name = name;

            // For PreStep commands, after loading CallStep commands, references to target objects will no longer persist.
            IsPreStep = true;
        }
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitCallStepStart(this);
            base.AcceptStart(visitor);
        }
        public override void AcceptEnd(DorleniaCommandVisitor visitor)
        {
            base.AcceptEnd(visitor);
            visitor.VisitCallStepEnd(this);
        }
    }

    public abstract class DorleniaCommandObject : DorleniaCommand
    {
        public ObjectData Obj;
        public Vector2 Bounds;
        public int Priority;
        public bool IsPreStep;
        public bool IsDirectional;
        public DorleniaCommandDirection AllowedDirection;
        internal bool IsDataAssigend;

        /// <summary>
        /// Full constructor; IsPreStep stays false and AllowedDirection stays at the enum's
        /// default.
        /// </summary>
        public DorleniaCommandObject(string command, ObjectData obj, Vector2 bounds, int priority) : base(command)
        {
            Obj = obj;
            Bounds = bounds;
            Priority = priority;
            IsDataAssigend = false;
            IsDirectional = false;
        }

        /// <summary>
        /// Name-only constructor, used by the name-only animate constructor: no object, zero bounds
        /// and priority 0.
        /// </summary>
        public DorleniaCommandObject(string command) : base(command)
        {
            Obj = null;
            Bounds = Vector2.zero;
            Priority = 0;
            IsDataAssigend = false;
            IsDirectional = false;
        }

        /// <summary>
        /// Object commands do not override AcceptEnd, so their end visit is only VisitCommandEnd.
        /// </summary>
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitObject(this);
            base.AcceptStart(visitor);
        }
    }

    public abstract class DorleniaCommandObjectAnimate : DorleniaCommandObject
    {
        public bool Highlight;
        internal bool IsLink;
        internal bool LinkBackward;
        public SpaceDataStruct FromDataStruct;
        public SpaceDataStruct ToDataStruct;
        internal ObjectAnimateData FromToAnimateData;
        internal DorleniaCommandObjectAnimate LinkCommand;

        public DorleniaCommandObjectAnimate(string command, ObjectData obj, Vector2 bounds, int priority, SpaceDataStruct _fromDataStruct, SpaceDataStruct _toDataStruct, bool highlight = true) :
            base(command, obj, bounds, priority)
        {
            FromDataStruct = _fromDataStruct;
            ToDataStruct = _toDataStruct;
            Highlight = highlight;
            // FromToAnimateData and LinkCommand start null and IsLink starts false; neither
            // constructor here sets them to anything else.
            FromToAnimateData = null;
            LinkBackward = false;

            IsLink = false;
            LinkCommand = null;
        }

        /// <summary>
        /// The full constructor's highlight defaults to true, but this one sets Highlight false and
        /// creates empty from and to structs.
        /// </summary>
        public DorleniaCommandObjectAnimate(string command) : base(command)
        {
            FromDataStruct = new SpaceDataStruct();
            ToDataStruct = new SpaceDataStruct();
            Highlight = false;
            FromToAnimateData = null;
            LinkBackward = false;

            IsLink = false;
            LinkCommand = null;
        }

        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitObjectAnimate(this);
            base.AcceptStart(visitor);
        }
    }

    /// <summary>
    /// Adds checkpoint and grabpoint transform data, axis constraints and ghost settings to an
    /// animate command; the checkpoint and grabpoint animate data start null.
    /// </summary>
    public abstract class DorleniaCommandObjectLiveAnimate : DorleniaCommandObjectAnimate
    {
        public ObjectData GhostObjData;
        public ObjectData GrabObjData;
        public SpaceDataStruct CkptDataStruct;
        public SpaceDataStruct GrptDataStruct;
        internal ObjectAnimateData CkptAnimateData;
        internal ObjectAnimateData GrptAnimateData;
        public Vector4 AxesConstr;
        public bool Ghost;
        public bool IsUsedCheckpoint;
        public bool IsUsedGrabpoint; // Grabpoint is Ghost's offset from the grabbing pose.
        public bool IsGrabpointOnCentroid;
        public float GrabpointScale;

        public DorleniaCommandObjectLiveAnimate(string command, ObjectData obj, Vector2 bounds, int priority, SpaceDataStruct _fromDataStruct, SpaceDataStruct _toDataStruct,
            SpaceDataStruct _ckptDataStruct, SpaceDataStruct _grptDataStruct, Vector4 axesConstr, float grptScale, bool[] grptActiveData, bool ckptActiveData = false, bool highlight = true,
            bool ghost = true) :
            base(command, obj, bounds, priority, _fromDataStruct, _toDataStruct, highlight)
        {
            Ghost = ghost;
            IsUsedCheckpoint = ckptActiveData;
            GrabpointScale = grptScale;
            // grptActiveData needs at least two entries: index 0 sets IsUsedGrabpoint and index 1
            // sets IsGrabpointOnCentroid. A shorter or null array throws.
            IsUsedGrabpoint = grptActiveData[0];
            IsGrabpointOnCentroid = grptActiveData[1];
            CkptDataStruct = _ckptDataStruct;
            GrptDataStruct = _grptDataStruct;

            // Normalizes w to 1 or 2: an input of 0 or 1 maps to 1, and anything else maps to 2.
            // For example, (1,0,1,0) stores w = 1 and (1,0,1,0.5) stores w = 2. axesConstr is a
            // copy, so the caller's vector is unchanged.
            if (axesConstr.w != 0 && axesConstr.w != 1)
            {
                axesConstr.w = 2;
            }
            else
            {
                axesConstr.w = 1;   // Assume that axesConstr=(0,0,0,0)=(1,1,1,0) is short hand of (1,1,1,1).
            }

            AxesConstr = axesConstr;
        }
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitObjectLiveAnimate(this);
            base.AcceptStart(visitor);
        }
    }

    /// <summary>
    /// Differs from its base only by its command name and visitor hook; its start hooks run
    /// MoveGlobal, ObjectAnimate, Object, CommandStart.
    /// </summary>
    public class DorleniaCommandMoveGlobal : DorleniaCommandObjectAnimate
    {
        public DorleniaCommandMoveGlobal(ObjectData obj, Vector2 bounds, int priority, SpaceDataStruct fromDataStruct, SpaceDataStruct toDataStruct, bool highlight) :
            base("MoveGlobal", obj, bounds, priority, fromDataStruct, toDataStruct, highlight)
        {
        }

        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitMoveGlobal(this);
            base.AcceptStart(visitor);
        }
    }

    public class DorleniaCommandMoveLocal : DorleniaCommandObjectAnimate
    {
        public DorleniaCommandMoveLocal(ObjectData obj, Vector2 bounds, int priority, SpaceDataStruct fromDataStruct, SpaceDataStruct toDataStruct, bool highlight) :
            base("MoveLocal", obj, bounds, priority, fromDataStruct, toDataStruct, highlight)
        {
        }

        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitMoveLocal(this);
            base.AcceptStart(visitor);
        }
    }

    public class DorleniaCommandMoveLocalTo : DorleniaCommandObjectAnimate
    {
        public DorleniaCommandMoveLocalTo(ObjectData obj, Vector2 bounds, int priority, SpaceDataStruct fromDataStruct, SpaceDataStruct toDataStruct, bool highlight) :
            base("MoveLocalTo", obj, bounds, priority, fromDataStruct, toDataStruct, highlight)
        {
        }

        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitMoveLocalTo(this);
            base.AcceptStart(visitor);
        }
    }

    public class DorleniaCommandMoveLocalOn : DorleniaCommandObjectAnimate
    {
        /// <summary>
        /// The parameterless form goes through the name-only base, so Obj is null, priority is 0
        /// and Highlight is false.
        /// </summary>
        public DorleniaCommandMoveLocalOn() : base("MoveLocalOn")
        {
        }

        public DorleniaCommandMoveLocalOn(ObjectData obj, Vector2 bounds, int priority, SpaceDataStruct fromDataStruct, SpaceDataStruct toDataStruct, bool highlight) :
            base("MoveLocalOn", obj, bounds, priority, fromDataStruct, toDataStruct, highlight) { }

        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitMoveLocalOn(this);
            base.AcceptStart(visitor);
        }
    }

    public class DorleniaCommandMoveLocalLive : DorleniaCommandObjectLiveAnimate
    {
        public Vector2[] AxesLimit;

        public DorleniaCommandMoveLocalLive(ObjectData obj, Vector2 bounds, int priority,
            SpaceDataStruct FromDataStruct, SpaceDataStruct ToDataStruct, SpaceDataStruct CkptDataStruct, SpaceDataStruct GrptDataStruct,
            Vector4 axesConstr, Vector2[] axesLimit, float grptScale, bool[] grptActiveData, bool ckptActiveData, bool highlight,
            bool ghost) :
            base("MoveLocalLive", obj, bounds, priority, FromDataStruct, ToDataStruct, CkptDataStruct, GrptDataStruct,
                axesConstr, grptScale, grptActiveData, ckptActiveData, highlight, ghost)
        {
            // AxesLimit is stored as given; its length is not checked against the axis constraint.
            AxesLimit = axesLimit;
        }

        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitMoveLocalLive(this);
            base.AcceptStart(visitor);
        }
    }

    /// <summary>
    /// Like the move commands, this differs only by its command name and its VisitRotateGlobal
    /// hook.
    /// </summary>
    public class DorleniaCommandRotateGlobal : DorleniaCommandObjectAnimate
    {
        public DorleniaCommandRotateGlobal(ObjectData obj, Vector2 bounds, int priority, SpaceDataStruct fromDataStruct, SpaceDataStruct toDataStruct, bool highlight) :
            base("RotateGlobal", obj, bounds, priority, fromDataStruct, toDataStruct, highlight)
        {
        }

        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitRotateGlobal(this);
            base.AcceptStart(visitor);
        }
    }

    public class DorleniaCommandRotateLocal : DorleniaCommandObjectAnimate
    {
        public DorleniaCommandRotateLocal(ObjectData obj, Vector2 bounds, int priority, SpaceDataStruct fromDataStruct, SpaceDataStruct toDataStruct, bool highlight) :
            base("RotateLocal", obj, bounds, priority, fromDataStruct, toDataStruct, highlight)
        {
        }

        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitRotateLocal(this);
            base.AcceptStart(visitor);
        }
    }

}
