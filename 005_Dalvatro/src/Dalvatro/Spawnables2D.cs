/*
 * Builds and removes 2D UI elements for procedure commands under one parent RectTransform, keeping
 * one button per command uid. A Spawnable element receives its position data and the manager,
 * applies its look, then swaps its image only when the command's image name changes, releasing the
 * old name through the manager and requesting the new one with ShowImage as callback. The manager
 * also converts between percent coordinates, which start at the top-left with y growing downward,
 * and parent-local coordinates, which are centered with y growing upward.
 */
using UnityEngine;
using System.Collections.Generic;
using Dorlenia;
using UnityEngine.Networking;

namespace Dalvatro
{
    public abstract class Spawnable : MonoBehaviour {

        public Spawnables2DManager manager { get; private set; }

        public Position2DInterface positionData { get; private set; }

        public void Init(Position2DInterface command, Spawnables2DManager manager)
        {
            this.manager = manager;
            this.positionData = command;
            // The look is applied before any image change, so ShowImage and HideImage act on an
            // element already styled from the new data.
            SetLook();
            // Reusing the same image name skips both the release and the new request.
            if (command.image!= imageName)
            {
                // A blank or whitespace name clears the image; the previous name is released first
                // and may be null on the first Init.
                if (string.IsNullOrWhiteSpace(command.image))
                {
                    manager.FreeImage(imageName);
                    imageName = null;
                    HideImage();
                }
                else
                {
                    manager.FreeImage(imageName);
                    imageName = command.image;
                    manager.GetImage(imageName, ShowImage);
                }
            }
        }

        public abstract void SetLook();
        public abstract void HideImage();
        public abstract void ShowImage(Sprite sprite);

        private string imageName;

