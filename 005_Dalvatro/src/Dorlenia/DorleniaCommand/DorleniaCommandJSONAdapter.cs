/*
 * Holds the fields of one JSON command node and turns them into a DorleniaCommand. ToCommand
 * parses the string fields (bounds, priority, object names) and merges them into the typed fields,
 * where values already set take precedence. It then picks the command class by the Command string,
 * and Block and Step recurse through the Commands children. The parse helpers strip parentheses
 * and split on commas. Their numbers are read with a culture clone that the constructor prepares.
 * Init labels the steps of a nested procedure before conversion.
 */
using UnityEngine;
using System;
using System.Globalization;
using Dorlenia.Services;

namespace Dorlenia.DorleniaCommand
{
    /// <summary>
    /// Flat data holder deserialized from one JSON command node; ToCommand turns it into a
    /// DorleniaCommand, recursing through Commands for nested blocks and steps.
    /// </summary>
    [System.Serializable]
    public class DorleniaCommandJSONAdapter
    {
        /// <summary>
        /// These are the command names compared with Command through case-sensitive string.Equals
        /// in ToCommand. A name with no branch there, such as CallStep or SelectLive, reaches the
        /// unknown-command exception.
        /// </summary>
        public const string COMMAND_BLOCK = "Block";
        public const string COMMAND_STEP = "Step";
        public const string COMMAND_LIVE_STEP = "LiveStep";
        public const string COMMAND_CALL_STEP = "CallStep";
        public const string COMMAND_MOVE_GLOBAL = "MoveGlobal";
        public const string COMMAND_MOVE_LOCAL = "MoveLocal";
        public const string COMMAND_MOVE_LOCAL_TO = "MoveLocalTo";
        public const string COMMAND_MOVE_LOCAL_ON = "MoveLocalOn";
        public const string COMMAND_MOVE_LOCAL_LIVE = "MoveLocalLive";
        public const string COMMAND_ROTATE_GLOBAL = "RotateGlobal";
        public const string COMMAND_ROTATE_LOCAL = "RotateLocal";
        public const string COMMAND_ROTATE_LOCAL_TO = "RotateLocalTo";
        public const string COMMAND_ROTATE_LOCAL_ON = "RotateLocalOn";
        public const string COMMAND_ROTATE_LOCAL_LIVE = "RotateLocalLive";
        public const string COMMAND_SCALE_GLOBAL = "ScaleGlobal";
        public const string COMMAND_SCALE = "Scale";
        public const string COMMAND_SCALE_TO = "ScaleTo";
        public const string COMMAND_SCALE_ON = "ScaleOn";
        public const string COMMAND_TRANSFORM = "Transform";

        /// <summary>
        /// These are key names for the transform endpoints, and each value equals the name of one
        /// of the tr* string fields below.
        /// </summary>
        public const string PARAMETER_TRANSFORM_FROM_POS = "trFromPos";
        public const string PARAMETER_TRANSFORM_FROM_ROT = "trFromRot";
        public const string PARAMETER_TRANSFORM_FROM_SCA = "trFromSca";
        public const string PARAMETER_TRANSFORM_TO_POS = "trToPos";
        public const string PARAMETER_TRANSFORM_TO_ROT = "trToRot";
        public const string PARAMETER_TRANSFORM_TO_SCA = "trToSca";

        public const string COMMAND_SELECT_LIVE = "SelectLive";
        public const string COMMAND_SET_ACTIVE = "SetActive";
        public const string COMMAND_SET_HIGHLIGHT = "SetHighlight";
        public const string COMMAND_SET_GHOST = "SetGhost";
        public const string COMMAND_SET_DOUBLE_MESH = "SetDoubleMesh";
        public const string COMMAND_SHOW_MESSAGE = "ShowMessage";
        public const string COMMAND_SHOW_MESSAGE_OBJ = "ShowMessageObj";
        public const string COMMAND_SHOW_IMAGE = "ShowImage";
        public const string COMMAND_SHOW_VIDEO = "ShowVideo";
        public const string COMMAND_SHOW_MARKER = "ShowMarker";

