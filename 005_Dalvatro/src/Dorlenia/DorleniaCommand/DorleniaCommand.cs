using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

namespace Dorlenia.DorleniaCommand
{
    /// <summary>
    /// Command to define a rotation  for the object to another local 3D coordinates
    /// </summary>
    [Serializable]
    public class DorleniaCommandRotateLocalTo : DorleniaCommandObjectAnimate
    {
        /// <summary>
        /// Constructor for the dorlenia command RotL2
        /// </summary>
        /// <param name="obj">Object-Type to identify (probably split to "ResultObject" and "SceneObject"</param>
        /// <param name="bounds">Set the pixel-bounds of the command</param>
        /// <param name="priority">Priority to determine the execution-time, which is executed first</param>
        /// <param name="fromDataStruct">Defines the from Rotation as Quaternion and as Vector (can be "null" or "0")</param>
        /// <param name="toDataStruct">Defines the to Rotation as Quaternion and as Vector</param>
        /// <param name="highlight">Defines if the object will be highlighted before the animation</param>
        public DorleniaCommandRotateLocalTo(ObjectData obj, Vector2 bounds, int priority, SpaceDataStruct fromDataStruct, SpaceDataStruct toDataStruct, bool highlight) :
            base("RotateLocalTo", obj, bounds, priority, fromDataStruct, toDataStruct, highlight) { }

