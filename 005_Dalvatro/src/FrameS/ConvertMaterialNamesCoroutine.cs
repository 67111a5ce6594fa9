/*
 * Renames every distinct shared material under a model so that its name starts with the model's
 * name and a category separator. The model comes from a provider when the coroutine runs, and a
 * missing model ends it with failure code -1. Materials are first collected into a dictionary
 * keyed by name, so a material shared by many renderers is renamed once.
 */
using System.Collections;
using System.Collections.Generic;
using Dorlenia;
using Dorlenia.Lib3D;
using UnityEngine;
using Zallevel;

namespace FrameS
{
	public class ConvertMaterialNamesCoroutine : BaseCoroutine
	{
		private CoroutineProvider<GameObject> modelProvider;

		public ConvertMaterialNamesCoroutine(CoroutineProvider<GameObject> modelProvider)
		{
			this.modelProvider = modelProvider;
		}

		public override IEnumerator MainCoroutine()
		{
			GameObject model = modelProvider.GetContent();

			if (model == null)
			{
				CallCompletedWithFailure(-1, "not null model required");
				yield break;
			}

			Dictionary<string, Material> matDB = new Dictionary<string, Material>();
			var renderList = model.GetComponentsInChildren<Renderer>();
			foreach (var renderer in renderList)
			{
				int matcount = renderer.sharedMaterials.Length;
				for (int i = 0; i < matcount; ++i)
				{
					// Entries are keyed by the original name, so when two different materials
					// share a name only the last one seen is kept and renamed.
					if (renderer.sharedMaterials[i] != null)
						matDB[renderer.sharedMaterials[i].name] = renderer.sharedMaterials[i];
				}
			}

			foreach (var mat in matDB.Values)
			{
				// Example: model "Pump" and material "Steel" give "Pump", then the separator, then
				// the file-name-safe form of "Steel".
				string finalName = model.name + DorleniaMaterialFormat.categorySeparator + IOUtility.GetValidFileName(mat.name);
				// rename
				mat.name = finalName;
			}

			CallCompletedWithSuccess();
		}
	}
}