        /// <summary>
        /// manager is null when Init never ran, so nothing is released in that case.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (manager != null)
                manager.FreeImage(imageName);
            imageName = null;
        }
    }

    public abstract class Spawnable2DButton : Spawnable {
        public Button2DCommand command { get; private set; }
        public void Init(Button2DCommand command, Spawnables2DManager manager)
        {
            // The base Init runs before command is assigned, so during SetLook or ShowImage the
            // property still holds the previous command, or null on first use.
            base.Init(command, manager);
            this.command = command;
        }
        public void OnClick()
        {
            // A click before Init does nothing because command is still null.
            command?.OnClick();
        }
    }

    public class Spawnables2DManager : MonoBehaviour
    {
        /// <summary>
        /// Serves both as the instantiation parent and as the rect whose width and height every
        /// percent conversion uses.
        /// </summary>
        public RectTransform parent;

        public Spawnable2DButton button2DPrefab;

        /// <summary>
        /// Both maps are keyed by command uid.
        /// </summary>
        Dictionary<int, GameObject> spawnables = new Dictionary<int, GameObject>();
        Dictionary<int, Spawnable2DButton> buttons = new Dictionary<int, Spawnable2DButton>();

        class ImageData
        {
            public Texture2D texture;
            public Sprite sprite;
            public int refCount;
        }
        /// <summary>
        /// Keyed by file name; each entry holds the texture, its sprite and a reference count.
        /// </summary>
        Dictionary<string, ImageData> images = new Dictionary<string, ImageData>();

        private void OnDestroy()
        {
            Free();
        }
        /// <summary>
        /// Unity defers Destroy, so the OnDestroy of each hidden element, which calls FreeImage,
        /// runs only after FreeAllImages has returned.
        /// </summary>
        public void Free()
        {
            HideAll();
            FreeAllImages();
        }

        public void HideAll()
        {
            foreach (var spawnable in spawnables.Values)
            {
                // Unity's overloaded null test also skips elements already destroyed elsewhere.
                if(spawnable != null)
                    Destroy(spawnable.gameObject);
            }
            spawnables.Clear();

            foreach (var button in buttons.Values)
            {
                if (button != null)
                    Destroy(button.gameObject);
            }
            buttons.Clear();
        }

        public bool CreateSpawnable(BaseCommand command)
        {
            if (command is Button2DCommand button2DCommand)
            {
                Create2DButton(button2DCommand);
                return true;
            }
            return false;
        }

        public bool DestroySpawnable(BaseCommand command)
        {
            if (command is Button2DCommand button2DCommand)
            {
                Destroy2DButton(button2DCommand);
                return true;
            }
            return false;
        }

        void Create2DButton(Button2DCommand command)
        {
            
            Spawnable2DButton button;
            // A repeated create for the same uid reinitializes the existing button instead of
            // instantiating a second one.
            if (buttons.ContainsKey(command.uid))
            {
                button = buttons[command.uid];
            }
            else
            {
                button = Instantiate(button2DPrefab, parent);
                button.name = command.GetDescriptiveCommandName();
                buttons[command.uid] = button;
            }
            // Init is deferred through a zero-delay DelegateCoroutine; the null test covers a
            // button destroyed by Destroy2DButton or HideAll before the deferred call runs.
            new DelegateCoroutine(() =>
            {
                if (button != null)
                {
                    button.Init(command, this);
                }
            }
            , 0f).Run(false);
        }

        void Destroy2DButton(Button2DCommand command)
        {
            // An unknown uid is ignored.
            if (buttons.ContainsKey(command.uid))
            {
                Destroy(buttons[command.uid].gameObject);
                buttons.Remove(command.uid);
            }
        }

        /// <summary>
        /// Example with an 800 by 600 parent: percent (25, 10) gives x = (0.25 - 0.5) * 800 = -200
        /// and y = (0.5 - 0.1) * 600 = 240, i.e. left of center and upward.
        /// </summary>
        public Vector2 PercentToLocalPoint(Vector2 percentPos)
        {
            percentPos = percentPos.Clamp(0, 100);
            return new Vector2(
                (percentPos.x / 100 - 0.5f) * parent.rect.width,
                (0.5f - percentPos.y / 100) * parent.rect.height);
        }

        /// <summary>
        /// Sizes are only scaled, with no centering or y flip; (50, 50) on an 800 by 600 parent
        /// gives (400, 300).
        /// </summary>
        public Vector2 PercentToLocalVector(Vector2 percentVect)
        {
            percentVect = percentVect.Clamp(0, 100);
            return new Vector2(
                (percentVect.x / 100 ) * parent.rect.width,
                (percentVect.y / 100 ) * parent.rect.height);
        }

        /// <summary>
        /// Inverse of PercentToLocalPoint: local (-200, 240) on 800 by 600 gives (-0.25 + 0.5) *
        /// 100 = 25 and (-0.4 + 0.5) * 100 = 10, then passes through Clamp(0, 100).
        /// </summary>
        public Vector2 LocalToPercentPoint(Vector2 localPos)
        {
            return new Vector2(
                (localPos.x / parent.rect.width+ 0.5f) * 100,
                (-localPos.y / parent.rect.height + 0.5f) * 100).Clamp(0,100);
        }

        /// <summary>
        /// Unlike the point conversion, y is not negated here, matching PercentToLocalVector.
        /// </summary>
        public Vector2 LocalToPercentVector(Vector2 localVect)
        {
            return new Vector2(
                (localVect.x / parent.rect.width) * 100,
                (localVect.y / parent.rect.height) * 100).Clamp(0, 100);
        }

        public delegate void SetImageCallback(Sprite sprite);

        /// <summary>
        /// Spawnable.Init passes its ShowImage as the callback, so the sprite reaches the element
        /// through it.
        /// </summary>
        public void GetImage(string filename, SetImageCallback setImageCallback)
        {
        }
        
        /// <summary>
        /// Receives the element's previous image name, which is null when no image was set.
        /// </summary>
        public void FreeImage(string filename)
        {
            
        }

        public void FreeAllImages()
        {
            foreach (var data in images.Values)
            {
            }
        }

    }

}
