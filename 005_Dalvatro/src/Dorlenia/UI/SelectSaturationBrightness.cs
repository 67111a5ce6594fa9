/*
 * Saturation/brightness picker. Pointer events map the pointer's position inside the rect to
 * saturation on x and brightness on y, each from 0 to 1. Those parameters move an optional cursor
 * and recompute the color parameter. SetHue supplies the hue from outside, tints a per-instance
 * copy of the material and updates color. Start creates the copy, applies any stored hue and
 * subscribes to changes. OnDestroy unsubscribes, restores the default material and destroys the
 * copy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Dorlenia.UI
{
    [RequireComponent(typeof(MaskableGraphic))]
    public class SelectSaturationBrightness : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        [Tooltip("Disable some event managing to patch for a VRTK bug")]
        public bool patchVRKTBug = false;
        VrCanvasStatusInterface VrCanvasStatus;
        public Vector2 cursorDragOffset = Vector2.zero; // initial offset from cursor during dragging
        public RectTransform cursor; // cursor graphic, for positioning on update, optional
        MaskableGraphic image; // graphic with gradient material, for assigning hue on update

        [HideInInspector]
        public Material defaultSaturationBrightnessMaterial; // assigned automatically, to be passed on to temporary material

        public NotifyParam<float> saturation = new NotifyParam<float>(0.0f);
        public NotifyParam<float> brightness = new NotifyParam<float>(1.0f);
        public NotifyParam<Color> color = new NotifyParam<Color>(Color.white);

        float hue = 0; // hue is provided externally
        bool hueInitialized = false; // used on OnEnable to restore local hue. This allows children instances to connect to a shared hue parameter
        public FloatEventHandler endDragEvent = null;

        RectTransform rt;
        Material mat;

        void Awake()
        {
            rt = GetComponent<RectTransform>();

            image = GetComponent<MaskableGraphic>();
            if (image == null)
            {
                Debug.LogError("an Image or RawImage component is required to use " + nameof(SelectSaturationBrightness) + " on " + name);
                return;
            }
        }

        void Start()
        {
            // A custom material already on the graphic is copied. Otherwise the auto-assigned
            // saturation/brightness material is copied, so each instance tints only its own
            // material.
            if (image.material != image.defaultMaterial)
            {
                mat = new Material(image.material);
            }
            else
            {
                mat = new Material(defaultSaturationBrightnessMaterial);
            }
            image.material = mat;

            // If SetHue ran before Start, its hue is applied now that the material exists.
            // Otherwise the hue starts at 0.
            SetHue(hueInitialized ? hue : 0);

            UpdateCursorAndColor();
            InitHandlers();
            if (patchVRKTBug)
            {
                VrCanvasStatus = GetComponentInParent<VrCanvasStatusInterface>();
            }
        }

        void OnDestroy()
        {
            saturation.valueChanged -= UpdateCursorAndColor;
            brightness.valueChanged -= UpdateCursorAndColor;

            // restore default material on the image
            if (image != null)
            {
                image.material = image.defaultMaterial;
            }

            // destroy temporary material we created
            if (mat != null)
            {
                // The copy was created with new Material, so it has to be destroyed explicitly.
                Destroy(mat);
            }
        }
        public void SetHue(float hue)
        {
            // Marks the hue as set so that Start reuses this value instead of 0 when SetHue runs
            // before the material exists.
            hueInitialized = true;
            this.hue = hue;
            if (mat != null)
            {
                // The material tint is the hue at full saturation and brightness.
                mat.color = (new HSBColor(hue, 1, 1)).ToColor();

                // The Image UI Widget requires a recalculation of the shape to match the mask when renamed or rehued
                if (image != null && image.maskable == true)
                {
                    image.enabled = false;
                    image.enabled = true;
                }
            }
            UpdateColor();
        }

        bool handlersReady = false;
        public void InitHandlers()
        {
            // This guard stops repeated calls from subscribing twice, which would run
            // UpdateCursorAndColor twice per change.
            if (handlersReady == true)
            {
                return;
            }

            saturation.valueChanged += UpdateCursorAndColor;
            brightness.valueChanged += UpdateCursorAndColor;

            handlersReady = true;
        }

        void UpdateSB(PointerEventData data)
        {
            Vector2 pos;

            // The screen point is converted into the rect's local space. It is then shifted by
            // cursorDragOffset and clamped to the rect edges.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, data.position, data.enterEventCamera, out pos);

            Vector2 p = pos - cursorDragOffset;
            if (p.x > rt.rect.max.x)
                p.x = rt.rect.max.x;
            if (p.x < rt.rect.min.x)
                p.x = rt.rect.min.x;
            if (p.y > rt.rect.max.y)
                p.y = rt.rect.max.y;
            if (p.y < rt.rect.min.y)
                p.y = rt.rect.min.y;

            // Example: for a rect spanning x from -50 to 50 (width 100), a clamped p.x of 25 gives
            // a saturation of (25+50)/100 = 0.75.
            saturation.Value = (p.x - rt.rect.min.x) / rt.rect.width;
            // Each assignment fires valueChanged, so the cursor and color update twice per event.
            // The first update pairs the new saturation with the old brightness.
            brightness.Value = (p.y - rt.rect.min.y) / rt.rect.height;
        }

        void UpdateColor()
        {
            color.Value = (new HSBColor(hue, saturation.Value, brightness.Value)).ToColor();
        }

        void UpdateCursorAndColor()
        {

            if (cursor != null && rt != null)
            {
                Vector2 anchoredPosition;

                // This is the inverse of UpdateSB's mapping: a saturation of 0.75 on the same
                // 100-wide rect puts the cursor at x 25.
                anchoredPosition.x = saturation.Value * rt.rect.width + rt.rect.min.x;
                anchoredPosition.y = brightness.Value * rt.rect.height + rt.rect.min.y;

                cursor.anchoredPosition = anchoredPosition;
            }

            UpdateColor();
        }

        // Drag handling
        public void OnPointerDown(PointerEventData data)
        {
            // Pointer down always updates, even when patchVRKTBug is set.
            UpdateSB(data);
        }

        // Drag handling
        public void OnPointerUp(PointerEventData data)
        {
            // Because && binds tighter than ||, this runs when the patch is off, or when a status
            // component was found and reports the VR canvas disabled. With the patch on and no
            // status component, release does nothing.
            if (!patchVRKTBug || VrCanvasStatus != null && !VrCanvasStatus.IsVrCanvasEnabled())
            {
                UpdateSB(data);

                if (endDragEvent != null)
                {
                    // The end-drag handler is always invoked with 0, not with the chosen values.
                    endDragEvent(0);
                }
            }
        }

        // Drag handling
        public void OnDrag(PointerEventData data)
        {
            if (!patchVRKTBug || VrCanvasStatus != null && !VrCanvasStatus.IsVrCanvasEnabled())
            {
                UpdateSB(data);
            }
        }
    }
}
