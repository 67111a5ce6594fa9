/*
 * Holds a sticker's color text and writes it as one JSON field line.
 */
using System;

namespace RemoteAssistance {

    [Serializable]
    public class StickerData {

        public string imageColor;

        public string DataToJSON() {

            return $"\"imageColor\": \"{imageColor}\"\n";
        }
    }
}
