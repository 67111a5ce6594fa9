using System;

namespace RemoteAssistance
{
    /// <summary>
    /// A file shared in a call. It crosses the data channel serialised by SerializeFileHelper, whose binder only
    /// takes types of this assembly.
    /// </summary>
    [Serializable]
    public class RAFile
    {
        public string FileName;
        public EFileExtension FileExtension;
        public byte[] Data;
    }
}
