/*
 * Saves JSON with the extension fixed to "json": objects are serialized by JsonUtility, strings
 * are encoded as UTF-8, and bytes are written as given. Overloads without a storage argument use
 * the configured resources strategy.
 */
using System.Text;
using UnityEngine;

namespace Dorlenia.Services {
	public class SaveJSON : SaveObject {

		public SaveJSON(string dir, string file, object obj) : this(dir, file, obj, ServicesManager.Instance.dorleniaSettings.resourcesStrategy) { }
		/// <summary>
		/// An argument typed as string binds to the more specific string overload, so only other
		/// objects reach JsonUtility here.
		/// </summary>
		public SaveJSON(string dir, string file, object obj, ResourcesStrategyType storage) : this(dir, file, JsonUtility.ToJson(obj), storage) { }

		public SaveJSON(string dir, string file, string json) : this(dir, file, json, ServicesManager.Instance.dorleniaSettings.resourcesStrategy) { }
		public SaveJSON(string dir, string file, string json, ResourcesStrategyType storage) : base(dir, file, "json", Encoding.UTF8.GetBytes(json), storage) { }

		public SaveJSON(string dir, string file, byte[] data) : this(dir, file, data, ServicesManager.Instance.dorleniaSettings.resourcesStrategy) { }
		public SaveJSON(string dir, string file, byte[] data, ResourcesStrategyType storage) : base(dir, file, "json", data, storage) { }
	}
}
