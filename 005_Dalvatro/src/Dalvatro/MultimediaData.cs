/*
 * Pairs one remote file entry with its media type and availability.
 */
using FrameS;

namespace Dalvatro
{
    public class MultimediaData
    {
        public SerializableFileListEntry fileEntry;

        public MultimediaType type;
        public bool available;
    }
}