        public const string PARAMETER_NAME = "name";
        public const string PARAMETER_ID = "id";
        public const string PARAMETER_DESCRIPTION = "description";
        public const string PARAMETER_CAMERA_TARGET = "cameraTarget";
        public const string PARAMETER_CAMERA_DISTANCE = "cameraDistance";
        public const string PARAMETER_CAMERA_ROTATION = "cameraRotation";
        public const string PARAMETER_FORWARD_TIME = "forwardTime";
        public const string PARAMETER_BACKWARD_TIME = "backwardTime";
        public const string PARAMETER_PLAY_NEXT = "playNext";
        public const string PARAMETER_OBJECT = "obj";
        public const string PARAMETER_BOUNDS = "bounds";
        public const string PARAMETER_PRIORITY = "priority";
        public const string PARAMETER_HIGHLIGHT = "highlight";
        public const string PARAMETER_GHOST = "ghost";
        public const string PARAMETER_ACTIVE = "active";
        public const string PARAMETER_LEVEL = "level";
        public const string PARAMETER_COLOR = "color";
        public const string PARAMETER_MESSAGE = "message";
        public const string PARAMETER_IMAGE = "image";
        public const string PARAMETER_VIDEO = "video";

        public const string PARAMETER_ACTION_TYPE = "actionType";

        public const string PARAMETER_TAGS = "tags";

        /// <summary>
        /// Each key name from here to PARAMETER_AXES_LIMIT equals the name of a lowercase string
        /// field below that receives it.
        /// </summary>
        public const string PARAMETER_FROM = "from";
        public const string PARAMETER_FROM_REF = "fromRef";
        public const string PARAMETER_FROM_UPD = "fromUpdated";
        public const string PARAMETER_TO = "to";
        public const string PARAMETER_TO_REF = "toRef";
        public const string PARAMETER_TO_UPD = "toUpdated";

        public const string PARAMETER_CKPT = "ckpt";
        public const string PARAMETER_CKPT_REF = "ckptRef";
        public const string PARAMETER_CKPT_UPD = "ckptUpdated";
        public const string PARAMETER_CKPT_ACTIVE = "ckptActive";
        public const string PARAMETER_GRPT = "grpt";
        public const string PARAMETER_GRPT_REF = "grptRef";
        public const string PARAMETER_GRPT_UPD = "grptUpdated";
        public const string PARAMETER_GRPT_ACTIVE = "grptActive";
        public const string PARAMETER_GRPT_SCALE = "grptScale";
        public const string PARAMETER_AXES_CONSTRAIN = "axesConstr";
        public const string PARAMETER_AXES_LIMIT = "axesLimit";

        public const string VALUE_COLOR_RED = "red";
        public const string VALUE_COLOR_GREEN = "green";
        public const string VALUE_COLOR_BLUE = "blue";
        public const string VALUE_COLOR_YELLOW = "yellow";


        /// <summary>
        /// Typed fields read by ToCommand when building most commands; ToCommand fills the object,
        /// bounds, priority, names, activity and media from the string fields below.
        /// </summary>
        public CameraDataStruct CameraData;
        /// <summary>
        /// Starts with the Speed measure type, so a Step or LiveStep built with no other animation
        /// data still receives a constructed AnimationDataStruct.
        /// </summary>
        public AnimationDataStruct AnimationData = new AnimationDataStruct(DorleniaMovementMeasureType.Speed);
        public ObjectData Obj = null;
        public ObjectData GhostObjData = null;
        public ObjectData GrabObjData = null;
        /// <summary>
        /// These are copied onto the step only for Step and LiveStep, and only when non-null, so
        /// otherwise the step keeps its own values.
        /// </summary>
        public ObjectData[] ARObjectON;
        public ObjectData[] ARObjectOFF;
        public string Step = null;

        public string ActionLabel = null;
        public string Name = null;

