/*
 * Keeps one arrow GameObject per command uid. The arrow is made from a prefab on the first request
 * and reused after that, so a repeated CreateArrow for the same uid moves the existing arrow
 * instead of adding a second one. The command places the arrow and gets arrowsParent to use as a
 * parent. Each arrow is tagged with the ghost tag and given one of two materials, picked by the
 * alwaysOnTop flag. Changing that flag repaints every tracked arrow, and the destroy methods drop
 * dictionary entries so a uid can be used again.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorlenia;
using Dorlenia.ExtendGameObjects;



namespace Dalvatro
{
    public class ArrowManager : SingleAccessPoint<ArrowManager>
    {
        [Tooltip("parent, used only for *world fixed* arrows")]
        public Transform arrowsParent;

        [Header("Arrow prefabs")]
		public GameObject rotateArrowPrefab;
		public GameObject straightArrowPrefab;

        public Material arrowMaterial;
        public Material alwaysOnTopMaterial;

        private bool _alwaysOnTop = false;
        /// <summary>
        /// Setting this property goes through SetAlwaysOnTop, which repaints arrows that already
        /// exist; assigning _alwaysOnTop directly would leave them with the old material.
        /// </summary>
        public bool alwaysOnTop
        {
            get {
                return _alwaysOnTop;
            }
            set {
                SetAlwaysOnTop(value);
            }
        }


        /// <summary>
        /// Keyed by ArrowCommand.uid; an arrow stays here until DestroyArrow or DestroyAllArrows
        /// removes it.
        /// </summary>
        Dictionary<int, GameObject> arrows = new Dictionary<int, GameObject>();



    
        //---------------------------------------------------------
        public GameObject CreateArrow(ArrowCommand command)
        {
            // A null command, a null objectID or a null gameObject all end here and return null.
            if (command?.objectID?.gameObject == null)
            {
                Debug.LogError("CreateArrow called with a null object");
                return null;
            }

            GameObject arrow;
            if (arrows.ContainsKey(command.uid))
            {
                arrow = arrows[command.uid];
            }
            else
            {
                switch(command.arrowType)
                {
                    case ArrowCommand.ArrowType.STRAIGHT:
                        arrow = GameObject.Instantiate(straightArrowPrefab);
                        break;
                    case ArrowCommand.ArrowType.ROTATION:
                        arrow = GameObject.Instantiate(rotateArrowPrefab);
                        break;
                    // Unknown types fall back to the straight prefab, so the caller still gets an
                    // arrow.
                    default:
                        Debug.Log(string.Format("unsupported arrow type {0}", command.arrowType));
                        arrow = GameObject.Instantiate(straightArrowPrefab);
                        break;
                }
                arrow.name = "Arrow_"+command.uid.ToString();
                arrows.Add(command.uid, arrow);
            }

            command.SetArrowTransform( arrow.transform, arrowsParent);

            // Tag and material are set again on every call, including reuse, so a reused arrow
            // takes the current alwaysOnTop choice.
            arrow.RecursiveSetTag(GhostManager.GHOST_TAG);
            arrow.RecursiveSetMaterial(alwaysOnTop ? alwaysOnTopMaterial : arrowMaterial, true);

            arrow.SetActive(true);

            return arrow;
        }


        public void DestroyArrow(ArrowCommand command)
        {
            if (command == null)
            {
                Debug.LogError("DestroyArrow called with a null object");
                return;
            }

            if (!arrows.ContainsKey(command.uid))
            {
                Debug.LogWarning("DestroyArrow called for a not existing arrow");
                return;
            }

            var arrow = arrows[command.uid];
            arrows.Remove(command.uid);
            Destroy(arrow);
        }


        public void DestroyAllArrows()
        {
            foreach(var arrow in arrows.Values)
            {
                Destroy(arrow);
            }
            arrows.Clear();
        }



        private void SetAlwaysOnTop(bool showOnTop = true)
        {
            // Returns early when the value is unchanged, so arrows are not walked for nothing.
            if (showOnTop == alwaysOnTop)
                return;

            _alwaysOnTop = showOnTop;

            // Only arrows already in the dictionary are repainted here; arrows created later get
            // their material in CreateArrow.
            foreach (var arrow in arrows.Values)
            {
                if (alwaysOnTop)
                {
                    arrow.RecursiveSetMaterial(alwaysOnTopMaterial, true);
                }
                else
                {
                    arrow.RecursiveSetMaterial(arrowMaterial, true);
                }
            }
        }

        public void ShowAllArrows()
        {
            foreach (var arrow in arrows.Values)
            {
                arrow.RecursiveShow(true);
            }
        }


        public void HideAllArrows()
        {
            foreach (var arrow in arrows.Values)
            {
                arrow.RecursiveHide(true);
            }
        }
    }
}