        /// <summary>
        /// Convenient function, which is inherited from the accept-visitor-pattern, which is sending all relevant data to the visitor for command-execution. 
        /// </summary>
        /// <param name="visitor">base visitor to visit and handle the "accept/start" of the command. This visitor will be delegated to the execution manager (DorleniaCommandExecutionManager) </param>
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            // The specific visit runs before the base accept, so the visitor handles this command
            // type before the shared handling.
            visitor.VisitRotateLocalTo(this);
            base.AcceptStart(visitor);
        }
    }

    /// <summary>
    /// Command to acitvate an already set rotation  object manipulation based on the defined angles of the ROT-script. 
    /// </summary>    
    [Serializable]
    public class DorleniaCommandRotateLocalOn : DorleniaCommandObjectAnimate
    {
        /// <summary>
        /// Empty Constructor for the dorlenia command RotLOn
        /// </summary>
        public DorleniaCommandRotateLocalOn() : base("RotateLocalOn") { }

        /// <summary>
        /// Constructor for the dorlenia command RotLOn
        /// </summary>
        /// <param name="obj">Object-Type to identify (probably split to "ResultObject" and "SceneObject"</param>
        /// <param name="bounds">Set the pixel-bounds of the command</param>
        /// <param name="priority">Priority to determine the execution-time, which is executed first</param>
        /// <param name="fromDataStruct">Defines the from Rotation as Quaternion and as Vector (can be "null" or "0")</param>
        /// <param name="toDataStruct">Defines the to Rotation as Quaternion and as Vector</param>
        /// <param name="highlight">Defines if the object will be highlighted before the animation</param>
        public DorleniaCommandRotateLocalOn(ObjectData obj, Vector2 bounds, int priority, SpaceDataStruct fromDataStruct, SpaceDataStruct toDataStruct, bool highlight) :
            base("RotateLocalOn", obj, bounds, priority, fromDataStruct, toDataStruct, highlight) { }

        /// <summary>
        /// Convenient function, which is inherited from the accept-visitor-pattern, which is sending all relevant data to the visitor for command-execution. 
        /// </summary>
        /// <param name="visitor">base visitor to visit and handle the "accept/start" of the command. This visitor will be delegated to the execution manager (DorleniaCommandExecutionManager) </param>
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitRotateLocalOn(this);
            base.AcceptStart(visitor);
        }
    }

    /// <summary>
    /// Command to decouple the rotation between continuous and live animation
    /// </summary>
    [Serializable]
    public class DorleniaCommandRotateLocalLive : DorleniaCommandObjectLiveAnimate
    {
        /// <summary>
        /// One limit pair per axis, stored as given; it is not copied or checked against the number
        /// of constrained axes.
        /// </summary>
        public Vector2[] AxesLimit;

        /// <summary>
        /// Constructor for the dorlenia command claLive
        /// </summary>
        /// <param name="obj">Object-Type to identify (probably split to "ResultObject" and "SceneObject"</param>
        /// <param name="bounds">Set the pixel-bounds of the command</param>
        /// <param name="priority">Priority to determine the execution-time, which is executed first</param>
        /// <param name="FromDataStruct">Defines the from Position as Quaternion and as Vector (can be "null" or "0")</param>
        /// <param name="ToDataStruct">Defines the to Position as Quaternion and as Vector</param>
        /// <param name="CkptDataStruct">Defines the Checkpoint-Position as Quaternion and as Vector</param>
        /// <param name="GrptDataStruct">Defines the Guidepoint-Position as Quaternion and as Vector</param>
        /// <param name="axesConstrain">Defines which axes will be manipulated via Live-Command</param>
        /// <param name="axesLimit">Defines the limits of the axes rotations</param>
        /// <param name="grptScale">Defines the guidepoint scale</param>
        /// <param name="grptActiveData">Defines which axis will be limited</param>
        /// <param name="ckptActiveData">Defines if checkpoints will be active</param>
        /// <param name="highlight">Defines if the object will be highlighted before the animation</param>
        /// <param name="ghost">Defines if the guidepoint will be highlighted</param>
        public DorleniaCommandRotateLocalLive(ObjectData obj, Vector2 bounds, int priority, SpaceDataStruct FromDataStruct, SpaceDataStruct ToDataStruct,
            SpaceDataStruct CkptDataStruct, SpaceDataStruct GrptDataStruct, Vector4 axesConstrain, Vector2[] axesLimit,
            float grptScale, bool[] grptActiveData, bool ckptActiveData, bool highlight, bool ghost) :
            base("RotateLocalLive", obj, bounds, priority, FromDataStruct, ToDataStruct, CkptDataStruct, GrptDataStruct, axesConstrain,
               grptScale, grptActiveData, ckptActiveData, highlight, ghost)
        {
            // The array is kept by reference, so later changes by the caller show up in this
            // command.
            AxesLimit = axesLimit;
        }

        /// <summary>
        /// Convenient function, which is inherited from the accept-visitor-pattern, which is sending all relevant data to the visitor for command-execution. 
        /// </summary>
        /// <param name="visitor">base visitor to visit and handle the "accept/start" of the command. This visitor will be delegated to the execution manager (DorleniaCommandExecutionManager) </param>
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitRotateLocalLive(this);
            base.AcceptStart(visitor);
        }
    }

    /// <summary>
    /// Command to scale an relative local 3D coordinate to a global 3D coordinate for the object 
    /// </summary>
    [Serializable]
    public class DorleniaCommandScaleGlobal : DorleniaCommandObjectAnimate
    {
        /// <summary>
        /// Constructor for the dorlenia command SCLg
        /// </summary>
        /// <param name="obj">Object-Type to identify (probably split to "ResultObject" and "SceneObject"</param>
        /// <param name="bounds">Set the pixel-bounds of the command</param>
        /// <param name="priority">Priority to determine the execution-time, which is executed first</param>
        /// <param name="fromDataStruct">Defines the from scale as Quaternion and as Vector (can be "null" or "0")</param>
        /// <param name="toDataStruct">Defines the to scale as Quaternion and as Vector</param>
        /// <param name="highlight">Defines if the object will be highlighted before the animation</param>
        public DorleniaCommandScaleGlobal(ObjectData obj, Vector2 bounds, int priority, SpaceDataStruct fromDataStruct, SpaceDataStruct toDataStruct, bool highlight) :
            base("ScaleGlobal", obj, bounds, priority, fromDataStruct, toDataStruct, highlight) { }

        /// <summary>
        /// Convenient function, which is inherited from the accept-visitor-pattern, which is sending all relevant data to the visitor for command-execution. 
        /// </summary>
        /// <param name="visitor">base visitor to visit and handle the "accept/start" of the command. This visitor will be delegated to the execution manager (DorleniaCommandExecutionManager) </param>
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitScaleGlobal(this);
            base.AcceptStart(visitor);
        }
    }

    /// <summary>
    /// Command to scale the object relative to the current scale in global/world space
    /// </summary>
    [Serializable]
    public class DorleniaCommandScale : DorleniaCommandObjectAnimate
    {
        /// <summary>
        /// Constructor for the dorlenia command SCL
        /// </summary>
        /// <param name="obj">Object-Type to identify (probably split to "ResultObject" and "SceneObject"</param>
        /// <param name="bounds">Set the pixel-bounds of the command</param>
        /// <param name="priority">Priority to determine the execution-time, which is executed first</param>
        /// <param name="fromDataStruct">Defines the from scale as Quaternion and as Vector (can be "null" or "0")</param>
        /// <param name="toDataStruct">Defines the to scale as Quaternion and as Vector</param>
        /// <param name="highlight">Defines if the object will be highlighted before the animation</param>
        public DorleniaCommandScale(ObjectData obj, Vector2 bounds, int priority, SpaceDataStruct fromDataStruct, SpaceDataStruct toDataStruct, bool highlight) :
            base("Scale", obj, bounds, priority, fromDataStruct, toDataStruct, highlight) { }

        /// <summary>
        /// Convenient function, which is inherited from the accept-visitor-pattern, which is sending all relevant data to the visitor for command-execution. 
        /// </summary>
        /// <param name="visitor">base visitor to visit and handle the "accept/start" of the command. This visitor will be delegated to the execution manager (DorleniaCommandExecutionManager) </param>
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitScale(this);
            base.AcceptStart(visitor);
        }
    }


    /// <summary>
    /// Command to scale the object - based on the local scale
    /// "Anchor" is needed to determine the starting-point of the scale-animation. This is set in the Dorlenia-Script ("Source" or "Target"). If the anchor has not been set in Dorlenia, source will take automatic place, since Unity uses the source-object as anchor.
    /// </summary>
    [Serializable]
    public class DorleniaCommandScaleTo : DorleniaCommandObjectAnimate
    {
        /// <summary>
        /// Constructor for the dorlenia command SCLTo
        /// </summary>
        /// <param name="obj">Object-Type to identify (probably split to "ResultObject" and "SceneObject"</param>
        /// <param name="bounds">Set the pixel-bounds of the command</param>
        /// <param name="priority">Priority to determine the execution-time, which is executed first</param>
        /// <param name="fromDataStruct">Defines the from scale as Quaternion and as Vector (can be "null" or "0")</param>
        /// <param name="toDataStruct">Defines the to scale as Quaternion and as Vector</param>
        /// <param name="highlight">Defines if the object will be highlighted before the animation</param>
        public DorleniaCommandScaleTo(ObjectData obj, Vector2 bounds, int priority, SpaceDataStruct fromDataStruct, SpaceDataStruct toDataStruct, bool highlight) :
            base("ScaleTo", obj, bounds, priority, fromDataStruct, toDataStruct, highlight) { }

        /// <summary>
        /// Convenient function, which is inherited from the accept-visitor-pattern, which is sending all relevant data to the visitor for command-execution. 
        /// </summary>
        /// <param name="visitor">base visitor to visit and handle the "accept/start" of the command. This visitor will be delegated to the execution manager (DorleniaCommandExecutionManager) </param>
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitScaleTo(this);
            base.AcceptStart(visitor);
        }
    }

    /// <summary>
    /// Command to acitvate an already set local scale  object manipulation based on the defined scale-factor of the SCL-script. 
    /// </summary>    
    [Serializable]
    public class DorleniaCommandScaleOn : DorleniaCommandObjectAnimate
    {
        /// <summary>
        /// Empty Constructor for the dorlenia command SCLOn
        /// </summary>
        public DorleniaCommandScaleOn() : base("ScaleOn") { }

        /// <summary>
        /// Constructor for the dorlenia command SCLOn
        /// </summary>
        /// <param name="obj">Object-Type to identify (probably split to "ResultObject" and "SceneObject"</param>
        /// <param name="bounds">Set the pixel-bounds of the command</param>
        /// <param name="priority">Priority to determine the execution-time, which is executed first</param>
        /// <param name="fromDataStruct">Defines the from scale as Quaternion and as Vector (can be "null" or "0")</param>
        /// <param name="toDataStruct">Defines the to scale as Quaternion and as Vector</param>
        /// <param name="highlight">Defines if the object will be highlighted before the animation</param>
        public DorleniaCommandScaleOn(ObjectData obj, Vector2 bounds, int priority, SpaceDataStruct fromDataStruct, SpaceDataStruct toDataStruct, bool highlight) :
         base("ScaleOn", obj, bounds, priority, fromDataStruct, toDataStruct, highlight) { }

        /// <summary>
        /// Convenient function, which is inherited from the accept-visitor-pattern, which is sending all relevant data to the visitor for command-execution. 
        /// </summary>
        /// <param name="visitor">base visitor to visit and handle the "accept/start" of the command. This visitor will be delegated to the execution manager (DorleniaCommandExecutionManager) </param>
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitScaleOn(this);
            base.AcceptStart(visitor);
        }
    }

    /// <summary>
    /// Command to set a transformations for an object (Position, Rotation and Local Scale) at once. Composed of the base commands Dorlenia MoL-, ROTL- and SCLL-Command.
    /// </summary>
    [Serializable]
    public class DorleniaCommandTransform : DorleniaCommandObjectAnimate
    {
        /// <summary>
        /// Getter and Setter for the CommandMoveLocal - this command represents the Dorlenia-Move-Local-Command
        /// </summary>
        public DorleniaCommandMoveLocalOn CommandMoveLocal { get; private set; }

        /// <summary>
        /// Getter and Setter for the CommandRoatateLocal - this command represents the Dorlenia-Rotate-Local-Command
        /// </summary>
        public DorleniaCommandRotateLocalOn CommandRotateLocal { get; private set; }

        /// <summary>
        /// /// Getter and Setter for the CommandScaleLocal - this command represents the Dorlenia-Scale-Local-Command
        /// </summary>
        public DorleniaCommandScaleOn CommandScaleLocal { get; private set; }

        /// <summary>
        /// Local variable for controlling the Dorlenia-Set-Position-Command (true, if position-command exists)
        /// </summary>
        internal bool IsPosSet { get; private set; }

        /// <summary>
        /// Local variable for controlling the Dorlenia-Set-Rotation-Command (true, if Rotation-command exists)
        /// </summary>
        internal bool IsRotSet { get; private set; }

        /// <summary>
        /// Local variable for controlling the Dorlenia-Set-Scale-Command (true, if scale-command exists)
        /// </summary>
        internal bool IsScaSet { get; private set; }

        /// <summary>
        /// Constructor for the dorlenia command Transform. 
        /// This Constuctor is used, when all relevant data (_fromPosDataStruct, _toPosDataStruct, _fromRotDataStruct, _toRotDataStruct, _fromScaDataStruct, _toScaDataStruct) is available. If this is not the case (due lack of data or the command shall explicitly not contain these parameters) use the other contructor. 
        /// </summary>
        /// <param name="obj">Object-Type to identify (probably split to "ResultObject" and "SceneObject"</param>
        /// <param name="bounds">Defines Pixel-Bounds of the Command</param>
        /// <param name="priority">Priority to Determine Order of Execution</param>
        /// <param name="_fromPosDataStruct">Defines the from Position as Quaternion and as Vector (can be "null" or "0")</param>     
        /// <param name="_toPosDataStruct">Defines the to Position as Quaternion and as Vector</param>
        /// <param name="_fromRotDataStruct">Defines the from Rotation as Quaternion and as Vector (can be "null" or "0")</param>
        /// <param name="_toRotDataStruct">Defines the to Rotation as Quaternion and as Vector</param>
        /// <param name="_fromScaDataStruct">Defines the from Scale as Quaternion and as Vector (can be "null" or "0")</param>
        /// <param name="_toScaDataStruct">Defines the to Scale as Quaternion and as Vector</param>
        /// <param name="highlight">Defines if the object will be highlighted before the animation</param>
        public DorleniaCommandTransform(ObjectData obj, Vector2 bounds, int priority, SpaceDataStruct _fromPosDataStruct, SpaceDataStruct _toPosDataStruct,
            SpaceDataStruct _fromRotDataStruct, SpaceDataStruct _toRotDataStruct,
            SpaceDataStruct _fromScaDataStruct, SpaceDataStruct _toScaDataStruct, bool highlight) :
            base("Transform", obj, bounds, priority, _fromPosDataStruct, _toPosDataStruct, highlight)
        {

            // This constructor builds all three sub-commands from the same object, bounds,
            // priority and highlight, so all three flags are set.
            CommandMoveLocal = new DorleniaCommandMoveLocalOn(obj, bounds, priority, _fromPosDataStruct, _toPosDataStruct, highlight);

            CommandRotateLocal = new DorleniaCommandRotateLocalOn(obj, bounds, priority, _fromRotDataStruct, _toRotDataStruct, highlight);

            CommandScaleLocal = new DorleniaCommandScaleOn(obj, bounds, priority, _fromScaDataStruct, _toScaDataStruct, highlight);

            // All three parts are set together here; the data structs may still be Null typed,
            // which the flags do not reflect.
            IsPosSet = true;
            IsRotSet = true;
            IsScaSet = true;
        }

        /// <summary>
        /// Constructor for the dorlenia command Transform. 
        /// This Constuctor is used, when only relevant data (moveLocalOn, rotateLocalOn, scaleLocalOn) is available and shall be updated or adjusted. If there is no data set for moveLocalOn for example the command for moving is not executed. 
        /// </summary>
        /// <param name="obj">Object-Type to identify (probably split to "ResultObject" and "SceneObject"</param>
        /// <param name="bounds">Defines Pixel-Bounds of the Command</param>
        /// <param name="priority">Priority to Determine Order of Execution</param>
        /// <param name="moveLocalOn">Defines the Dorlenia-Command: Move-Local for the object, which defines the data to manipulate the position (if any)</param>
        /// <param name="rotateLocalOn">Defines the Dorlenia-Command: Rotate-Local for the object, which defines the data to manipulate the rotation (if any)</param>
        /// <param name="scaleLocalOn">Defines the Dorlenia-Command: Scale-Local for the object, which defines the data to manipulate the scale rotation (if any)</param>
        /// <param name="highlight">Defines if the object will be highlighted before the animation</param>
        public DorleniaCommandTransform(ObjectData obj, Vector2 bounds, int priority, DorleniaCommandMoveLocalOn moveLocalOn, DorleniaCommandRotateLocalOn rotateLocalOn, DorleniaCommandScaleOn scaleLocalOn, bool highlight)
            : base("Transform", obj, bounds, priority, new SpaceDataStruct(), new SpaceDataStruct(), highlight)
        {

            // A null sub-command is skipped and its flag stays false, so that part of the
            // transform is not set and its property stays null.
            if (moveLocalOn != null)
            {
                CommandMoveLocal = moveLocalOn;
                // The given sub-command is kept by reference, not copied, and its bounds,
                // highlight and priority are overwritten with the transform's own values so all
                // parts run together.
                CommandMoveLocal.Bounds = bounds;
                CommandMoveLocal.Highlight = highlight;
                CommandMoveLocal.Priority = priority;
                IsPosSet = true;
            }


            if (rotateLocalOn != null)
            {
                CommandRotateLocal = rotateLocalOn;
                CommandRotateLocal.Bounds = bounds;
                CommandRotateLocal.Highlight = highlight;
                CommandRotateLocal.Priority = priority;
                IsRotSet = true;
            }

            if (scaleLocalOn != null)
            {
                CommandScaleLocal = scaleLocalOn;
                CommandScaleLocal.Bounds = bounds;
                CommandScaleLocal.Highlight = highlight;
                CommandScaleLocal.Priority = priority;
                IsScaSet = true;
            }
        }

        /// <summary>
        /// Constructor for the dorlenia command Transform. 
        /// Usage: If all Dorlenia-Commands shall be changed or updated after command-creation - to do so use base command (should be) called CommandSetTransform.
        /// </summary>
        /// <param name="obj">Object-Type to identify (probably split to "ResultObject" and "SceneObject"</param>
        /// <param name="bounds">Defines Pixel-Bounds of the Command</param>
        /// <param name="priority">Priority to Determine Order of Execution</param>
        /// <param name="highlight">Defines if the object will be highlighted before the animation</param>
        public DorleniaCommandTransform(ObjectData obj, Vector2 bounds, int priority, bool highlight)
            : base("Transform", obj, bounds, priority, new SpaceDataStruct(), new SpaceDataStruct(), highlight)
        {
            // With no sub-commands given, all three properties stay null until SetPosition,
            // SetRotation or SetScale is called.
            IsPosSet = false;
            IsRotSet = false;
            IsScaSet = false;
        }

        /// <summary>
        /// Function to define new or updated position for the command.
        /// </summary>
        /// <param name="_fromDataStruct">Defines the new from Position as Quaternion and as Vector (can be "null" or "0")</param>
        /// <param name="_toDataStruct">Defines the new to Position as Quaternion and as Vector</param>
        public void SetPosition(SpaceDataStruct _fromDataStruct, SpaceDataStruct _toDataStruct)
        {
            // A new sub-command is built from the transform's current object, bounds, priority and
            // highlight, replacing any earlier one.
            CommandMoveLocal = new DorleniaCommandMoveLocalOn(Obj, Bounds, Priority, _fromDataStruct, _toDataStruct, Highlight);
            IsPosSet = true;
        }

        /// <summary>
        /// /// Function to define new or updated rotation for the command.
        /// </summary>
        /// <param name="_fromDataStruct">Defines the new from Position as Quaternion and as Vector (can be "null" or "0")</param>
        /// <param name="_toDataStruct">Defines the new to Position as Quaternion and as Vector</param>
        public void SetRotation(SpaceDataStruct _fromDataStruct, SpaceDataStruct _toDataStruct)
        {
            CommandRotateLocal = new DorleniaCommandRotateLocalOn(Obj, Bounds, Priority, _fromDataStruct, _toDataStruct, Highlight);
            IsRotSet = true;
        }

        /// <summary>
        /// Function to define new or updated scale for the command
        /// </summary>
        /// <param name="_fromDataStruct">Defines the new from Position as Quaternion and as Vector (can be "null" or "0")</param>
        /// <param name="_toDataStruct">Defines the new to Position as Quaternion and as Vector</param>
        public void SetScale(SpaceDataStruct _fromDataStruct, SpaceDataStruct _toDataStruct)
        {
            CommandScaleLocal = new DorleniaCommandScaleOn(Obj, Bounds, Priority, _fromDataStruct, _toDataStruct, Highlight);
            IsScaSet = true;
        }

        /// <summary>
        /// Function to set only the target positions, rotations and scales. Usefull for reducing the amount of code in a virtual object. For example when there would be a transformation from virutal object one back to zero (which is the source) and afterwards the transformation delta would be set to multiple subsequent or following virtual objects.
        /// </summary>
        /// <param name="_toPosDataStruct">Defines the new to Position as Quaternion and as Vector</param>
        /// <param name="_toRotDataStruct">Defines the new to Rotation as Quaternion and as Vector</param>
        /// <param name="_toScaDataStruct">Defines the new to Scale as Quaternion and as Vector</param>
        public void SetTransform(SpaceDataStruct _toPosDataStruct, SpaceDataStruct _toRotDataStruct, SpaceDataStruct _toScaDataStruct)
        {
            // This only replaces the target data of existing sub-commands; if a sub-command was
            // never set, the property is null and this line throws.
            CommandMoveLocal.ToDataStruct = _toPosDataStruct;
            CommandRotateLocal.ToDataStruct = _toRotDataStruct;
            CommandScaleLocal.ToDataStruct = _toScaDataStruct;
        }

        /// <summary>
        /// Convenient function, which is inherited from the accept-visitor-pattern, which is sending all relevant data to the visitor for command-execution. 
        /// </summary>
        /// <param name="visitor">base visitor to visit and handle the "accept/start" of the command. This visitor will be delegated to the execution manager (DorleniaCommandExecutionManager) </param>
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitTransform(this);
            // Only the transform itself is passed to the visitor; the sub-commands are not
            // accepted here one by one.
            base.AcceptStart(visitor);
        }
    }

    /// <summary>
    /// Command for setting an object active or inactive.
    /// </summary>   
    [Serializable]
    public class DorleniaCommandSetActive : DorleniaCommandObject
    {
        /// <summary>
        /// Sets active flag of GameObject to todays state of boolean "active"
        /// </summary>
        public bool Active;

        /// <summary>
        /// Sets Layer of GameObject to "Invisible" based no "Active" flag-state.
        /// </summary>
        public bool ActiveSelf;

        /// <summary>
        /// Command for setting an object active or inactive by visibility
        /// </summary>
        /// <param name="obj">Object-Type to identify, which object will be manipulated (probably split to "ResultObject" and "SceneObject")</param>
        /// <param name="bounds">Set the pixel-bounds of the command</param>
        /// <param name="priority">Priority to determine the execution-time, which is executed first</param>
        /// <param name="active">Sets Data to GameObject (see local var active)</param>
        /// <param name="activeSelf">Command for Invisible Layer (see local var activeSelf) </param>
        public DorleniaCommandSetActive(ObjectData obj, Vector2 bounds, int priority, bool active, bool activeSelf) : base("SetActive", obj, bounds, priority)
        {
            // Both flags are stored as given; what they do to the scene is decided by the visitor.
            Active = active;
            ActiveSelf = activeSelf;
        }

        /// <summary>
        /// Convenient function, which is inherited from the accept-visitor-pattern, which is sending all relevant data to the visitor for command-execution. 
        /// </summary>
        /// <param name="visitor">base visitor to visit and handle the "accept/start" of the command. This visitor will be delegated to the execution manager (DorleniaCommandExecutionManager) </param>
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitSetActive(this);
            base.AcceptStart(visitor);
        }
    }

    /// <summary>
    /// Command for switching the highlighting of an object on or off.
    /// </summary>   
    [Serializable]
    public class DorleniaCommandSetHighlight : DorleniaCommandObject
    {
        /// <summary>
        /// Sets active flag of GameObject to todays state of boolean "active"
        /// </summary>
        public bool Active;

        /// <summary>
        /// Sets Layer of GameObject to "Invisible" based no "Active" flag-state.
        /// </summary>
        public bool ActiveSelf;

        /// <summary>
        /// Sets Layer of GameObject to "SpecialHighlighted" based on if or if not the "Active" flag-state is false or true.
        /// </summary>
        public bool IsHighlightFlag;

        /// <summary>
        /// Label to describe name of command in hierarchy.
        /// </summary>
        public TransformLabel objLabel;

        /// <summary>
        /// Command for setting an object to a special appearence, called "Highlighting"
        /// </summary>
        /// <param name="obj">Object-Type to identify (probably split to "ResultObject" and "SceneObject"</param>
        /// <param name="bounds">Set the pixel-bounds of the command</param>
        /// <param name="priority">Priority to determine the execution-time, which is executed first</param>
        /// <param name="active">Sets Data to GameObject (see local var active)</param>
        public DorleniaCommandSetHighlight(ObjectData obj, Vector2 bounds, int priority, bool active) : base("SetHighlight", obj, bounds, priority)
        {
            // Only Active is set here; ActiveSelf, IsHighlightFlag and objLabel keep their default
            // values.
            Active = active;
        }

        /// <summary>
        /// Convenient function, which is inherited from the accept-visitor-pattern, which is sending all relevant data to the visitor for command-execution. 
        /// </summary>
        /// <param name="visitor">base visitor to visit and handle the "accept/start" of the command. This visitor will be delegated to the execution manager (DorleniaCommandExecutionManager) </param>
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitSetHighlight(this);
            base.AcceptStart(visitor);
        }
    }

    /// <summary>
    /// Command for making an object a ghost object or turning this off.
    /// </summary>   
    [Serializable]
    public class DorleniaCommandSetGhost : DorleniaCommandObject
    {
        /// <summary>
        /// Sets active flag of GameObject to todays state of boolean "active"
        /// </summary>
        public bool Active;

        /// <summary>
        /// Sets Layer of GameObject to "Invisible" based no "Active" flag-state.
        /// </summary>
        public bool ActiveSelf;

        /// <summary>
        /// Sets Layer of GameObject to "SpecialHighlighted" based on if or if not the "Active" flag-state is false or true.
        /// </summary>
        public bool IsHighlightFlag;

        /// <summary>
        /// Label to describe name of command in hierarchy.
        /// </summary>
        public TransformLabel objLabel;

        /// <summary>
        /// Constructor for ghost object, see "ghost" variable in the dorlenia-script (i.e. "SET,GHOST,<object-guid>,<0;1>") 
        /// --> for setting the visibility of an object and additional flags to make object a ghost object
        /// </summary>
        /// <param name="obj">Object-Type to identify (probably split to "ResultObject" and "SceneObject"</param>
        /// <param name="bounds">Defines pixel-bounds of the object </param>
        /// <param name="priority">Defines priortity, which determines the order of the execution </param>
        /// <param name="active">Activates Flag of GameObject to state of boolean "active"</param>
        /// <param name="isHighlightFlag">Defines a special appearance of the annotation in the scene</param>
        public DorleniaCommandSetGhost(ObjectData obj, Vector2 bounds, int priority, bool active, bool isHighlightFlag) : base("SetGhost", obj, bounds, priority)
        {
            // ActiveSelf and objLabel are not set here and keep their defaults.
            IsHighlightFlag = isHighlightFlag;
            Active = active;
        }
        /// <summary>
        /// Convenient function, which is inherited from the accept-visitor-pattern, which is sending all relevant data to the visitor for command-execution. 
        /// </summary>
        /// <param name="visitor">base visitor to visit and handle the "accept/start" of the command. This visitor will be delegated to the execution manager (DorleniaCommandExecutionManager) </param>
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitSetGhost(this);
            base.AcceptStart(visitor);
        }
    }

    /// <summary>
    /// Command for changing the double mesh setting of an object.
    /// </summary>   
    [Serializable]
    public class DorleniaCommandSetDoubleMesh : DorleniaCommandObject
    {
        /// <summary>
        /// Flag which indicates, if the object should be activated (drawn) or not:
        /// active=true --> The Object will be drawn in the scene
        /// active=false --> The Object will not be drawn
        /// </summary>
        public bool Active;

        /// <summary>
        /// Flag which indicates, if the object should be displayed with the ‘Invisible Layer
        /// activeSelf=true --> The (sub)object will be displayed with the ‘Invisible Layer’
        /// activeSelf=false --> The (sub)object will not be displayed with the ‘Invisible Layer’
        /// </summary>
        public bool ActiveSelf;


        /// <summary>
        /// Constructor for changing the setting for double backface cullling
        /// for the specific object
        /// </summary>
        /// <param name="obj">Object-Type to identify (probably split to "ResultObject" and "SceneObject"</param>
        /// <param name="bounds">Defines pixel-bounds of the object </param>
        /// <param name="priority">Defines priortity, which determines the order of the execution </param>
        /// <param name="active">Boolean determining whether object is visible and in the scene</param>
        public DorleniaCommandSetDoubleMesh(ObjectData obj, Vector2 bounds, int priority, bool active) : base("SetDoubleMesh", obj, bounds, priority)
        {
            // ActiveSelf is not set here and stays false.
            Active = active;
        }

        /// <summary>
        /// Convenient function, which is inherited from the accept-visitor-pattern, which is sending all relevant data to the visitor for command-execution. 
        /// </summary>
        /// <param name="visitor">base visitor to visit and handle the "accept/start" of the command. This visitor will be delegated to the execution manager (DorleniaCommandExecutionManager) </param>
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitSetDoubleMesh(this);
            base.AcceptStart(visitor);
        }
    }

    /// <summary>
    /// Base command for showing UI elements (messages, images, videos).
    /// </summary>   
    [Serializable]
    public class DorleniaCommandUIElement : DorleniaCommandObject
    {
        /// <summary>
        /// Reference to message tag in Dorlenia Script
        /// </summary>
        public string Tag;

        /// <summary>
        /// activated / deactivated UI-Element
        /// </summary>
        public bool Active;

        /// <summary>
        /// open UI-Element in foreground / background of display
        /// </summary>
        public bool ActiveSelf;

        /// <summary>
        /// Used as a base element for showing different kind of UI-Elements in the Dorlenia App. 
        /// </summary>
        /// <param name="command">Defines command, which shows a 2D message</param>
        /// <param name="obj">Object-Type to identify (probably split to "ResultObject" and "SceneObject"</param>
        /// <param name="bounds">Defines pixel-bounds of the object </param>
        /// <param name="priority">Defines priortity, which determines the order of the execution </param>
        /// <param name="tag">Tag to identify UI element with a specific message tag, which is defined in the Dorlenia-Script</param>
        /// <param name="active">Activates or deactivates UI element</param>
        /// <param name="activeSelf">Defines if  UI element should be in foreground or background</param>
        public DorleniaCommandUIElement(string command, ObjectData obj, Vector2 bounds, int priority, string tag, bool active, bool activeSelf) : base(command, obj, bounds, priority)
        {
            // Tag, active flag and foreground flag are shared by all UI commands; derived classes
            // add only their own content.
            ActiveSelf = activeSelf;
            Active = active;
            Tag = tag;
        }

        /// <summary>
        /// Convenient function, which is inherited from the accept-visitor-pattern, which is sending all relevant data to the visitor for command-execution. 
        /// </summary>
        /// <param name="visitor">base visitor to visit and handle the "accept/start" of the command. This visitor will be delegated to the execution manager (DorleniaCommandExecutionManager) </param>
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitUIElement(this);
            base.AcceptStart(visitor);
        }
    }

    /// <summary>
    /// Command to show a message.
    /// </summary>
    [Serializable]
    public class DorleniaCommandShowMessage : DorleniaCommandUIElement
    {
        /// <summary>
        /// Reference to message-contect in Dorlenia Script
        /// </summary>
        public string Message;

        /// <summary>
        /// Constructor for showing messages or notification in the "Central Messaging Service"
        /// </summary>
        /// <param name="bounds">Defines pixel-bounds of the object </param>
        /// <param name="priority">Defines priortity, which determines the order of the execution </param>
        /// <param name="tag">Tag to identify UI element with a specific message tag, which is defined in the Dorlenia-Script</param>
        /// <param name="active">Activates or deactivates UI element</param>
        /// <param name="activeSelf">Defines if  UI element should be in foreground or background</param>
        /// <param name="message">Defines the message, which should be shown on the display</param>
        public DorleniaCommandShowMessage(Vector2 bounds, int priority, string tag, bool active, bool activeSelf, string message)
            : base("ShowMessage", new ObjectData(ObjectType.Panel2D, "MESSAGE2D_" + message + Guid.NewGuid().ToString()), bounds, priority, tag, active, activeSelf)
        {
            // A new guid is appended to each panel name so that two messages with the same text
            // still get separate keys in ObjectData lookups.
            this.Message = message;
        }

        /// <summary>
        /// Constructor for showing messages or notification in the "Central Messaging Service"
        /// </summary>
        /// <param name="obj">Object-Type to identify (probably split to "ResultObject" and "SceneObject"</param>
        /// <param name="bounds">Defines pixel-bounds of the object </param>
        /// <param name="priority">Defines priortity, which determines the order of the execution </param>
        /// <param name="tag">Tag to identify UI element with a specific message tag, which is defined in the Dorlenia-Script</param>
        /// <param name="active">Activates or deactivates UI element</param>
        /// <param name="activeSelf">Defines if  UI element should be in foreground or background</param>
        /// <param name="message">Defines the message, which should be shown on the display</param>
        public DorleniaCommandShowMessage(ObjectData obj, Vector2 bounds, int priority, string tag, bool active, bool activeSelf, string message)
            : base("ShowMessage", obj, bounds, priority, tag, active, activeSelf)
        {
            this.Message = message;
        }

        /// <summary>
        /// Convenient function, which is inherited from the accept-visitor-pattern, which is sending all relevant data to the visitor for command-execution. 
        /// </summary>
        /// <param name="visitor">base visitor to visit and handle the "accept/start" of the command. This visitor will be delegated to the execution manager (DorleniaCommandExecutionManager) </param>
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitShowMessage(this);
            base.AcceptStart(visitor);
        }
    }

    /// <summary>
    /// Command to show an Image (2D-Object) - containng an command-Object with name and guid-identifier (for enqueue in the execution manager).
    /// </summary>
    [Serializable]
    public class DorleniaCommandShowImage : DorleniaCommandUIElement
    {
        /// <summary>
        /// Contains image-data in unity 3D-scene
        /// </summary>
        public string Image;

        /// <summary>
        /// Constructor for showing a image command in the Dorlenia-Scene. The Position, Scale and angles are predefined. No setting for that.
        /// </summary>
        /// <param name="bounds">Defines pixel-bounds of the object </param>
        /// <param name="priority">Defines priortity, which determines the order of the execution </param>
        /// <param name="tag">Tag to identify UI element with a specific message tag, which is defined in the Dorlenia-Script</param>
        /// <param name="active">Activates or deactivates UI element</param>
        /// <param name="activeSelf">Defines if  UI element should be in foreground or background</param>
        /// <param name="image">Defines the name of the image, which should be shown for this command</param>
        public DorleniaCommandShowImage(Vector2 bounds, int priority, string tag, bool active, bool activeSelf, string image)
           : base("ShowImage", new ObjectData(ObjectType.Panel2D, "IMAGE2D_" + image + Guid.NewGuid().ToString()), bounds, priority, tag, active, activeSelf)
        {
            // A new guid is added to the panel name so repeated images with the same name stay
            // separate objects.
            this.Image = image;
        }

        /// <summary>
        /// Constructor for showing a image command in the Dorlenia-Scene. The Position, Scale and angles are predefined. No setting for that.
        /// </summary>
        /// <param name="obj">Object-Type to identify (probably split to "ResultObject" and "SceneObject"</param>
        /// <param name="bounds">Defines pixel-bounds of the object </param>
        /// <param name="priority">Defines priortity, which determines the order of the execution </param>
        /// <param name="tag">Tag to identify UI element with a specific message tag, which is defined in the Dorlenia-Script</param>
        /// <param name="active">Activates or deactivates UI element</param>
        /// <param name="activeSelf">Defines if  UI element should be in foreground or background</param>
        /// <param name="image">Defines the name of the image, which should be shown for this command</param>
        public DorleniaCommandShowImage(ObjectData obj, Vector2 bounds, int priority, string tag, bool active, bool activeSelf, string image)
            : base("ShowImage", obj, bounds, priority, tag, active, activeSelf)
        {
            this.Image = image;
        }

        /// <summary>
        /// Convenient function, which is inherited from the accept-visitor-pattern, which is sending all relevant data to the visitor for command-execution. 
        /// </summary>
        /// <param name="visitor">base visitor to visit and handle the "accept/start" of the command. This visitor will be delegated to the execution manager (DorleniaCommandExecutionManager) </param>
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitShowImage(this);
            base.AcceptStart(visitor);
        }
    }

    /// <summary>
    /// Command to show an Video (2D-Object) - containng an command-Object with name and guid-identifier (for enqueue in the execution manager).
    /// </summary>
    [Serializable]
    public class DorleniaCommandShowVideo : DorleniaCommandUIElement
    {
        /// <summary>
        /// Contains video-data in unity 3D-scene
        /// </summary>
        public string Video;

        /// <summary>
        /// Constructor for showing a video command in the Dorlenia-Scene. The Position, Scale and angles are predefined. No setting for that.
        /// </summary>
        /// <param name="bounds">Defines pixel-bounds of the object </param>
        /// <param name="priority">Defines priortity, which determines the order of the execution </param>
        /// <param name="tag">Tag to identify UI element with a specific message tag, which is defined in the Dorlenia-Script</param>
        /// <param name="active">Activates or deactivates UI element</param>
        /// <param name="activeSelf">Defines if  UI element should be in foreground or background</param>
        /// <param name="video">Defines the name of the video, which should be played for this command</param>
        public DorleniaCommandShowVideo(Vector2 bounds, int priority, string tag, bool active, bool activeSelf, string video)
            : base("ShowVideo", new ObjectData(ObjectType.Panel2D, "VIDEO2D_" + video + Guid.NewGuid().ToString()), bounds, priority, tag, active, activeSelf)
        {
            // A new guid is added to the panel name so repeated videos with the same name stay
            // separate objects.
            this.Video = video;
        }

        /// <summary>
        /// Constructor for showing a video command in the Dorlenia-Scene. The Position, Scale and angles are predefined. No setting for that.
        /// </summary>
        /// <param name="obj">Object-Type to identify (probably split to "ResultObject" and "SceneObject"</param>
        /// <param name="bounds">Defines pixel-bounds of the object </param>
        /// <param name="priority">Defines priortity, which determines the order of the execution </param>
        /// <param name="tag">Tag to identify UI element with a specific message tag, which is defined in the Dorlenia-Script</param>
        /// <param name="active">Activates or deactivates UI element</param>
        /// <param name="activeSelf">Defines if  UI element should be in foreground or background</param>
        /// <param name="video">Defines the name of the video, which should be played for this command</param>
        public DorleniaCommandShowVideo(ObjectData obj, Vector2 bounds, int priority, string tag, bool active, bool activeSelf, string video)
            : base("ShowVideo", obj, bounds, priority, tag, active, activeSelf)
        {
            this.Video = video;
        }

        /// <summary>
        /// Convenient function, which is inherited from the accept-visitor-pattern, which is sending all relevant data to the visitor for command-execution. 
        /// </summary>
        /// <param name="visitor">base visitor to visit and handle the "accept/start" of the command. This visitor will be delegated to the execution manager (DorleniaCommandExecutionManager) </param>
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitShowVideo(this);
            base.AcceptStart(visitor);
        }
    }

    /// <summary>
    /// Command to proper show marker element as object
    /// </summary>
    [Serializable]
    public class DorleniaCommandShowMarker : DorleniaCommandObject
    {
        public String Type;
        public String Marker;
        public Vector2 Position;
        public Vector2 Size;
        public Single Rotation;
        public String ImageColor;
        public String Text;
        public String TextColor;
        public String BackgroundColor;

        /// <summary>
        /// Markers all use an empty guid with mesh 0 and submesh -1, so by ObjectData.Equals every
        /// marker refers to the same object; bounds are always zero.
        /// </summary>
        public DorleniaCommandShowMarker(int priority, String type, String marker, Vector2 position, Vector2 size, Single rotation, String imageColor, String text, String textColor, String backgroundColor)
            : base("ShowMarker", new ObjectData(ObjectType.Panel, "", 0, -1), new Vector2(), priority)
        {
            this.Type = type;
            this.Marker = marker;
            this.Position = position;
            this.Size = size;
            this.Rotation = rotation;
            this.ImageColor = imageColor;
            this.Text = text;
            this.TextColor = textColor;
            this.BackgroundColor = backgroundColor;
        }

        /// <summary>
        /// Convenient function, which is inherited from the accept-visitor-pattern, which is sending all relevant data to the visitor for command-execution. 
        /// </summary>
        /// <param name="visitor">base visitor to visit and handle the "accept/start" of the command. This visitor will be delegated to the execution manager (DorleniaCommandExecutionManager) </param>
        public override void AcceptStart(DorleniaCommandVisitor visitor)
        {
            visitor.VisitShowMarker(this);
            base.AcceptStart(visitor);
        }
    }

    /// <summary>
    /// Struct contains all information for coordinates in the 3D-Space - stored in unity as Vector4. X,Y,Z = Position Values, W = Scalefactor (used for Scale-Commands). For Rotation a Quaternion is used - which is the pendant from Vector4 in Unity (for multiplication).
    /// </summary>
    [Serializable]
    public struct SpaceDataStruct
    {
        /// <summary>
        /// Getter and Setter for the VectorDataType - Determines how to interpreted stored data from Dorlenia-Script in Vector4-Data-Format (position, Scale)
        /// </summary>
        public DorleniaVectorDataType VectorDataType { get; private set; }

        /// <summary>
        /// Getter and Setter for DorleniaTransformType - Determines if the data is used for moving, rotating or scaling
        /// </summary>
        public DorleniaTransformType TransformType { get; private set; }

        /// <summary>
        /// Getter and Setter for Coordinate - contains the actual position, scape data (Vector4) 
        /// </summary>
        public Vector4 Coordinate { get; private set; }

        /// <summary>
        /// Getter and Setter for CoordinateRot - contains the actual rotation data (Quaternion)
        /// </summary>
        public Quaternion CoordinateRot { get; private set; }

        /// <summary>
        /// Boolean (flag), which determines if the Transformation depends on a update (real-time parameter updates or "forward kinematics")
        /// </summary>
        public bool isEvalOnUpdatedTransform { get; private set; }

        /// <summary>
        /// Object Data struct referencing to an object. Needed to read out the position, rotation or scale of the object for dorlenia command evaluation.
        /// </summary>
        public ObjectData RefObjData { get; private set; }

        /// <summary>
        /// Constructor for SpaceDataStruct - Sets all relevant data for command-pattern - vector-based
        /// </summary>
        /// <param name="_DataStruct">Struct, which holds all relevant data to position, rotation or scaling</param>
        public SpaceDataStruct(SpaceDataStruct _DataStruct)
        {
            // Copy constructor: the struct is copied field by field, but RefObjData is a class, so
            // the copy shares the same ObjectData reference.
            VectorDataType = _DataStruct.VectorDataType;
            Coordinate = _DataStruct.Coordinate;
            CoordinateRot = _DataStruct.CoordinateRot;
            RefObjData = _DataStruct.RefObjData;
            TransformType = _DataStruct.TransformType;
            isEvalOnUpdatedTransform = _DataStruct.isEvalOnUpdatedTransform;
        }

        /// <summary>
        /// Constructor for SpaceDataStruct - Sets all relevant data for command-pattern - vector-based
        /// </summary>
        /// <param name="_VectorDataType">The vector-data-type defines the interpretation of the given _Coordinate</param>
        /// <param name="_Coordinate">Actual position or scale data - provided as reference</param>
        /// <param name="_TransformType">Command specific transformation-type (position, scale or rotation)</param>
        /// <param name="_isEvalOnUpdatedTransform">Flag for commands, which need a continous update</param>
        public SpaceDataStruct(DorleniaVectorDataType _VectorDataType, Vector4 _Coordinate, DorleniaTransformType _TransformType, bool _isEvalOnUpdatedTransform)
        {
            VectorDataType = _VectorDataType;
            Coordinate = _Coordinate;
            // Vector-based data has no rotation, so the rotation is identity, not the all-zero
            // default quaternion.
            CoordinateRot = Quaternion.identity;
            RefObjData = null;
            TransformType = _TransformType;
            isEvalOnUpdatedTransform = _isEvalOnUpdatedTransform;
        }

        /// <summary>
        /// Constructor for SpaceDataStruct - Sets all relevant data for command-pattern - vector-based
        /// </summary>
        /// <param name="_Coordinate">Actual position or scale data - provided as reference</param>
        /// <param name="_TransformType">Command specific transformation-type (position, scale or rotation)</param>
        /// <param name="_isEvalOnUpdatedTransform">Flag for commands, which need a continous update</param>
        public SpaceDataStruct(Vector4 _Coordinate, DorleniaTransformType _TransformType, bool _isEvalOnUpdatedTransform)
        {
            // Without an explicit data type the coordinate is taken as a plain Array.
            VectorDataType = DorleniaVectorDataType.Array;
            Coordinate = _Coordinate;
            CoordinateRot = Quaternion.identity;
            RefObjData = null;
            TransformType = _TransformType;
            isEvalOnUpdatedTransform = _isEvalOnUpdatedTransform;
        }

        /// <summary>
        /// Constructor for SpaceDataStruct - Sets all relevant data for command-pattern - rotation-based
        /// </summary>
        /// <param name="_CoordinateRot">Actual rotation data - provided as reference</param>
        /// <param name="_TransformType">Command specific transformation-type (position, scale or rotation)</param>
        /// <param name="_isEvalOnUpdatedTransform">Flag for commands, which need a continous update</param>
        public SpaceDataStruct(Quaternion _CoordinateRot, DorleniaTransformType _TransformType, bool _isEvalOnUpdatedTransform)
        {
            VectorDataType = DorleniaVectorDataType.Array;
            // Rotation-based data carries no vector; the coordinate is zero and only CoordinateRot
            // holds the value.
            Coordinate = Vector4.zero;
            CoordinateRot = _CoordinateRot;
            RefObjData = null;
            TransformType = _TransformType;
            isEvalOnUpdatedTransform = _isEvalOnUpdatedTransform;
        }

        /// <summary>
        /// Constructor for SpaceDataStruct - Sets all relevant data for command-pattern - string-based. Is used to handle arbitrary String-Objects, which can be interpreted in one of the relevant types  (DorleniaVectorDataType.Guid, DorleniaVectorDataType.Array, DorleniaVectorDataType.Array_Named_Axes (non-working), DorleniaVectorDataType.Relative_Array (non-working), DorleniaVectorDataType.CamPos, DorleniaVectorDataType.Null).
        /// </summary>
        /// <param name="stringData">Data, which holds space-data to interpret (for example array, Array_Named_Axis, Guid). The type will be added via the DorleniaVectorDataType parameter.</param>
        /// <param name="_refObjData">Reference to an ObjectScript-Type, which is used for example when the "Guid" reference shall be evaluated onto a specific </param>
        /// <param name="_TransformType">Defines the type of transform (position, rotation, scale) and based on that the type of data which is used during the transformation of an object</param>
        /// <param name="_isEvalOnUpdatedTransform">These parameter is handling the continous update-cycle (the so called "forward kinematics") - not used atm, but can be used in the ObjectScript for an "Attach-Command".</param>
        public SpaceDataStruct(string stringData, ObjectData _refObjData, DorleniaTransformType _TransformType, bool _isEvalOnUpdatedTransform)
        {
            // Every field of a struct has to be assigned in each constructor, so the fields that
            // do not depend on the input are set first.
            TransformType = _TransformType;
            isEvalOnUpdatedTransform = _isEvalOnUpdatedTransform;
            CoordinateRot = Quaternion.identity;

            // Both branches store the argument unchanged; null in gives null out.
            if (_refObjData != null)
                RefObjData = _refObjData;
            else
                RefObjData = null;

            if (!string.IsNullOrEmpty(stringData))
            {
                // A non-empty string always wins over the reference object: the parser sets both
                // the coordinate and its data type, so RefObjData is kept but the coordinate does
                // not come from the object.
                var spaceData = DorleniaCommandJSONAdapter.ParseSpaceData(stringData, out DorleniaVectorDataType tmpdorleniaVectorDataType);
                Coordinate = spaceData;
                VectorDataType = tmpdorleniaVectorDataType;
            }
            else if (_refObjData != null)
            {
                // With only a reference object, the coordinate is a neutral offset: ones for scale
                // so multiplying leaves the size unchanged, zeros for position and rotation so
                // adding changes nothing.
                if (_TransformType == DorleniaTransformType.Scale)
                {
                    Coordinate = Vector4.one;
                }
                else
                {
                    Coordinate = Vector4.zero;
                }

                // The data type is Array even though the value comes from the referenced object,
                // so readers must check RefObjData, not VectorDataType, to find reference-based
                // data.
                VectorDataType = DorleniaVectorDataType.Array;
            }
            else
            {
                // With no string and no reference object, the struct is marked Null with a zero
                // coordinate, which lets callers tell "no data given" apart from a real zero
                // vector.
                Coordinate = Vector4.zero;
                VectorDataType = DorleniaVectorDataType.Null;
            }
        }
    }

    /// <summary>
    /// Struct holds all necesarry information for camera-manipulation (LookAt, position, rotation).
    /// The Speed-Setter-Methodes for speeds are used for the Blend-Command, which is encapsulated in a different class. 
    /// </summary>
    [Serializable]
    public struct CameraDataStruct
    {
        /// <summary>
        /// Getter and Setter for DataType. Either DorleniaVectorDataType.Array (contains position or rotation Vector 4 data) or DorleniaVectorDataType.Guid contains a guid-string (i.e. "object/object1") on which the camera shall adjust its position or angle for example.
        /// </summary>
        public DorleniaVectorDataType DataType { get; private set; }

        /// <summary>
        /// The Vector4-data-array, which contains position or rotation information for the camera in 3D-Space. Vector4 stores to values, for position one for the actual "position in the scene" two from the camera too. The rotation is provided by 3 values (x = turning + y = ?, z = looking up and down) and a last vector 4-component, which is devoted to different values (for the position the distance to target (unused atm), for the angle: x = device roll).
        /// Setter only for no cost-instinsive manipulation for specific values.
        /// </summary>
        public Vector4 Coordinate { get; set; }

        /// <summary>
        /// Getter and Setter for CameraRotation, which is a Vector 2. x = camera angle x-axis, y = camera angle y-axis 
        /// </summary>
        public Vector2 CameraRotation { get; private set; }

        /// <summary>
        /// Getter and Setter for CameraDistance, also known as "distance to object".
        /// </summary>
        public float CameraDistance { get; private set; }

        /// <summary>
        /// Object Data struct referencing to a guid. Needed to read out the position, rotation or scale of the object for dorlenia command evaluation.
        /// </summary>
        public ObjectData RefObjData { get; private set; }

        /// <summary>
        /// Getter and Setter for Camera-Backward-Speed -> only needed for Blend-Command. forwardSpeed is default value.
        /// </summary>
        public float BackwardSpeed { get; private set; }

        /// <summary>
        /// Getter and Setter for Camera-Forward-Speed -> only needed for Blend-Command. forwardSpeed is default value.
        /// </summary>
        public float ForwardSpeed { get; private set; }

        /// <summary>
        /// Constructor for CameraDataStruct - Sets all relevant data for command-pattern - vector-based:
        /// Setting the position and rotation for the camera via data struct by (for example vector to guid udpdate with forward kinematics)
        /// </summary>
        /// <param name="_DataStruct">Struct, which defines the data for the Camera, see above</param>
        public CameraDataStruct(CameraDataStruct _DataStruct)
        {
            // The copy shares RefObjData with the source because ObjectData is a class.
            DataType = _DataStruct.DataType;
            Coordinate = _DataStruct.Coordinate;
            CameraRotation = _DataStruct.CameraRotation;
            RefObjData = _DataStruct.RefObjData;
            CameraDistance = _DataStruct.CameraDistance;
            BackwardSpeed = _DataStruct.BackwardSpeed;
            ForwardSpeed = _DataStruct.ForwardSpeed;
        }

        /// <summary>
        /// Constructor for CameraDataStruct - Sets all relevant data for command-pattern - vector-based:
        /// Setting the position and rotation for the camera via navigation or blend (also navigation), for example or for continuous forward-kinematics update (blend)
        /// </summary>
        /// <param name="_DataType">Flag for determining the data-type (array or guid)</param>
        /// <param name="_Coordinate">Vector4-data-array, which contains position or rotation data</param>
        /// <param name="_CameraRotation">Vector2 
        /// x = camera angle x-axis, 
        /// y = camera angle y-axis </param>
        /// <param name="_CameraDistance">Distance to Camera position</param>
        /// <param name="_RefObjData">Reference on a "Virtual Object" (ObjectScript-Type)</param>
        public CameraDataStruct(DorleniaVectorDataType _DataType, Vector4 _Coordinate, Vector2 _CameraRotation, float _CameraDistance, ObjectData _RefObjData)
        {
            DataType = _DataType;
            Coordinate = _Coordinate;
            CameraRotation = _CameraRotation;
            CameraDistance = _CameraDistance;
            RefObjData = _RefObjData;
            // Speeds default to 1, which stands for no custom forward or backward speed.
            BackwardSpeed = 1.0f;
            ForwardSpeed = 1.0f;
        }

        /// <summary>
        /// Constructor for CameraDataStruct - Sets all relevant data for command-pattern - string-based. Is used to handle arbitrary String-Objects, which can be interpreted in one of the relevant types (DorleniaVectorDataType.Guid, DorleniaVectorDataType.Array, DorleniaVectorDataType.Null).
        /// </summary>
        /// <param name="stringData">Data, which holds space-data to interpret (for example array, Array_Named_Axis, Guid). The type will be added via the DorleniaVectorDataType parameter.</param>
        /// <param name="_CameraRotation">Vector2 
        /// x = camera angle x-axis, 
        /// y = camera angle y-axis </param>
        /// <param name="_CameraDistance">Distance to Camera position</param>
        public CameraDataStruct(string stringData, Vector2 _CameraRotation, float _CameraDistance)
        {
            CameraRotation = _CameraRotation;
            CameraDistance = _CameraDistance;
            RefObjData = null;
            Coordinate = Vector4.zero;
            // Any string containing a slash is taken as an object reference and is never parsed as
            // numbers; the coordinate stays zero and the type is Array, just as with a reference
            // in SpaceDataStruct.
            if (stringData.Contains("/"))
            {
                RefObjData = new ObjectData(ObjectType.Model, stringData);
                DataType = DorleniaVectorDataType.Array;
            }
            else
            {
                // Strings without a slash go to the parser, which decides the data type; a null
                // string throws on Contains above before reaching here.
                var spaceData = DorleniaCommandJSONAdapter.ParseSpaceData(stringData, out DorleniaVectorDataType tmpdorleniaVectorDataType);
                Coordinate = spaceData;
                DataType = tmpdorleniaVectorDataType;
            }

            // Both speeds start at 1 whichever branch set the coordinate.
            BackwardSpeed = 1.0f;
            ForwardSpeed = 1.0f;
        }

        /// <summary>
        /// Setter for Camera-Speed -> default is 1 (no custom forward or backward motion -> in dorlenia-script ammount of 1: "SEQ,<(FORWARD / BACKWARD,Default is forward)>,TIME,<(Default: 1.0 in Seconds) -->"NAV,0; 0; 0;0;-90" in Script -> "1;.3;0,0;-90".
        /// <param name="_Data">Speed-Data - first speed-value from Dorlenia-Script</param>
        /// _dataType defines if the data should be interpreted as time or speed (Dorlenia-Script) and handled accordingly (to speed or time).
        /// _forwardType is used to differenciate if the data should be stored in BackwardSpeed or ForwardSpeed (to define how fast shall we move .. backwards or forward)?
        /// </summary>
        public void SetCameraSpeed(float _Data, DorleniaCommandDirection direction = DorleniaCommandDirection.Forward, DorleniaMovementMeasureType _dataType = DorleniaMovementMeasureType.Speed)
        {
            if (_dataType == DorleniaMovementMeasureType.Time)
            {
                // Time is turned into speed as its inverse, for example 2 seconds gives a speed of
                // 0.5 and 0.25 seconds gives 4. A time of 0 gives float infinity, not an
                // exception.
                _Data = 1 / _Data;
            }

            // Any direction other than Forward is stored in BackwardSpeed.
            if (direction == DorleniaCommandDirection.Forward)
            {
                ForwardSpeed = _Data;
            }
            else
            {
                BackwardSpeed = _Data;
            }
        }
    }

    /// <summary>
    /// Struct to encapsulate animation-manipulation (Blend-Command) with all relevant data (for speed-calculation's etc.). 
    /// </summary>
    [Serializable]
    public struct AnimationDataStruct
    {
        /// <summary>
        /// Getter and Setter for BackwardSpeed - only needed for Blend-Command Speed-calculation
        /// </summary>
        public float BackwardSpeed { get; private set; }

        /// <summary>
        /// Getter and Setter for ForwardSpeed - only needed for Blend-Command Speed-calculation
        /// </summary>
        public float ForwardSpeed { get; private set; }

        /// <summary>
        /// PlayNext - internal flag, which determintes if the next animation in the animation-list shall be played. This is used for the "Next Blender Animation computation", which is required after the blend animation /pose is applied to an object.
        /// </summary>
        public bool PlayNext { get; private set; }

        /// <summary>
        /// Constructor for struct AnimationDataStruct - Empty Data and prechosen setting - no manipulation required.
        /// </summary>
        /// <param name="_measureType">spped or time pedant for the animation (backward and forward values) - used for time to speed calculation and reverse</param>
        public AnimationDataStruct(DorleniaMovementMeasureType _measureType = DorleniaMovementMeasureType.Speed)
        {
            // The measure type argument is not used; both speeds always start at 1 and PlayNext at
            // false.
            BackwardSpeed = 1.0f;
            ForwardSpeed = 1.0f;
            PlayNext = false;
        }

        /// <summary>
        /// Constructor for struct AnimationDataStruct 
        /// </summary>
        /// <param name="_DataStruct">Struct, which holds speed-attributes for the evaluation of the current blend weight (SetWeight) and internal PlayNext variable. </param>
        public AnimationDataStruct(AnimationDataStruct _DataStruct)
        {
            BackwardSpeed = _DataStruct.BackwardSpeed;
            ForwardSpeed = _DataStruct.ForwardSpeed;
            PlayNext = _DataStruct.PlayNext;
        }

        /// <summary>
        /// Constructor for struct AnimationDataStruct 
        /// </summary>
        /// <param name="_Backward">Backward data (float)</param>
        /// <param name="_Forward">Forward data (float)</param>
        /// <param name="_measureType">spped or time pedant for the animation (backward and forward values) - used for time to speed calculation and reverse</param>
        public AnimationDataStruct(float _Backward, float _Forward, DorleniaMovementMeasureType _measureType = DorleniaMovementMeasureType.Speed)
        {
            // Defaults of 1 remain if the measure type matches neither branch.
            BackwardSpeed = 1.0f;
            ForwardSpeed = 1.0f;
            PlayNext = false;

            // Both branches store the values as given, so the measure type does not change the
            // result here; time values are not inverted, unlike in SetAnimationSpeed.
            if (_measureType == DorleniaMovementMeasureType.Speed)
            {
                BackwardSpeed = _Backward;
                ForwardSpeed = _Forward;
            }
            else if (_measureType == DorleniaMovementMeasureType.Time)
            {
                BackwardSpeed = _Backward;
                ForwardSpeed = _Forward;
            }
        }

        /// <summary>
        /// Setter for Animation-Speed -> with "_dataType (DorleniaMovementMeasureType, which calculates if the speed-type is Speed or time" time will be reversed via  1/_Data -> for Blender 2.79b and Unity 2019.x for example:
        /// Forward - Backward ordering is important - since the blend tree of the blends is also reversed - see AnimationExecutionManager -> Import structures) 
        /// </summary>
        /// <param name="_Data">_Data Data is encapsulated and reversed to the pedant speed (for speed default) or time</param>
        /// <param name="direction">direction Direction contains the desired speed-direction (backward or forward)</param>
        public void SetAnimationSpeed(float _Data, DorleniaCommandDirection direction = DorleniaCommandDirection.Forward, DorleniaMovementMeasureType _dataType = DorleniaMovementMeasureType.Speed)
        {
            if (_dataType == DorleniaMovementMeasureType.Time)
            {
                // Same conversion as for the camera: a time of 4 seconds becomes a speed of 0.25,
                // and 0 becomes infinity.
                _Data = 1 / _Data;
            }

            // Only Forward writes ForwardSpeed; every other direction value writes BackwardSpeed.
            if (direction == DorleniaCommandDirection.Forward)
            {
                ForwardSpeed = _Data;
            }
            else
            {
                BackwardSpeed = _Data;
            }
        }
        /// <summary>
        /// Manipulation of the internal Boolean Flag, which is used for the "Next_Animation-Frame-Cycle"
        /// </summary>
        /// <param name="isActive">isActive Flag to Set the PlayNext fag to TRUE or FALSE</param>
        public void SetPlayNextFlag(bool isActive)
        {
            // Structs are values, so this change only holds on the stored struct itself, not on a
            // copy returned by a property.
            PlayNext = isActive;
        }
    }

    /// <summary>
    /// ObjectData - Structure to store the type of the object (declared in enum ObjectScript as ObjectType), and its Guid (string) attribute. 
    /// </summary>
    [Serializable]
    public class ObjectData
    {
        /// <summary>
        /// Getter and Setter for ObjectType - determines type of the referenced object in the Dorlenia-Scene
        /// </summary>
        public ObjectType ObjType { get; private set; }

        /// <summary>
        /// Getter and Setter for Guid - represents the unity GUID (Globally / Globale-Unique-Identifier)
        /// </summary>
        public string Guid { get; private set; }

        /// <summary>
        /// Getter and Setter for MeshID - representing the mesh-index in a mesh-collection
        /// </summary>
        public int MeshID { get; private set; }

        /// <summary>
        /// Getter and Setter for SubmeshIdx - index for a mesh of a submesh
        /// </summary>
        public int SubmeshIdx { get; private set; }

        /// <summary>
        /// Constructor for ObjectData - sets up empty submesh-index
        /// </summary>
        public ObjectData()
        {
            // -1 marks "no submesh", matching the default in the other constructor, so both
            // constructors agree on the empty case.
            SubmeshIdx = -1;
        }

        /// <summary>
        /// Constructor for ObjectData - sets up all relevant data for usage of objects and meshes of commands in unity 
        /// </summary>
        /// <param name="_type">Object-Type to identify (probably split to "ResultObject" and "SceneObject"</param>
        /// <param name="_guid">GUID-Attribute of mapped object in Blender - contains BlenderGuid</param>
        /// <param name="_meshID">Attr for mesh-index. - contains filtered number from -mLabel</param>
        /// <param name="_submeshIdx">Attr for reference on submesh in unity - for consitent ordering in c# script must be defined as -1 or something negative</param>
        public ObjectData(ObjectType _type, string _guid, int _meshID = 0, int _submeshIdx = -1)
        {
            // The default submesh index of -1 means the whole object; the mesh ID defaults to 0.
            ObjType = _type;
            Guid = _guid;
            MeshID = _meshID;
            SubmeshIdx = _submeshIdx;
        }

        /// <summary>
        /// Overriden getter for objectdata hashcode - needed for the use inside Unity (Dictionary-Arrays etc. store ObjectData as key instead of string - multiple same guids) --> first Brackets is Empty-Ctor-Case etc.
        /// </summary>
        /// <returns>Return Hashcode of ObjectData to use for unity dictionaries (instead of string(guid) ) </returns>
        public override int GetHashCode()
        {
            // An instance built with the empty constructor has a null Guid; all of these hash to 0
            // so they still work as dictionary keys.
            if (Guid == null)
                return 0;

            // The anonymous type combines the three values compared by Equals into one hash.
            // ObjType is left out because Equals does not compare it.
            return new { Guid, MeshID, SubmeshIdx }.GetHashCode();
        }

        /// <summary>
        /// Override for the Equality-Function for ObjectData --> Needed in Dictionaries or Lookup (like in unty for the OrderedCommandQueue)! 
        /// </summary>
        /// <param name="obj">compared objects in unity</param>
        /// <returns>boolean value: false, if the guids do not match, if meshIDs do not match or submesh's do not match.</returns>
        public override bool Equals(object obj)
        {
            // Null and objects of other types are never equal to an ObjectData.
            ObjectData objectData = obj as ObjectData;
            if (objectData == null)
                return false;

            // ObjType is not compared, so two references with the same guid, mesh ID and submesh
            // index count as the same key whatever their object type.
            return objectData.Guid == Guid && objectData.MeshID == MeshID && objectData.SubmeshIdx == SubmeshIdx;
        }
    }
}