        /// <summary>
        /// Passed unchanged to the move, rotate and scale commands; ToCommand does not fill them
        /// from the from/to strings.
        /// </summary>
        public SpaceDataStruct FromDataStruct;
        public SpaceDataStruct ToDataStruct;
        public SpaceDataStruct CkptDataStruct;
        public SpaceDataStruct GrptDataStruct;
        /// <summary>
        /// The axis constraint and limits go only to the two live commands, together with the
        /// checkpoint and grabpoint structs.
        /// </summary>
        public Vector4 AxesConstr;
        public Vector2[] AxesLimit;

        public Vector2 Bounds;
        public int Priority = 0;

        public bool PlayNext = false;

        public bool Highlight = false;

        public bool Ghost;

        public string Color = null;

        /// <summary>
        /// After construction these are copied onto any command that is, or derives from,
        /// DorleniaCommandObject.
        /// </summary>
        public bool IsPreStep = false;
        public bool IsDirectional = false;
        public DorleniaCommandDirection AllowedDirection;

        /// <summary>
        /// These are the sub-commands for Transform. ToCommand never assigns them, so
        /// DorleniaCommandTransform receives whatever the caller or deserializer left, null by
        /// default.
        /// </summary>
        public DorleniaCommandMoveLocalOn CommandMoveLocal = null;
        public DorleniaCommandRotateLocalOn CommandRotateLocal = null;
        public DorleniaCommandScaleOn CommandScaleLocal = null;

        /// <summary>
        /// These are options for the live commands. The two grabpoint flags travel as a two-element
        /// bool array, with grabpoint use first and centroid second.
        /// </summary>
        public bool IsUsedCheckpoint = false;
        public bool IsUsedGrabpoint = false;
        public bool IsGrabpointOnCentroid = false;
        public float GrabpointScale;

        /// <summary>
        /// ToCommand ORs Active with the lowercase active flag, so the result is true if either one
        /// is true.
        /// </summary>
        public bool Active;
        public bool ActiveSelf;

        //ShowMessageJSON parameters
        public string Message = null;

        //ShowImageJSON parameters
        public string Image = null;

        //ShowVideoJSON parameters
        public string Video = null;

        /// <summary>
        /// These hold the raw JSON values, one field per key. ToCommand parses or copies them into
        /// the typed fields above, which take precedence where they are already set.
        /// </summary>
        public string step = null;
        public string actionLabel = null;
        public string Command = null;
        public string name = null;
        public string obj = null;
        public string playNext = null;
        public string deltaBounds = null;  // optional, default is 0
        public string boundsCount = null;  // optional, default is 1
        public string actionType = null;
        public string id = null;
        public string description = null;
        public string[] tags = null;
        public string highlight = null;
        public string ghost = null;
        public string level = null;
        public string color = null;

        // additional fields for ShowMarker
        public string marker = null;
        public string type = null;
        public string text = null;
        public string size = null;
        public string position = null;
        public string rotation = null;
        public string imageColor = null;
        public string textColor = null;
        public string backgroundColor = null;

        // additional fields for ShowMessage etc.
        public string message = null;
        public string image = null;
        public string video = null;
        public string tag = null;

        // additional fields for SetActive
        public string bounds = null;
        /// <summary>
        /// A plain bool rather than a string, so the JSON value is taken as is and only combined
        /// with Active by OR.
        /// </summary>
        public bool active = false;
        public string priority = null;

        // additional fields for MoveLocal etc.
        public string axesConstr = null;
        public string[] axesLimit = null;

        // additional fields for COMMAND_MOVE_GLOBAL etc.
        public string from = null;
        public string fromRef = null;
        public string fromUpdated = null;
        public string to = null;
        public string toRef = null;
        public string toUpdated = null;
        public string ckpt = null;
        public string ckptRef = null;
        public string ckptUpdated = null;
        public string ckptActive = null;
        public string grpt = null;
        public string grptRef = null;
        public string grptUpdated = null;
        public string grptActive = null;
        public string grptScale = null;
        public string trFromPos = null;
        public string trFromRot = null;
        public string trFromSca = null;
        public string trToPos = null;
        public string trToRot = null;
        public string trToSca = null;

