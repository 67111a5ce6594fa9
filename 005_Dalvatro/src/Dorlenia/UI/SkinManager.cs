/*
 * Recolours UI components from named skins held in the UISkinSettings instance, and saves or loads
 * the skin list as JSON. ApplySkin walks a fixed list of component types over the scene or a
 * subtree. For each component, FindSkin picks a skin from the SkinTag returned by
 * GetComponentInParentAll, or the default skin for UI objects. A type-specific ApplySkinTo
 * overload then writes colours, colour blocks or font style. SkipSkin keeps child graphics of
 * buttons, input fields, sliders, scrollbars and toggles from fighting the parent's tinting. A
 * static flag decides whether navigation is disabled on selectables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dorlenia.ExtendGameObjects;
using UnityEngine;
using UnityEngine.UI;

namespace Dorlenia.UI
{
    [AddComponentMenu("Dorlenia/UI/Skin/Skin Manager")]
    public class SkinManager : MonoBehaviour
    {
        public bool disableUiNavigation = true;
        /// <summary>
        /// Static copy read by the static methods. It keeps its default of true until some
        /// SkinManager's Start runs, and the last one to start wins.
        /// </summary>
        static bool _disableUiNavigation = true;
        void Start()
        {
            // Copied before ApplySkin so this first pass already honours the inspector setting.
            _disableUiNavigation = disableUiNavigation;
            ApplySkin();
        }

        /// <summary>
        /// JsonUtility serialises objects, not bare lists, so the skin list is wrapped in this
        /// class for both SaveSkin and DeserializeSkin; the field name list becomes the JSON key.
        /// </summary>
        public class SerializeSkinArrayWrapper
        {
            public List<SkinProperties> list = new List<SkinProperties>();
            
            public SerializeSkinArrayWrapper()
            {
            }

            public SerializeSkinArrayWrapper(List<SkinProperties> externalList)
            {
                list = externalList;
            }
        }

        /// <summary>
        /// Returns the current skin filename
        /// </summary>
        /// <returns></returns>
        static public string GetCurrentSkinFileName()
        {
            // The skin name goes through IOUtility.GetValidFileName with '_' before .json is
            // appended, so SaveSkin writes a file name rather than the raw skin name.
            return IOUtility.GetValidFileName(UISkinSettings.instance.skinName,'_') + ".json";
        }

        /// <summary>
        /// Save current skin to the given folder
        /// </summary>
        static public bool SaveSkin(string path)
        {
            // IO and serialisation failures are logged and turned into a false return, so callers
            // only check the bool.
            try
            {
                var json = JsonUtility.ToJson(new SerializeSkinArrayWrapper(UISkinSettings.instance.skinAttributeSet));
                string fileName = Path.Combine(path, GetCurrentSkinFileName());
                // CreateDirectory makes any missing folders on the way and does nothing if they
                // exist, so saving into a new folder works.
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                File.WriteAllText(fileName, json);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads skin from the given file
        /// </summary>
        /// <param name="filePath">Path of the skin file</param>
        static public bool LoadSkin(string filePath)
        {
            try
            {
                var json = File.ReadAllText(filePath);
                // The skin name comes from the file name, so Skins/Dark.json loads as skin Dark.
                // DeserializeSkin catches its own errors, so this catch covers reading the file.
                return DeserializeSkin(Path.GetFileNameWithoutExtension(filePath), json);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                return false;
            }
        }

        static public bool DeserializeSkin(string skinName, string json)
        {
            try
            {
                UISkinSettings.instance.skinName = skinName;
                var deserialized = JsonUtility.FromJson<SerializeSkinArrayWrapper>(json);
                // The whole attribute list is replaced, not merged. Nothing is re-applied here, so
                // ApplySkin must be called afterwards for the scene to change.
                UISkinSettings.instance.skinAttributeSet = deserialized.list;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A null target searches the whole scene, otherwise the target's subtree. An object with
        /// several of these components is visited once per matching type. For example, a Button's
        /// Image is reached in both the Button and Image passes, and SkipSkin leaves it to the
        /// Button.
        /// </summary>
        static public void ApplySkin(GameObject target = null)
        {
            ApplySkinToComponents<Button>(target);
            ApplySkinToComponents<Image>(target);
            ApplySkinToComponents<RawImage>(target);
            ApplySkinToComponents<UIDrawBase>(target);
            ApplySkinToComponents<Text>(target);
            ApplySkinToComponents<TMPro.TMP_Text>(target);
            ApplySkinToComponents<TMPro.TMP_InputField>(target);
            ApplySkinToComponents<InputField>(target);
            ApplySkinToComponents<Toggle>(target);
            ApplySkinToComponents<Slider>(target);
            ApplySkinToComponents<Scrollbar>(target);
            ApplySkinToComponents<Camera>(target);
        }

        static private void ApplySkinToComponents<T>(GameObject target = null) where T : Component
        {
            IEnumerable<T> components;
            if (target == null)
            {
                //including unactive
                components = GameObjectExtension.FindAllObjectInScene<T>();
            }
            else
            {
                //including unactive
                components = target.GetComponentsInChildren<T>(true);
            }

            foreach (var obj in components)
            {                
                SkinTag skinTag;
                var skin = FindSkin(obj.gameObject, out skinTag);
                // skin is null only when the tag sets ignoreSkin, or when the object has no
                // RectTransform and no enabled SkinTag. The settings' lookups always return an
                // object.
                if (skin != null)
                {
                    if (obj is Button)
                    {
                        ApplySkinTo(skin, skinTag, obj as Button);
                    }
                    else if (obj is Image)
                    {
                        ApplySkinTo(skin, skinTag, obj as Image);
                    }
                    else if (obj is RawImage)
                    {
                        ApplySkinTo(skin, skinTag, obj as RawImage);
                    }
                    else if (obj is UIDrawBase)
                    {
                        ApplySkinTo(skin, skinTag, obj as UIDrawBase);
                    }
                    else if (obj is Text)
                    {
                        ApplySkinTo(skin, skinTag, obj as Text);
                    }
                    else if (obj is TMPro.TMP_Text)
                    {
                        ApplySkinTo(skin, skinTag, obj as TMPro.TMP_Text);
                    }
                    else if (obj is TMPro.TMP_InputField)
                    {
                        ApplySkinTo(skin, skinTag, obj as TMPro.TMP_InputField);
                    }
                    else if (obj is InputField)
                    {
                        ApplySkinTo(skin, skinTag, obj as InputField);
                    }
                    else if (obj is Toggle)
                    {
                        ApplySkinTo(skin, skinTag, obj as Toggle);
                    }
                    else if (obj is Slider)
                    {
                        ApplySkinTo(skin, skinTag, obj as Slider);
                    }
                    else if (obj is Scrollbar)
                    {
                        ApplySkinTo(skin, skinTag, obj as Scrollbar);
                    }
                    else if (obj is Camera)
                    {
                        ApplySkinTo(skin, skinTag, obj as Camera);
                    }
                    else
                    {
                        // Every type named in ApplySkin has a branch above. Adding a type there
                        // needs a branch and an ApplySkinTo overload here, or the loop throws.
                        throw new Exception("Implement the missing case!");
                    }
                }
                else // no skin found
                {
                    // Unskinned selectables still lose navigation when the flag is set.
                    Selectable uiSelectable = obj.GetComponent<Selectable>();
                    if (uiSelectable != null && _disableUiNavigation)
                    {
                        UI_Utils.DisableNavigation(uiSelectable);
                    }
                }
            }
        }

        static SkinProperties FindSkin(GameObject obj, out SkinTag skinTag)
        {
            // A disabled tag is treated as absent. skinTag is reset to null below, so its
            // highlight and force flags are ignored too, and a UI object falls back to the default
            // skin.
            skinTag = obj.GetComponentInParentAll<SkinTag>();
            if (skinTag != null && skinTag.enabled)
            {
                if (skinTag.ignoreSkin) return null;
                return UISkinSettings.instance.GetSkin(skinTag.skinName);
            }
            skinTag = null;
            // Cameras have no RectTransform, so a Camera is only recoloured when an enabled
            // SkinTag is found for it.
            if (obj.GetComponent<RectTransform>() == null)
                return null; // it is not a UI element    
            return UISkinSettings.instance.GetDefaultSkin();
        }

        static void ApplySkinTo(SkinProperties skin, SkinTag skinTag, Button button)
        {
            // ColorBlock is a struct copy, so it is edited and assigned back; assigning a member
            // of button.colors directly would not compile.
            var cb = button.colors;
            cb.normalColor = skin.normalButtonColor;
            cb.highlightedColor = skin.mouseOverButtonColor;
            cb.disabledColor = skin.disabledButtonColor;
            cb.pressedColor = skin.pressedButtonColor;
            button.colors = cb;
            if (_disableUiNavigation)
            {
                UI_Utils.DisableNavigation(button);
            }
        }

        static void ApplySkinTo(SkinProperties skin, SkinTag skinTag, Toggle toggle)
        {
            var cb = toggle.colors;
            cb.normalColor = skin.normalButtonColor;
            cb.highlightedColor = skin.mouseOverButtonColor;
            cb.disabledColor = skin.disabledButtonColor;
            cb.pressedColor = skin.pressedButtonColor;
            cb.selectedColor = skin.pressedButtonColor;
            toggle.colors = cb;
            if (_disableUiNavigation)
            {
                UI_Utils.DisableNavigation(toggle);
            }
            // The background is set to white so it does not alter the colour block tint set above.
            // The checkmark graphic gets the plain button colour.
            if (toggle.targetGraphic != null)
            {
                toggle.targetGraphic.color = Color.white;
            }
            if (toggle.graphic != null)
            {
                toggle.graphic.color = skin.normalButtonColor;
            }
        }

        static void ApplySkinTo(SkinProperties skin, SkinTag skinTag, Slider slider)
        {
            var cb = slider.colors;
            cb.normalColor = skin.normalButtonColor;
            cb.highlightedColor = skin.mouseOverButtonColor;
            cb.disabledColor = skin.disabledButtonColor;
            cb.pressedColor = skin.pressedButtonColor;
            slider.colors = cb;
            if (_disableUiNavigation)
            {
                UI_Utils.DisableNavigation(slider);
            }
            if (slider.targetGraphic != null)
            {
                slider.targetGraphic.color = Color.white;
            }
            // The fill graphic takes the normal button colour. SkipSkin also excludes it from the
            // disabled colour given to other slider children.
            if (slider.fillRect != null)
            {
                var graphic = slider.fillRect.GetComponent<Graphic>();
                if (graphic != null)
                    graphic.color = skin.normalButtonColor;
            }
        }

        static void ApplySkinTo(SkinProperties skin, SkinTag skinTag, Scrollbar scrollbar)
        {
            var cb = scrollbar.colors;
            cb.normalColor = skin.normalButtonColor;
            cb.highlightedColor = skin.mouseOverButtonColor;
            cb.disabledColor = skin.disabledButtonColor;
            cb.pressedColor = skin.pressedButtonColor;
            scrollbar.colors = cb;
            if (_disableUiNavigation)
            {
                UI_Utils.DisableNavigation(scrollbar);
            }
            if (scrollbar.targetGraphic != null)
            {
                scrollbar.targetGraphic.color = Color.white;
            }
        }

        /// <summary>
        /// Returns true when the generic image colouring in the Image, RawImage and UIDrawBase
        /// overloads must not run, sometimes setting a colour itself first. An Image on a Button
        /// becomes white. A slider background becomes disabledButtonColor, while fill and handle
        /// keep what the Slider overload gives them. Toggle graphics other than checkmark and
        /// background fall through to normal image skinning.
        /// </summary>
        static bool SkipSkin(SkinProperties skin, SkinTag skinTag, Graphic image)
        {
            // forceOverride on the tag bypasses every rule below.
            if (skinTag != null && skinTag.forceOverride)
                return false;
            if (image.GetComponent<Button>() != null || image.GetComponent<InputField>() != null)
            {
                image.color = Color.white;
                return true;
            }

            if (image.GetComponentInParentAll<Slider, Graphic>() != null)
            {
                var slider = image.GetComponentInParentAll<Slider, Graphic>();
                // Compared by RectTransform because fillRect is a RectTransform, not a Graphic.
                if (image.rectTransform != slider.fillRect && image != slider.targetGraphic)
                    image.color = skin.disabledButtonColor;
                return true;
            }

            if (image.GetComponentInParentAll<Scrollbar, Graphic>() != null)
            {
                var scrollbar = image.GetComponentInParentAll<Scrollbar, Graphic>();
                if (image != scrollbar.targetGraphic)
                    image.color = skin.disabledButtonColor;
                return true;
            }

            if (image.GetComponentInParentAll<Toggle, Graphic>() != null)
            {
                var toggle = image.GetComponentInParentAll<Toggle, Graphic>();
                // Only the checkmark and background are owned by the Toggle overload; other
                // graphics under a toggle are skinned as plain images.
                if (image != toggle.graphic && image != toggle.targetGraphic)
                {
                    return false;
                }
                return true;
            }

            return false;
        }

        static void ApplySkinTo(SkinProperties skin, SkinTag skinTag, Image image)
        {
            if (SkipSkin(skin, skinTag, image))
                return;
            // forceButtonSkin makes a plain image look like a button, using the button colours
            // instead of the image ones.
            if (skinTag != null && skinTag.forceButtonSkin)
            {
                if (skinTag.isHighlighted)
                    image.color = skin.mouseOverButtonColor;
                else
                    image.color = skin.normalButtonColor;
                return;
            }
            if (skinTag != null && skinTag.isHighlighted)
                image.color = skin.hilightImageColor;
            else
                image.color = skin.normalImageColor;
        }

        static void ApplySkinTo(SkinProperties skin, SkinTag skinTag, RawImage image)
        {
            if (SkipSkin(skin, skinTag, image))
                return;
            if (skinTag != null && skinTag.forceButtonSkin)
            {
                if (skinTag.isHighlighted)
                    image.color = skin.mouseOverButtonColor;
                else
                    image.color = skin.normalButtonColor;
                return;
            }
            if (skinTag != null && skinTag.isHighlighted)
                image.color = skin.hilightImageColor;
            else
                image.color = skin.normalImageColor;
        }

        static void ApplySkinTo(SkinProperties skin, SkinTag skinTag, UIDrawBase image)
        {
            if (SkipSkin(skin, skinTag, image))
                return;

            if (skinTag != null && skinTag.forceButtonSkin)
            {
                if (skinTag.isHighlighted)
                    image.color = skin.mouseOverButtonColor;
                else
                    image.color = skin.normalButtonColor;
                return;
            }
            if (skinTag != null && skinTag.isHighlighted)
            {
                image.color = skin.hilightImageColor;
            }
            else
            {
                image.color = skin.normalImageColor;
            }
        }
        

        static void ApplySkinTo(SkinProperties skin, SkinTag skinTag, Text text)
        {
            if (skinTag != null && skinTag.isHighlighted)
                text.color = skin.textHighlightColor;
            else
                text.color = skin.textColor;
            // Text takes the Unity FontStyle as is; TMP text needs the mapping below.
            text.fontStyle = skin.fontStyle;
        }

        static void ApplySkinTo(SkinProperties skin, SkinTag skinTag, TMPro.TMP_Text text)
        {
            if (skinTag != null && skinTag.isHighlighted)
                text.color = skin.textHighlightColor;
            else
                text.color = skin.textColor;

            // TMP uses its own FontStyles enum, so Unity's FontStyle is mapped case by case.
            switch (skin.fontStyle)
            {
                case FontStyle.Normal: text.fontStyle = TMPro.FontStyles.Normal; break;
                case FontStyle.Italic: text.fontStyle = TMPro.FontStyles.Italic; break;
                case FontStyle.Bold: text.fontStyle = TMPro.FontStyles.Bold; break;
                case FontStyle.BoldAndItalic: text.fontStyle = TMPro.FontStyles.Bold; break;
            }
        }

        static void ApplySkinTo(SkinProperties skin, SkinTag skinTag, TMPro.TMP_InputField input)
        {
            var cb = input.colors;
            // Input fields use the image colours by default and the button colours only with
            // forceButtonSkin. Disabled and pressed always come from the button set.
            if (skinTag != null && skinTag.forceButtonSkin)
            {
                cb.normalColor = skin.normalButtonColor;
                cb.highlightedColor = skin.mouseOverButtonColor;
            }
            else
            {
                cb.normalColor = skin.normalImageColor;
                cb.highlightedColor = skin.hilightImageColor;
            }
            cb.disabledColor = skin.disabledButtonColor;
            cb.pressedColor = skin.pressedButtonColor;
            input.colors = cb;
            if (_disableUiNavigation)
            {
                UI_Utils.DisableNavigation(input);
            }
        }

        static void ApplySkinTo(SkinProperties skin, SkinTag skinTag, InputField input)
        {
            var cb = input.colors;
            if (skinTag != null && skinTag.forceButtonSkin)
            {
                cb.normalColor = skin.normalButtonColor;
                cb.highlightedColor = skin.mouseOverButtonColor;
            }
            else
            {
                cb.normalColor = skin.normalImageColor;
                cb.highlightedColor = skin.hilightImageColor;
            }
            cb.disabledColor = skin.disabledButtonColor;
            cb.pressedColor = skin.pressedButtonColor;
            input.colors = cb;
            if (_disableUiNavigation)
            {
                UI_Utils.DisableNavigation(input);
            }
        }

        static void ApplySkinTo(SkinProperties skin, SkinTag skinTag, Camera cam)
        {
            // Uses the normal image colour as the camera's background.
            cam.backgroundColor = skin.normalImageColor;
        }

    }
}
