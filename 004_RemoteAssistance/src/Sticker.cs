/*
 * A marker whose images all share one color, stored as an HTML string in data.imageColor. Init
 * records the type and adopts the first image's current color. SetColor and Draw apply the stored
 * color to every image. DataToJSON joins the shared marker fields and the color field into one
 * JSON object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RemoteAssistance {

    public class Sticker : Marker {

        public StickerData data;
        public StickerModifiers modifiers;
        public List<Image> stickerImages = new List<Image>();

        public override string DataToJSON() {

            // Doubled braces are literal, so the result is an opening brace, a newline, both field
            // blocks and a closing brace.
            string json = $"{{\n{markerData.MarkerDataToJSON() + data.DataToJSON()}}}";

            return json;
        }

        public override void Draw() {
            
            DrawMarker();

            ColorUtility.TryParseHtmlString(data.imageColor, out Color color);

            foreach (var image in stickerImages) {

                image.color = color;
            }
        }

        public void SetColor(Color color) {

            // Storing the color as text and parsing it back keeps the images equal to the value
            // that gets serialized.
            data.imageColor = "#" + ColorUtility.ToHtmlStringRGBA(color);

            ColorUtility.TryParseHtmlString(data.imageColor, out Color htmlColor);

            foreach (var image in stickerImages) {

                image.color = htmlColor;
            }
        }

        public override void Init() {
            InitMarker();

            markerData.type = "Sticker";

            // stickerImages must hold at least one image here.
            SetColor(stickerImages[0].color);
        }

        public Image GetStickerImage() {

            return this.transform.GetChild(0).GetComponent<Image>();
        }
    }
}