        // intermediate fields
        int priorityI = 0;
        Vector2 boundsVector = Vector2.zero;
        /// <summary>
        /// These are the child nodes. BuildChildCommands turns them into commands for Block and
        /// Step, and Init walks two levels of them.
        /// </summary>
        public DorleniaCommandJSONAdapter[] Commands = null;
        /// <summary>
        /// Static, so all instances share it and each constructor call replaces it; ParseFloat
        /// reads it.
        /// </summary>
        static System.Globalization.CultureInfo cultureInfoFixed;

        ObjectData objData = null;
        ObjectData fromRefData = null;
        ObjectData toRefData = null;
        ObjectData ckptRefData = null;
        ObjectData grptRefData = null;
        /// <summary>
        /// Clones the current culture and sets its currency decimal separator to a dot before any
        /// parsing runs.
        /// </summary>
        public DorleniaCommandJSONAdapter()
        {
            cultureInfoFixed = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.CurrentCulture.Clone();
            cultureInfoFixed.NumberFormat.CurrencyDecimalSeparator = ".";
        }

        /// <summary>
        /// Merges the parsed string fields into the typed fields, then builds one command chosen by
        /// Command. It changes the adapter's own fields along the way. It throws when Command is
        /// null or unknown, or when priority is not an integer.
        /// </summary>
        public DorleniaCommand ToCommand()
        {
            // command
            DorleniaCommand commandO;

            // Bounds are parsed only when present; otherwise boundsVector stays zero and Bounds
            // keeps its previous value. Example: bounds "(2,4)" with boundsCount "2" and
            // deltaBounds "0.5" gives (1.5, 2.5).
            if (!string.IsNullOrEmpty(bounds))
            {
                boundsVector = ParseBounds(bounds);
            }

            // Int32.Parse throws on non-integer text, and a negative priority is clamped, so "-3"
            // becomes 0.
            if (!string.IsNullOrEmpty(priority))
            {
                priorityI = Int32.Parse(priority);
                if (priorityI < 0)
                {
                    priorityI = 0;
                }
            }

            // Object reference
            if (!string.IsNullOrEmpty(obj))
            {
                // The object name becomes a model ObjectData, which is used below only when Obj
                // was not already set.
                objData = new ObjectData(ObjectType.Model, obj, 0, -1);
            }

            // Each reference name is wrapped the same way as obj.
            if (!string.IsNullOrEmpty(fromRef))
            {
                fromRefData = new ObjectData(ObjectType.Model, fromRef, 0, -1);
            }
            
            if (!string.IsNullOrEmpty(toRef))
            {
                toRefData = new ObjectData(ObjectType.Model, toRef, 0, -1);
            }
            
            if (!string.IsNullOrEmpty(ckptRef))
            {
                ckptRefData = new ObjectData(ObjectType.Model, ckptRef, 0, -1);
            }
            
            if (!string.IsNullOrEmpty(grptRef))
            {
                grptRefData = new ObjectData(ObjectType.Model, grptRef, 0, -1);
            }


            // Typed values that are already set win, and the raw JSON values only fill nulls.
            // Bounds and Priority are replaced only when their strings were given.
            Obj = Obj ?? objData;
            if (!string.IsNullOrEmpty(bounds)) Bounds = boundsVector;
            if (!string.IsNullOrEmpty(priority)) Priority = priorityI;
            Step = Step ?? step;
            Name = Name ?? name;
            ActionLabel = ActionLabel ?? actionLabel;
            Active = Active || active;
            Message = Message ?? message;
            Image = Image ?? image;
            Video = Video ?? video;

            // check for command type: 
            if (Command == null)
            {
                // Thrown before any command or child is built.
                throw new System.Exception("null command");
            }
            // create commands
            if (Command.Equals(COMMAND_BLOCK))
            {
                // The Block's children are built recursively first, so an exception in any
                // descendant aborts the whole tree.
                commandO = new DorleniaCommandBlock(this.BuildChildCommands(), this.id, description);
            }
            else if (Command.Equals(COMMAND_STEP))
            {
                // The Step receives the merged Step, ActionLabel and Name values, the camera and
                // animation data, the tags and its converted children.
                commandO = new DorleniaCommandStep(Step, ActionLabel, Name, CameraData, AnimationData, tags, BuildChildCommands());
                if (ARObjectON != null)
                {
                    ((DorleniaCommandStep)commandO).ARObjectON = ARObjectON;
                }
                if (ARObjectOFF != null)
                {
                    ((DorleniaCommandStep)commandO).ARObjectOFF = ARObjectOFF;
                }
            }
            else if (Command.Equals(COMMAND_LIVE_STEP))
            {
                // LiveStep builds the same DorleniaCommandStep type as Step, not a
                // DorleniaCommandLiveStep.
                commandO = new DorleniaCommandStep(Step, ActionLabel, Name, CameraData, AnimationData, tags, BuildChildCommands());
                if (ARObjectON != null)
                {
                    ((DorleniaCommandStep)commandO).ARObjectON = ARObjectON;
                }
                if (ARObjectOFF != null)
                {
                    ((DorleniaCommandStep)commandO).ARObjectOFF = ARObjectOFF;
                }
            }


            else if (Command.Equals(COMMAND_MOVE_GLOBAL))
            {
                // The move, rotate and scale commands below all take the same object, bounds,
                // priority, from, to and highlight values; only the class differs.
                commandO = new DorleniaCommandMoveGlobal(Obj, Bounds, Priority, FromDataStruct, ToDataStruct, Highlight);
            }
            else if (Command.Equals(COMMAND_MOVE_LOCAL))
            {
                commandO = new DorleniaCommandMoveLocal(Obj, Bounds, Priority, FromDataStruct, ToDataStruct, Highlight);
            }
            else if (Command.Equals(COMMAND_MOVE_LOCAL_TO))
            {
                commandO = new DorleniaCommandMoveLocalTo(Obj, Bounds, Priority, FromDataStruct, ToDataStruct, Highlight);
            }
            else if (Command.Equals(COMMAND_MOVE_LOCAL_ON))
            {
                commandO = new DorleniaCommandMoveLocalOn(Obj, Bounds, Priority, FromDataStruct, ToDataStruct, Highlight);
            }
            else if (Command.Equals(COMMAND_MOVE_LOCAL_LIVE))
            {
                // Live variants also receive the checkpoint and grabpoint data, the axis limits,
                // the grabpoint scale, the grabpoint flag pair, the checkpoint flag and the ghost
                // flag.
                commandO = new DorleniaCommandMoveLocalLive(Obj, Bounds, Priority,
                    FromDataStruct, ToDataStruct, CkptDataStruct, GrptDataStruct, AxesConstr, AxesLimit, GrabpointScale, new[] { IsUsedGrabpoint, IsGrabpointOnCentroid }, IsUsedCheckpoint, Highlight, Ghost);
            }
            else if (Command.Equals(COMMAND_ROTATE_GLOBAL))
            {
                commandO = new DorleniaCommandRotateGlobal(Obj, Bounds, Priority, FromDataStruct, ToDataStruct, Highlight);
            }
            else if (Command.Equals(COMMAND_ROTATE_LOCAL))
            {
                commandO = new DorleniaCommandRotateLocal(Obj, Bounds, Priority, FromDataStruct, ToDataStruct, Highlight);
            }
            else if (Command.Equals(COMMAND_ROTATE_LOCAL_TO))
            {
                commandO = new DorleniaCommandRotateLocalTo(Obj, Bounds, Priority, FromDataStruct, ToDataStruct, Highlight);
            }
            else if (Command.Equals(COMMAND_ROTATE_LOCAL_ON))
            {
                commandO = new DorleniaCommandRotateLocalOn(Obj, Bounds, Priority, FromDataStruct, ToDataStruct, Highlight);
            }
            else if (Command.Equals(COMMAND_ROTATE_LOCAL_LIVE))
            {
                commandO = new DorleniaCommandRotateLocalLive(Obj, Bounds, Priority,
                    FromDataStruct, ToDataStruct, CkptDataStruct, GrptDataStruct, AxesConstr, AxesLimit, GrabpointScale, new[] { IsUsedGrabpoint, IsGrabpointOnCentroid }, IsUsedCheckpoint, Highlight, Ghost);
            }
            else if (Command.Equals(COMMAND_SCALE_GLOBAL))
            {
                commandO = new DorleniaCommandScaleGlobal(Obj, Bounds, Priority, FromDataStruct, ToDataStruct, Highlight);
            }
            else if (Command.Equals(COMMAND_SCALE))
            {
                commandO = new DorleniaCommandScale(Obj, Bounds, Priority, FromDataStruct, ToDataStruct, Highlight);
            }
            else if (Command.Equals(COMMAND_SCALE_TO))
            {
                commandO = new DorleniaCommandScaleTo(Obj, Bounds, Priority, FromDataStruct, ToDataStruct, Highlight);
            }
            else if (Command.Equals(COMMAND_SCALE_ON))
            {
                commandO = new DorleniaCommandScaleOn(Obj, Bounds, Priority, FromDataStruct, ToDataStruct, Highlight);
            }
            else if (Command.Equals(COMMAND_TRANSFORM))
            {
                commandO = new DorleniaCommandTransform(Obj, Bounds, Priority, CommandMoveLocal, CommandRotateLocal, CommandScaleLocal, Highlight);
            }
            // basic UI commands
            else if (Command.Equals(COMMAND_SET_ACTIVE))
            {
                // SetActive passes both Active and ActiveSelf, while SetDoubleMesh and
                // SetHighlight reuse Active as their on/off value.
                commandO = new DorleniaCommandSetActive(Obj, Bounds, Priority, Active, ActiveSelf);
            }
            else if (Command.Equals(COMMAND_SET_DOUBLE_MESH))
            {
                commandO = new DorleniaCommandSetDoubleMesh(Obj, Bounds, Priority, Active);
            }
            else if (Command.Equals(COMMAND_SET_HIGHLIGHT))
            {
                commandO = new DorleniaCommandSetHighlight(Obj, Bounds, Priority, Active);
            }
            else if (Command.Equals(COMMAND_SET_GHOST))
            {
                // Unlike the other object commands, this branch passes objData, boundsVector,
                // priorityI and the raw active flag. An Obj or Active set on the typed fields
                // before the call is therefore not used here.
                if (level == null)
                {
                    level = "0.0";
                }
                // SetGhost always passes false as the last argument.
                commandO = new DorleniaCommandSetGhost(objData, boundsVector, priorityI, active, false);
            }
            else if (Command.Equals(COMMAND_SHOW_MESSAGE) || Command.Equals(COMMAND_SHOW_MESSAGE_OBJ))
            {
                // A missing tag defaults to "DEFAULT" and is written back to the adapter.
                // ShowMessageObj builds the same message command as ShowMessage.
                if (tag == null)
                {
                    tag = "DEFAULT";
                }
                commandO = new DorleniaCommandShowMessage(Bounds, Priority, tag, Active, ActiveSelf, Message);
            }
            else if (Command.Equals(COMMAND_SHOW_IMAGE))
            {
                if (tag == null)
                {
                    tag = "DEFAULT";
                }
                commandO = new DorleniaCommandShowImage(Bounds, Priority, tag, Active, ActiveSelf, Image);
            }
            else if (Command.Equals(COMMAND_SHOW_VIDEO))
            {
                if (tag == null)
                {
                    tag = "DEFAULT";
                }
                commandO = new DorleniaCommandShowVideo(Bounds, Priority, tag, Active, ActiveSelf, Video);
            }
            else if (Command.Equals(COMMAND_SHOW_MARKER))
            {
                // An absent position or size becomes (0,0), and an absent rotation becomes NaN.
                // The marker uses priorityI, which stays 0 unless priority was given.
                var position = ParseVector2(this.position);
                var size = ParseVector2(this.size);
                var rotation = ParseFloat(this.rotation);

                commandO = new DorleniaCommandShowMarker(priorityI, type, marker,
                    position, size, rotation, imageColor, text, textColor, backgroundColor);
            }
            else
            {
                // Any other Command value, including an empty string, ends here.
                throw new System.Exception("unknown command");
            }

            // Copies the step-direction flags onto every command derived from
            // DorleniaCommandObject; other commands ignore them.
            if (commandO.GetType().IsSubclassOf(typeof(DorleniaCommandObject)) || commandO.GetType() == typeof(DorleniaCommandObject))
            {
                ((DorleniaCommandObject)commandO).IsPreStep = this.IsPreStep;
                ((DorleniaCommandObject)commandO).IsDirectional = this.IsDirectional;
                ((DorleniaCommandObject)commandO).AllowedDirection = this.AllowedDirection;
            }
            return commandO;
        }

