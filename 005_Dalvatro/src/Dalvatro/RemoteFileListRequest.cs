/*
 * Downloads the shared file list from the configured address, sorts it by clean name and stores it
 * in MultimediaBrowser.remoteFileList.
 */
using EnhancedUI.EnhancedScroller;
using FrameS;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public class RemoteFileListRequest : FileInfoListDownloader
    {
        public RemoteFileListRequest() : base(Dorlenia.GenericSettings<Configuration>.instance.loadSharedFileList)
        {

        }

        protected override void CompletedWithSuccess()
        {
            base.CompletedWithSuccess();
            
            SerializableFileList list = GetContent();
            // Sorting here gives the online list the same clean-name order as the offline path.
            list.list = list.list.OrderBy(e => e.cleanName).ToList();

            SingleAccessPoint<MultimediaBrowser>.instance.remoteFileList = list;
        }
    }
}
