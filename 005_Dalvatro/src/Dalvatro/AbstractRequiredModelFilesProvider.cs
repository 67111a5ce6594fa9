/*
 * Collects the distinct file names that a set of models needs. GetContent clears the list, asks
 * the subclass's AddRequiredFilesForModel to report each model's files through AddFileName, and
 * then drops duplicates. FreeContent clears the list and releases the models, so it belongs after
 * the last GetContent call.
 */
using System.Collections.Generic;
using System.Linq;
using Dorlenia;

namespace Dalvatro
{
    public abstract class AbstractRequiredModelFilesProvider : ContentProvider<List<string>>
    {
        private List<ModelData> modelsList;
        private List<string> fileNames = new List<string>();

        public abstract bool UsesRegex();
        protected abstract void AddRequiredFilesForModel(ModelData model);

        public AbstractRequiredModelFilesProvider(List<ModelData> models)
        {
            modelsList = models;
        }

        public List<string> GetContent()
        {
            fileNames.Clear();
            foreach (ModelData model in modelsList)
            {
                AddRequiredFilesForModel(model);
            }
            // Reported names a, b, a come back as a, b. The returned list is this field itself, so
            // a later GetContent or FreeContent clears the caller's copy too.
            fileNames = fileNames.Distinct().ToList();
            return fileNames;
        }

        protected void AddFileName(string fileName)
        {
            fileNames.Add(fileName);
        }

        public void FreeContent()
        {
            fileNames.Clear();
            modelsList = null;
        }
    }
}