        /// <summary>
        /// Returns an empty array when Commands is null. Otherwise it converts each child in order
        /// by calling its ToCommand.
        /// </summary>
        DorleniaCommand[] BuildChildCommands()
        {
            DorleniaCommand[] childCommands = new DorleniaCommand[this.Commands == null ? 0 : this.Commands.Length];

            for (int i = 0; i < childCommands.Length; i++)
            {
                childCommands[i] = this.Commands[i].ToCommand();
            }

            return childCommands;
        }

		/// <summary>
		/// Strips the parentheses and splits on commas, so "(1.5, 2)" gives (1.5, 2). Null gives
		/// zero, and text without a comma throws IndexOutOfRangeException.
		/// </summary>
		static Vector2 ParseVector2(string boundsS)
		{
			if (boundsS == null)
				return Vector2.zero;

			var split = boundsS
				.Replace('(', ' ')
				.Replace(')', ' ')
				.Split(',');
			var x = ParseFloat(split[0]);
			var y = ParseFloat(split[1]);
			return new Vector2(x, y);
		}
        /// <summary>
        /// Divides the pair by boundsCount and then adds deltaBounds to both parts. A single number
        /// without a parenthesis fills only x and sets y to NaN, so "3" gives (3, NaN). Null gives
        /// (0, 1) divided by the count, plus the delta.
        /// </summary>
        Vector2 ParseBounds(string boundsS)
        {
            float deltaB = ParseDeltaBounds(this.deltaBounds);
            Vector2 deltaBV = new Vector2(deltaB, deltaB);

            float boundsC = ParseBoundsCount(this.boundsCount);

            if (boundsS == null)
            {
                return (new Vector2(0.0f, 1.0f) / boundsC) + deltaBV;
            }

            if (!boundsS.Trim().StartsWith("("))
            {
                return (new Vector2(ParseFloat(boundsS), float.NaN) / boundsC) + deltaBV;
            }

            String[] split = boundsS
                .Replace('(', ' ')
                .Replace(')', ' ')
                .Split(',');
            float x = ParseFloat(split[0]);
            float y = ParseFloat(split[1]);

            return (new Vector2(x, y) / boundsC) + deltaBV;
        }

