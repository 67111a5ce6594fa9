/*
 * Lists the material file names recorded in DefaultCustomMaterialsData components under a model,
 * adding the material file suffix. The list is rebuilt on each GetContent call, so FreeContent has
 * nothing to release.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dorlenia;
using Dorlenia.Lib3D;

namespace FrameS
{
    /// <summary>
    /// Extracts the custom materials used in this model (from the DefaultCustomMaterialsData)
    /// </summary>
    public class UsedMaterialsInModelDetector : ContentProvider<List<string>>
    {
        ContentProvider<GameObject> modelProvider;

        public UsedMaterialsInModelDetector(ContentProvider<GameObject> modelProvider)
        {
            this.modelProvider = modelProvider;
        }

        public List<string> GetContent()
        {
            List<string> result = new List<string>();
            GameObject model = modelProvider.GetContent();
            // An empty list, not null, when no model is available.
            if (model == null)
                return result;

            // This skips components on inactive objects, because GetComponentsInChildren excludes
            // them by default.
            DefaultCustomMaterialsData[] compMD = model.GetComponentsInChildren<DefaultCustomMaterialsData>();
            foreach (var mgr in compMD)
            {
                foreach(var data in mgr.datas)
                {
                    if (!string.IsNullOrEmpty(data.materialName))
                        result.Add(data.materialName + DorleniaMaterialFormat.extension);
                }
            }

            // Duplicates across components are removed, keeping first-seen order.
            result = result.Distinct().ToList();
            return result;
        }

        public void FreeContent()
        {
        }
    }
}
