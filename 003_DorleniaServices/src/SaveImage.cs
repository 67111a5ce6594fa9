/*
 * Saves an image through SaveObject. A Texture2D is always encoded as PNG, whatever extension is
 * given, while raw bytes are written unchanged. Without a storage argument the configured strategy
 * is used.
 */
using UnityEngine;

namespace Dorlenia.Services {
    public class SaveImage : SaveObject {

        public SaveImage(string dir, string file, string extension, Texture2D tex) : this(dir, file, extension, tex, ServicesManager.Instance.dorleniaSettings.resourcesStrategy) { }
        public SaveImage(string dir, string file, string extension, Texture2D tex, ResourcesStrategyType storage) : base(dir, file, extension, tex.EncodeToPNG(), storage) { }

        public SaveImage(string dir, string file, string extension, byte[] data) : this(dir, file, extension, data, ServicesManager.Instance.dorleniaSettings.resourcesStrategy) { }
        public SaveImage(string dir, string file, string extension, byte[] data, ResourcesStrategyType storage) : base(dir, file, extension, data, storage) { }
    }
}