		/// <summary>
		/// Null yields all-NaN components, and fewer than three comma-separated parts throws
		/// IndexOutOfRangeException.
		/// </summary>
		static Vector3 ParseVector3(string vector3S)
		{
			if (vector3S == null)
				return new Vector3(float.NaN, float.NaN, float.NaN);

			var split = vector3S
				.Replace('(', ' ')
				.Replace(')', ' ')
				.Split(',');
			var x = ParseFloat(split[0]);
			var y = ParseFloat(split[1]);
			var z = ParseFloat(split[2]);

			return new Vector3(x, y, z);
		}

		/// <summary>
		/// Four parts fill every component and three give w of 0. Null gives zero, and fewer than
		/// three parts throws.
		/// </summary>
		static Vector4 ParseVector4(string vector4S)
		{
			if (vector4S == null)
				return Vector4.zero;

			var split = vector4S
				.Replace('(', ' ')
				.Replace(')', ' ')
				.Split(',');
			if (split.Length == 4)
				return new Vector4(ParseFloat(split[0]), ParseFloat(split[1]), ParseFloat(split[2]), ParseFloat(split[3]));
			return new Vector4(ParseFloat(split[0]), ParseFloat(split[1]), ParseFloat(split[2]), 0f);
		}

		/// <summary>
		/// Classifies a parenthesised list by its part count and fourth value, reporting the kind
		/// through dataType and returning the parsed vector.
		/// </summary>
		public static Vector4 ParseSpaceData(string dataString, out DorleniaVectorDataType dataType)
		{
			string[] s4 = dataString
				.Replace('(', ' ')
				.Replace(')', ' ')
				.Split(',');
			// TryParse uses the current culture and sets w before w != 0 is read. A fourth part
			// that parses as nonzero, or that does not parse at all, counts as Direction. So
			// "(1,2,3,1)" is Direction, while "(1,2,3,0)" falls through to Array with its first
			// three values.
			if (s4.Length > 3 && float.TryParse(s4[3], out float w) == (w != 0)) {
				dataType = DorleniaVectorDataType.Direction;
				return ParseVector4(dataString);
			} else if (s4.Length > 1) {
				dataType = DorleniaVectorDataType.Array;
				return ParseVector3(dataString);
			} else {
				dataType = DorleniaVectorDataType.Null;
				// A single value such as "5" gives NaN x, y and z with w of 0.
				return new Vector4(float.NaN, float.NaN, float.NaN);
			}
		}

