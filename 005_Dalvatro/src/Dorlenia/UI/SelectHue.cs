/*
 * Two horizontal slider graphics that turn a pointer's x position into a value and back. SelectHue
 * keeps hue as a 0 to 1 fraction of its width; SelectK maps the same fraction between the _MinK
 * and _MaxK floats of its material and republishes the matching colour in its own color param. In
 * both, pointer down and drag set the value, pointer up sets it once more and raises endDragEvent,
 * and a valueChanged handler moves the cursor. With patchVRKTBug on, drag and pointer-up run only
 * when a VrCanvasStatusInterface found in the parents reports its VR canvas disabled.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using Zallevel;
using Dalvatro;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Dorlenia.ExtendColors;

namespace Dorlenia.UI
{
    [RequireComponent(typeof(MaskableGraphic))]
    public class SelectHue : MonoBehaviour,
                                IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        [UnityEngine.Tooltip("Disable some event managing to patch for a VRTK bug")]
        public bool patchVRKTBug = false;
        /// <summary>
        /// Looked up only in Start and only when patchVRKTBug is set; while it stays null and the
        /// patch is on, drag and pointer-up are ignored.
        /// </summary>
        VrCanvasStatusInterface VrCanvasStatus;

        /// <summary>
        /// Hue as a fraction of the strip's width: 0 at the left edge, 1 at the right.
        /// </summary>
        public NotifyParam<float> hue = new NotifyParam<float>(0);
        public RectTransform cursor;
        public FloatEventHandler endDragEvent;

        private RectTransform rt = null;
        bool handlersReady = false;

        private void Awake ()
        {
            rt = GetComponent<RectTransform>();
            if (rt == null || rt.GetComponent<MaskableGraphic>() == null)
            {
                Debug.LogError("an Image or RawImage component is required to use SelectHue on " + name);
            }
        }

        private void Start ()
        {
            MaskableGraphic image = rt.GetComponent<MaskableGraphic>();
            // A graphic still on its default material gets defaultHueMaterial; a custom material
            // is left in place.
            if (image.material == image.defaultMaterial)
                image.material = defaultHueMaterial;

            // The cursor is placed from the starting value before the change handler is hooked, so
            // it is right even if hue never changes.
            UpdateCursorPos();
            InitHandlers();

            if(patchVRKTBug)
                VrCanvasStatus = GetComponentInParent<VrCanvasStatusInterface>();
        }

        private void OnDestroy ()
        {
            hue.valueChanged -= UpdateCursorPos;
        }

        /// <summary>
        /// Pure hue at full saturation and brightness, the colour ColorPicker shows when it has no
        /// saturation/brightness selector.
        /// </summary>
        public Color GetColor ()
        {
            return new HSBColor(hue.Value,1,1).ToColor();
        }

        // Hue selector is initialized from the ColorPicker when slider is not null.
        // If slider is null this region is initialized from Start().
        public void InitHandlers ()
        {
            // handlersReady keeps the handler from being added twice when both Start and
            // ColorPicker.InitHandlers call this.
            if (handlersReady) return;

            hue.valueChanged += UpdateCursorPos;
            handlersReady = true;
        }

        #region Hue handling
        void UpdateCursorPos ()
        {
            if (cursor != null && rt!=null)
            {
                Vector2 pos = cursor.anchoredPosition;
                // Inverse of UpdateHue: with a rect from -100 to 100, hue 0.75 puts the cursor at
                // 0.75 * 200 - 100 = 50.
                pos.x =  hue.Value * rt.rect.width + rt.rect.min.x;
                cursor.anchoredPosition = pos;
            }
        }

        void UpdateHue ( PointerEventData data )
        {
            Vector2 mousePos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, data.position, data.enterEventCamera, out mousePos);

            // Clamping keeps the value within 0 to 1 when the pointer leaves the strip: with a
            // rect from -100 to 100, x = 50 gives (50 + 100) / 200 = 0.75, while x = 130 is
            // clamped to 100 and gives 1.
            if (mousePos.x > rt.rect.max.x)
                mousePos.x = rt.rect.max.x;

            if (mousePos.x < rt.rect.min.x)
                mousePos.x = rt.rect.min.x;

            hue.Value = (mousePos.x - rt.rect.min.x) / rt.rect.width;
        }
        #endregion

        #region Callbacks
        public void OnPointerDown ( PointerEventData data )
        {
            UpdateHue(data);
        }

        /// <summary>
        /// Reads the release position too, then reports the final hue; ColorPicker hooks
        /// FireDragEvent to endDragEvent.
        /// </summary>
        public void OnPointerUp ( PointerEventData data )
        {
            if (!patchVRKTBug || (VrCanvasStatus != null && !VrCanvasStatus.IsVrCanvasEnabled()))
            {
                UpdateHue(data);
                if (endDragEvent != null)
                    endDragEvent(hue.Value);
            }
        }

        public void OnDrag ( PointerEventData data )
        {
            if (!patchVRKTBug || (VrCanvasStatus != null && !VrCanvasStatus.IsVrCanvasEnabled()))
            {
                UpdateHue(data);
            }
        }
        #endregion
        //Editor
        [HideInInspector]
        public Material defaultHueMaterial;
    }

    [RequireComponent(typeof(MaskableGraphic))]
    public class SelectK : MonoBehaviour,
                                IPointerDownHandler, IPointerUpHandler, IDragHandler, IEndDragHandler
    {
        [UnityEngine.Tooltip("Disable some event managing to patch for a VRTK bug")]
        public bool patchVRKTBug = false;
        VrCanvasStatusInterface VrCanvasStatus;

        /// <summary>
        /// Set by the pointer only within the material's _MinK to _MaxK range; values assigned from
        /// code are not limited.
        /// </summary>
        public NotifyParam<float> k = new NotifyParam<float>(6500);
        /// <summary>
        /// Colour for k, refreshed by UpdateCursorPos on every k change, so listeners of this param
        /// follow k.
        /// </summary>
        public NotifyParam<Color> color = new NotifyParam<Color>(Color.white);
        public RectTransform cursor;
        public FloatEventHandler endDragEvent;

        private RectTransform rt = null;
        MaskableGraphic image;
        bool handlersReady = false;

        private void Awake()
        {
            rt = GetComponent<RectTransform>();
            if (rt == null || rt.GetComponent<MaskableGraphic>() == null)
            {
                Debug.LogError("an Image or RawImage component is required to use SelectHue on " + name);
            }
        }

        private void Start()
        {
            // image is assigned here, and UpdateCursorPos and UpdateK read its material, so both
            // rely on Start having run.
            image = rt.GetComponent<MaskableGraphic>();
            if (image.material == image.defaultMaterial)
                image.material = defaultKMaterial;

            UpdateCursorPos();
            InitHandlers();

            if (patchVRKTBug)
                VrCanvasStatus = GetComponentInParent<VrCanvasStatusInterface>();
        }

        private void OnDestroy()
        {
            k.valueChanged -= UpdateCursorPos;
        }

        public Color GetColor()
        {
            return ColorExtensions.ColorFromTemperatureK(k.Value);
        }

        // Hue selector is initialized from the ColorPicker when slider is not null.
        // If slider is null this region is initialized from Start().
        public void InitHandlers()
        {
            if (handlersReady) return;

            k.valueChanged += UpdateCursorPos;
            handlersReady = true;
        }

        #region K handling
        void UpdateCursorPos()
        {
            if (cursor != null)
            {
                var pos = cursor.anchoredPosition;
                // InverseLerp clamps to 0 to 1, so a k outside the material range pins the cursor
                // to the nearer edge while the color param still uses the unclamped k.
                float t = Mathf.InverseLerp(image.material.GetFloat("_MinK"), image.material.GetFloat("_MaxK"), k.Value);
                pos.x = t * rt.rect.width + rt.rect.min.x;
                cursor.anchoredPosition = pos;
            }
            color.Value = GetColor();
        }

        void UpdateK(PointerEventData data)
        {
            Vector2 mousePos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, data.position, data.enterEventCamera, out mousePos);

            if (mousePos.x > rt.rect.max.x)
                mousePos.x = rt.rect.max.x;

            if (mousePos.x < rt.rect.min.x)
                mousePos.x = rt.rect.min.x;

            // Same normalisation as SelectHue; with _MinK 2000 and _MaxK 10000, a pointer at the
            // middle gives k = 6000.
            var hue = (mousePos.x - rt.rect.min.x) / rt.rect.width;
            k.Value = Mathf.Lerp(image.material.GetFloat("_MinK"), image.material.GetFloat("_MaxK"), hue);
        }
        #endregion

        #region Callbacks
        public void OnPointerDown(PointerEventData data)
        {
            UpdateK(data);
        }

        public void OnPointerUp(PointerEventData data)
        {
            if (!patchVRKTBug || (VrCanvasStatus != null && !VrCanvasStatus.IsVrCanvasEnabled()))
            {
                UpdateK(data);
                if (endDragEvent != null)
                    endDragEvent(k.Value);
            }
        }

        /// <summary>
        /// With the patch on, this raises endDragEvent in exactly the cases OnPointerUp skips
        /// (status missing or VR canvas enabled), so one of the two reports the end; without the
        /// patch only OnPointerUp reports it.
        /// </summary>
        public void OnEndDrag(PointerEventData data)
        {
            if (patchVRKTBug)
                if (VrCanvasStatus == null || VrCanvasStatus.IsVrCanvasEnabled())
                    if (endDragEvent != null)
                        endDragEvent(k.Value);
        }

        public void OnDrag(PointerEventData data)
        {
            if (!patchVRKTBug || (VrCanvasStatus != null && !VrCanvasStatus.IsVrCanvasEnabled()))
            {
                UpdateK(data);
            }
        }
        #endregion
        //Editor
        [HideInInspector]
        public Material defaultKMaterial;
    }
}
