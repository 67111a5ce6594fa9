/*
 * Colors, places, orients and scales a debug shape, and every setter returns this so calls can be
 * chained. On Awake it clones DebugManager's debugMaterial into a private material and applies it
 * across the object's hierarchy through RecursiveSetMaterial. SetColor tints that copy, and
 * OnDestroy clears it from the hierarchy before destroying it.
 */
using UnityEngine;
using Dorlenia.ExtendGameObjects;

namespace Dorlenia
{
    public class DebugGizmo : MonoBehaviour
    {
        /// <summary>
        /// Length, width and size are multiplied by this before being written to localScale; e.g.
        /// SetLenght(2) with scaleFactor 0.5 sets z to 1.
        /// </summary>
        [Tooltip("factor from object scale to meters (inverse of object size in meters)")]
        public float scaleFactor = 1;

        /// <summary>
        /// Owned by this component: created once, shared by the whole hierarchy, destroyed in
        /// OnDestroy.
        /// </summary>
        Material mat;

        private void Awake()
        {
            InitMaterial();
        }

        private void OnDestroy()
        {
            if (mat!=null)
            {
                gameObject.RecursiveSetMaterial(null, true);
                Destroy(mat);
                mat = null;
            }
        }

        void InitMaterial()
        {
            if (mat == null)
            {
                // DebugManager.instance must already exist, since the copy is made from its
                // debugMaterial.
                mat = new Material(DebugManager.instance.debugMaterial);
                gameObject.RecursiveSetMaterial(mat, true);
            }
        }


        public DebugGizmo SetColor(Color color)
        {
            InitMaterial();
            mat.color = color;

            return this;
        }

        public DebugGizmo SetWorldPosition(Vector3 worldPos)
        {
            transform.position = worldPos;
            return this;
        }
        public DebugGizmo SetWorldTransform(Vector3 worldPos, Quaternion worldRotation)
        {
            transform.position = worldPos;
            transform.rotation = worldRotation;
            return this;
        }

        public DebugGizmo SetWorldTransform(Vector3 worldPos, Vector3 worldDirection)
        {
            // A squared length under 0.01 means a length under 0.1; in that case the transform is
            // left untouched, position included.
            if (worldDirection.sqrMagnitude < 0.01f)
            {
                Debug.LogWarning(string.Format("SetWorldTransform worldDirection almost zero {0:F4}", worldDirection));

                return this;
            }

            transform.position = worldPos;

            float up = Vector3.Dot(worldDirection, Vector3.up);
            float right = Vector3.Dot(worldDirection, Vector3.right);

            // The up hint is whichever of world up or right lies less along the direction, so
            // LookRotation never gets an up parallel to it; e.g. a straight-up direction gives
            // up=1 and right=0, so Vector3.right is used.
            Vector3 upWorld = (Mathf.Abs(up) < Mathf.Abs(right)) ? Vector3.up : Vector3.right;


            transform.rotation = Quaternion.LookRotation(worldDirection, upWorld);
            return this;
        }


        public DebugGizmo SetLenght(float len)
        {
            Vector3 scale = transform.localScale;
            scale.z = len * scaleFactor;
            transform.localScale = scale;
            return this;
        }

        public DebugGizmo SetWidth(float width)
        {


            Vector3 scale = transform.localScale;
            // Width drives x and y together and leaves the z length as it was.
            scale.x = scale.y = width * scaleFactor;
            transform.localScale = scale;
            return this;
        }

        public DebugGizmo SetSize(float size)
        {
            Vector3 scale = transform.localScale;

            scale.x = scale.y = scale.z = size * scaleFactor;
            transform.localScale = scale;

            return this;
        }

    }
}
