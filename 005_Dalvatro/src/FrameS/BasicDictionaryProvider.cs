/*
 * Exposes one entry of a dictionary held by another content provider as its own content, looked up
 * by a fixed key.
 */
using Dorlenia;

namespace FrameS
{
	public class BasicDictionaryProvider<Key, Value> : ContentProvider<Value> {
		private ContentProvider<System.Collections.Generic.Dictionary<Key, Value>> contentDictionary;
		private Key key;

		public BasicDictionaryProvider(ContentProvider<System.Collections.Generic.Dictionary<Key, Value>> dictionary, Key key) {
			this.contentDictionary = dictionary;
			this.key = key;
		}

		public Value GetContent() {
			// The wrapped provider's GetContent is called again for each check and lookup. A
			// missing provider, dictionary or key all give default(Value).
			if(contentDictionary == null || contentDictionary.GetContent() == null) {
				UnityEngine.Debug.Log("provider cant be null");
				return default(Value);
			}
			if(contentDictionary.GetContent().ContainsKey(key)) {
				return contentDictionary.GetContent()[key];
			}

			return default(Value);
		}

		public void FreeContent() {
		}
	}
}
