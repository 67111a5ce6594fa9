/*
 * Three providers each build a list of material names. The first takes the given ids, the second
 * collects the initial materials of models looked up by numeric guid, and the third builds one
 * regex pattern per configured model name. Each list is de-duplicated and uses
 * DorleniaMaterialFormat.extension as the file suffix. FreeContent drops the cached lists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dorlenia;

namespace FrameS
{
    public class UsedMaterialsInProcedureProvider : ContentProvider<List<string>>
    {
        private List<string> content;

        public UsedMaterialsInProcedureProvider(List<string> materialIds)
        {
            // Duplicates are removed before the suffix is added, keeping first-seen order:
            // ["a","a","b"] becomes ["a"+ext, "b"+ext].
            content = materialIds
                .Distinct()
                .Select(x => x + Dorlenia.Lib3D.DorleniaMaterialFormat.extension)
                .ToList();
        }

        public List<string> GetContent()
        {
            return content;
        }

        public void FreeContent()
        {
            content = null;
        }
    }

    public class InitialMaterialsInModelsProvider : ContentProvider<List<string>>
    {
        // content e' una lista con extensione
        private List<string> content;
        /// <summary>
        /// Bare material names. When the provider is built with withExtension false, this is the
        /// same list object as content.
        /// </summary>
        private List<string> contentWithoutExtension;

        public InitialMaterialsInModelsProvider(IEnumerable<string> modelGuids, bool withExtension = true)
        {
            content = new List<string>();

            foreach (var guid in modelGuids.Distinct())
            {
                // Guids that do not parse as a long are skipped without a message.
                if (long.TryParse(guid, out var longGuid))
                {
                    // Several models can share a material, so duplicates can pile up here until
                    // the Distinct below.
                    content.AddRange(ManagersHUB.instance.sharedMatStatus.GetAllInitialMaterialsOnModel(longGuid));
                }
            }

            // With the suffix, the two fields hold separate lists. Without it, both getters return
            // the same list object.
            if (withExtension)
            {
                contentWithoutExtension = content
                    .Distinct()
                    .ToList();
                content = contentWithoutExtension
                    .Select(x => x + Dorlenia.Lib3D.DorleniaMaterialFormat.extension)
                    .ToList();
            }
            else
            {
                content = content
                    .Distinct()
                    .ToList();
                contentWithoutExtension = content;
            }
        }

        public List<string> GetContent()
        {
            return content;
        }

        public List<string> GetContentWithoutExtension()
        {
            return contentWithoutExtension;
        }

        public void FreeContent()
        {
            content = null;
            contentWithoutExtension = null;
        }
    }

    /// <summary>
    /// materiali default per ogni modello
    /// </summary>
    public class DefaultMaterialsForModelsProvider : ContentProvider<List<string>>
    {
        private readonly ContentProvider<ConfigFile> configProvider;
        /// <summary>
        /// Starts empty. The first GetContent call that finds models fills it, and later calls
        /// reuse it.
        /// </summary>
        private List<string> content = new List<string>();

        public DefaultMaterialsForModelsProvider(ContentProvider<ConfigFile> configProvider)
        {
            this.configProvider = configProvider;
        }

        public void FreeContent()
        {
            content = null;
        }

        public List<string> GetContent()
        {
            // While the config or its models list is missing, nothing is built or cached, so a
            // later call can try again.
            if (configProvider?.GetContent()?.models is null)
            {
                return content;
            }

            // The cache counts as filled only when non-empty. A config with zero models is rebuilt
            // on every call.
            if (content.Any())
            {
                return content;
            }

            content = configProvider.GetContent().models
                .Select(m => BuildRegexStringFromModelName(m.modelName))
                .Distinct()
                .ToList();

            return content;
        }

        private string BuildRegexStringFromModelName(string modelName)
        {
            // For "dir/chair.fbx" this gives Escape("chair" + separator) + ".+" +
            // Escape(extension). The pattern needs at least one character between separator and
            // suffix and has no ^ or $ anchors.
            var firstPart = System.Text.RegularExpressions.Regex.Escape(System.IO.Path.GetFileNameWithoutExtension(modelName) + Dorlenia.Lib3D.DorleniaMaterialFormat.categorySeparator);
            var secondPart = System.Text.RegularExpressions.Regex.Escape(Dorlenia.Lib3D.DorleniaMaterialFormat.extension);
            return firstPart + ".+" + secondPart;
        }
    }

}
