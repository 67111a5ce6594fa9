/*
 * Adds a color-editing flag, off by default, to the shared modifier flags.
 */
using System;

namespace RemoteAssistance {

    [Serializable]
    public class StickerModifiers : MarkerModifiers {

        public bool imageColor = false;

    }
}
