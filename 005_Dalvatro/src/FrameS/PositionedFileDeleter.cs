using UnityEngine;
using Dorlenia;
using Dorlenia.HTTP;

namespace FrameS
{

    /// <summary>
    /// Deletes a file which is in a subfolder / specify only the filename with extension
    /// </summary>
    public class PositionedFileDeleter : RemoteFileDeleter
    {
        /// <summary>
        /// Passes an empty third argument to the base class; the folders travel as the extra form
        /// fields "mainpath" and "subpath".
        /// </summary>
        public PositionedFileDeleter(string mainFolder, string subFolder, string fileName) :
            base(GenericSettings<Configuration>.instance.sharedFileDeleteUrl, fileName, "")
        {
            request.addField("mainpath", mainFolder);
            request.addField("subpath", subFolder);
        }
    }
}
