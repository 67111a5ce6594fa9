/*
 * Identifies a scene object by model GUID, mesh id and submesh index, serialised through
 * XmlSerializer, and resolves it to a live GameObject plus cached label data. Init resolves
 * through an animation once, and only when a GUID is set; ForcedInit always resolves again through
 * the object system. The copy constructor carries the resolved state only from an initialised
 * source, and GetDescriptiveName expects resolution to have found an object. Equality compares
 * only the serialised ids, never the resolved fields.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;

namespace Dalvatro {
    /// <summary>
    /// Data structure to use as a key to map commands to objects
    /// (for instance, hideoption -> to enforce the hiding)
    /// - Contains all the data whom to identify an object (modelGuid + meshId + ObjectType)
    /// - Serializable
    /// </summary>
    public class ObjectID {

        /// <summary>
        /// With XmlSerializer, a member equal to its DefaultValue is left out of the output, so
        /// null ids and a zero submesh are not written.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public string modelGuid;
        [System.ComponentModel.DefaultValue(null)]
        public string meshId;
        [System.ComponentModel.DefaultValue(0)]
        public int submeshId = 0;

        /// <summary>
        /// Set by Init or ForcedInit when a label is found, and copied with an initialized id;
        /// GetDescriptiveName dereferences it for models.
        /// </summary>
        private TransformLabel transformLabel;
        /// <summary>
        /// The runtime fields below are excluded from XML and are filled only by Init, ForcedInit
        /// or the copy constructor.
        /// </summary>
        [XmlIgnore]
        public ObjectType objectType { get; private set; }
        [XmlIgnore]
        public GameObject gameObject { get; private set; } = null;
        [XmlIgnore]
        public long modelGuidLong { get; private set; } = 0;
        [XmlIgnore]
        public int meshIdInt { get; private set; } = 0;
        [XmlIgnore]
        public int maxChildIndex { get; private set; } = 0;
        [XmlIgnore]
        public int numSubmeshes { get; private set; }
        [XmlIgnore]
        public bool initDone { get; private set; } = false;

        public void ResetModelGuid() {
            modelGuid = null;
        }
        public void ResetMeshId() {
            meshId = null;
        }
        public void ResetSubmeshId() {
            submeshId = 0;
        }

        public ObjectID() { }

        public ObjectID( string guid, string meshId = null, int submesh = 0 ) {
            this.modelGuid = guid;
            this.meshId = meshId;
            this.submeshId = submesh;
        }

        public ObjectID( ObjectID other ) {
            this.modelGuid = other.modelGuid;
            this.meshId = other.meshId;
            this.submeshId = other.submeshId;

            // Resolved fields are copied only from an initialised source; otherwise the copy keeps
            // its defaults and initDone stays false, so a later Init will resolve it.
            if ( other.initDone ) {

                this.objectType = other.objectType;
                this.gameObject = other.gameObject;
                this.modelGuidLong = other.modelGuidLong;
                this.meshIdInt = other.meshIdInt;
                this.maxChildIndex = other.maxChildIndex;
                this.numSubmeshes = other.numSubmeshes;
                this.transformLabel = other.transformLabel;
                this.initDone = other.initDone;

            }
        }

        /// <summary>
        /// Compares modelGuid, meshId and, unless ignoreSubmesh is set, submeshId; a null other
        /// counts as null ids with submesh 0. Example: ("A","m",1) and ("A","m",2) match only when
        /// ignoreSubmesh is true.
        /// </summary>
        public bool IsSameObjectAs( ObjectID other, bool ignoreSubmesh = false ) {
            int otherSubmeshId = other != null ? other.submeshId : 0;
            return ( modelGuid == ( other != null ? other.modelGuid : null ) )
               && ( meshId == ( other != null ? other.meshId : null ) )
               && ( ignoreSubmesh || submeshId == otherSubmeshId );
        }

        public static bool IsSameObjectAs( ObjectID a, ObjectID b ) {

            // Reference equality covers both the same instance and both being null.
            if ( a == b )
                return true;

            return a.IsSameObjectAs( b );
        }

        public void Init( DorleniaAnimation animation ) {

            // Once resolved, later calls keep the cached result.
            if ( initDone )
                return;

            // With no GUID nothing is looked up and initDone stays false, so a later call tries
            // again.
            if ( !string.IsNullOrEmpty( modelGuid ) ) {
                ObjectType objType;
                TransformLabel tLabel;
                gameObject = animation.GetGameObject( modelGuid, meshId, out objType, out tLabel );
                objectType = objType;
                if ( tLabel != null ) {
                    transformLabel = tLabel;
                    modelGuidLong = tLabel.modelRoot.objId;
                    meshIdInt = tLabel.transformIndex;
                    maxChildIndex = tLabel.maxChildIndex;
                    numSubmeshes = tLabel.subMeshCount;
                }
                // Set even when no label came back, which leaves the numeric ids at their previous
                // values.
                initDone = true;
            }
        }

        /// <summary>
        /// Unlike Init, ignores initDone and always re-resolves, clearing gameObject first so that
        /// a failed lookup does not keep a stale object.
        /// </summary>
        public void ForcedInit( ObjectSystemFacade objectSystem, bool meshByName ) {
            gameObject = null;
            ObjectType objType;
            TransformLabel tLabel;
            if ( objectSystem != null ) {
                gameObject = objectSystem.GetGameObject( modelGuid, meshId, out objType, out tLabel, meshByName );
                objectType = objType;
                if ( tLabel != null ) {
                    transformLabel = tLabel;
                    modelGuidLong = tLabel.modelRoot.objId;
                    meshIdInt = tLabel.transformIndex;
                    maxChildIndex = tLabel.maxChildIndex;
                    numSubmeshes = tLabel.subMeshCount;
                }

            } else {
                // Without an object system the id is still marked initialised, with type None and
                // no GameObject.
                objectType = ObjectType.None;
            }
            initDone = true;
        }

        /// <summary>
        /// Expects a resolved gameObject, and for models also a label; a model gives "root name /
        /// object name".
        /// </summary>
        public string GetDescriptiveName() {
            if ( objectType == ObjectType.Model )
                return transformLabel.modelRoot.name + " / " + gameObject.name;
            else
                return gameObject.name;
        }

        public string PrettyFormatString() {
            string result = "modelGuid = " + modelGuid + ", meshId = " + meshId;
            // A zero submesh is omitted, e.g. "modelGuid = A, meshId = m" versus "modelGuid = A,
            // meshId = m, submeshId = 2".
            if ( submeshId != 0 )
                result += string.Format(", submeshId = {0}", submeshId);
            return result;
        }
    }
}