		/// <summary>
		/// Each of the first two parts is true unless it is exactly "false" or "False" after
		/// trimming spaces, so "(0, FALSE)" gives {true, true}. Null gives {false, false}, and a
		/// single part throws.
		/// </summary>
		public static bool[] Parse2ArrayBool(string array2)
		{
			if (array2 == null)
				return new bool[2];

			string[] s2 = array2.Replace("(", string.Empty).Replace(")", string.Empty).Split(',');
			s2[0] = s2[0].Trim(' ');
			s2[1] = s2[1].Trim(' ');
			return new[] { !s2[0].Equals("false") && !s2[0].Equals("False"), !s2[1].Equals("false") && !s2[1].Equals("False") };
		}

        /// <summary>
        /// An absent deltaBounds adds nothing to the bounds, and an absent boundsCount below
        /// divides them by one.
        /// </summary>
        static float ParseDeltaBounds(String value)
        {
            if (value != null)
            {
                return ParseFloat(value);
            }
            return 0.0f;
        }
        static float ParseBoundsCount(String value)
        {
            if (value != null)
            {
                return ParseFloat(value);
            }
            return 1.0f;
        }

        /// <summary>
        /// Any text that does not parse, including null, yields NaN rather than an exception.
        /// </summary>
        static float ParseFloat(String value)
        {
            if (float.TryParse(value, NumberStyles.Any, cultureInfoFixed, out float i))
            {
                return i;
            }
            return float.NaN;
        }

