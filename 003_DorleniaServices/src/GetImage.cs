/*
 * Loads an image either as a Texture2D in asset or, when an Image component is given, straight
 * onto that component's sprite.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Dorlenia.Services {
    public class GetImage : GetResource {
        public Texture2D asset;

        Image _image;

        public GetImage(string dir, string file, string extension, Image image = null) : base(dir, file, extension) { 
            _image = image;
        }
        public GetImage(string dir, string file, string extension, ResourcesStrategyType storage, Image image = null) : base(dir, file, extension, storage) {
            _image = image;
        }

        protected override Task ParseObjectResult(UnityEngine.Object obj) {
            if(_image != null) {
                // The object is cast with as, so a result that is not a Sprite leaves the sprite
                // null; asset is not set on this branch.
                _image.sprite = obj as Sprite;
            }
            else {
                asset = obj as Texture2D;
            }
            return Task.CompletedTask;
            
        }

        protected override Task ParseBinaryResult(byte[] buffer) {
            // The 1x1 size is only a starting value; LoadImage resizes the texture to the decoded
            // image, and the sprite then covers it with its pivot at the bottom-left.
            asset = new Texture2D(1, 1);
            asset.LoadImage(buffer);
            if (_image != null) {
                _image.sprite = Sprite.Create(asset, new Rect(0, 0, asset.width, asset.height), new Vector2());
            }
            return Task.CompletedTask;
        }
    }
}
