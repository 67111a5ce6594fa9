/*
 * Routes a received RAFile to the viewer for its type, which subclasses supply through the three
 * abstract open methods.
 */
using UnityEngine;

namespace RemoteAssistance
{
    public abstract class BaseMediaManager : MonoBehaviour
    {
        protected abstract void OpenImage(byte[] fileData);
        protected abstract void OpenPDF(byte[] fileData);
        protected abstract void OpenVideo(byte[] fileData);

        public void OpenFile(RAFile file)
        {
            // PNG and jpg share OpenImage; an enum value with no case here is ignored without any
            // callback or error.
            switch (file.FileExtension)
            {
                case EFileExtension.PNG:
                    OpenImage(file.Data);
                break;
                case EFileExtension.PDF:
                    OpenPDF(file.Data);
                break;
                case EFileExtension.mp4:
                    OpenVideo(file.Data);
                break;
                case EFileExtension.jpg:
                    OpenImage(file.Data);
                break;
            }
        }
    }
}