        /// <summary>
        /// Labels every grandchild by its parent's letter and its one-based position, so the second
        /// step of the first operation is "A.2". Both name and actionLabel are overwritten, and
        /// Commands must be non-null at both levels.
        /// </summary>
        public void Init()
        {
            // instructions steps are label ABC/123
            char opChar = 'A';
            foreach (DorleniaCommandJSONAdapter operationCommand in this.Commands)
            {
                int stepC = 1;
                for (int j = 0; j < operationCommand.Commands.Length; j++)
                {
                    DorleniaCommandJSONAdapter step = operationCommand.Commands[j];
                    step.name = opChar.ToString() + "." + stepC.ToString();
                    step.actionLabel = opChar.ToString() + "." + stepC.ToString();

                    stepC++;
                }

                // After 'Z' the letter continues with the following character codes.
                opChar++;
            }
        }

        /// <summary>
        /// Throws, naming the procedure and index, when the step lacks a name or an actionLabel.
        /// </summary>
        void CheckStep(DorleniaCommandJSONAdapter step, string procedureName, int stepIndex)
        {
            string sH = string.Format("Command in procedure {0} at index {1}: ", procedureName, stepIndex);
            if (string.IsNullOrEmpty(step.name))
            {
                throw new System.Exception(sH + "has null name");
            }
            if (string.IsNullOrEmpty(step.actionLabel))
            {
                throw new System.Exception(sH + "has null actionLabel");
            }
        }
    }
}
