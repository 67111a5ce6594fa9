/*
 * Lists the material file names for one slide. The names are parsed from a materials file read
 * from disk or from the configuration's stored file contents, and the suffix is added. The list is
 * rebuilt on every call.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorlenia;
using Dorlenia.Lib3D;

namespace FrameS
{
    public class UsedMaterialsInSlideDetector : ContentProvider<List<string>>
    {
        private int slide;
        private bool readMaterialsFile;

        public UsedMaterialsInSlideDetector(int slide, bool readMaterialsFile = false)
        {
            this.slide = slide;
            this.readMaterialsFile = readMaterialsFile;
        }

        public List<string> GetContent()
        {
            List<string> result = new List<string>();
            string materialsContent;
            // Example: slide 3 gives materialsFilePArt + "3.txt". The same string serves as the
            // disk path or as the configuration key.
            string materialsFilePath = GenericSettings<Configuration>.instance.materialsFilePArt + slide + ".txt";

            if (readMaterialsFile)
            {
                if (File.Exists(materialsFilePath))
                {
                    materialsContent = File.ReadAllText(materialsFilePath);
                }
                else
                {
                    // A missing file on disk gives an empty list.
                    return result;
                }
            }
            else
            {
                // The configuration's stored content is looked up with the same path string as its
                // key.
                materialsContent = LazyCreateSingleton<ConfigurationManager>.instance.configuration.GetFileContent(materialsFilePath);
            }

            var mats = new SharedMaterialStatus.SyncAllMat();
            // The text is parsed into the material entries that the loop below walks.
            mats.deserializza(materialsContent);

            foreach (var elem in mats)
                result.Add(elem.matName + DorleniaMaterialFormat.extension);

            // Materials repeated in the file appear once.
            result = result.Distinct().ToList();
            return result;
        }

        public void FreeContent()
        {
        }
    }
}
