/*
 * For each model, lists the files it needs: its thumbnail file name and its file name with ".json"
 * appended. Names are matched literally, since UsesRegex returns false.
 */
using System.Collections.Generic;

namespace Dalvatro
{
    public class RequiredModelFilesProvider : AbstractRequiredModelFilesProvider
    {
        public RequiredModelFilesProvider(List<ModelData> models) : base(models)
        {
        }

        public override bool UsesRegex()
        {
            return false;
        }

        protected override void AddRequiredFilesForModel(ModelData model)
        {
            AddFileName(model.thumbFileName);
            AddFileName(model.fileName + ".json");
        }
    }   
}
