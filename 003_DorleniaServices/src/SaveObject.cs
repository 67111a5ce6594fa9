/*
 * Concrete SaveResource for raw bytes with a given extension; without a storage argument the
 * configured resources strategy is used.
 */
using UnityEngine;

namespace Dorlenia.Services {
    public class SaveObject : SaveResource {
        public SaveObject(string dir, string file, string extension, byte[] data) : this(dir, file, extension, data, ServicesManager.Instance.dorleniaSettings.resourcesStrategy) { }
        public SaveObject(string dir, string file, string extension, byte[] data, ResourcesStrategyType storage) : base(dir, file, extension, data, storage) { }
    }
}
