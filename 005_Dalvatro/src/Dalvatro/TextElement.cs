/*
 * Static text element whose content is the translatable text, exchanged through plain uid keys.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace Dalvatro
{
    public class TextElement : ChecklistElement
    {
        public string content;

        public TextElement() { }

        public TextElement(string content)
        {
            this.content = content;
        }

        public override void DebugLogElement()
        {
            Debug.Log("Deserializing TextElement with content " + content);
        }

        /// <summary>
        /// Always translatable, so its translation key is always its uid.
        /// </summary>
        public override bool RequireTranslation()
        {
            return true;
        }

        /// <summary>
        /// Overwrites content only when the item's key equals this uid and its type is
        /// CHECKLIST_TEXT; otherwise the error is logged and content is kept.
        /// </summary>
        public override void SetTranslationData(ProcedureTranslationItem data)
        {
            if (!ValidateTranslationData(data, ProcedureTranslatableElementType.CHECKLIST_TEXT))
                return;

            this.content = data.text;
        }

        /// <summary>
        /// Exports the current content for the page's step as a user-made item.
        /// </summary>
        public override ProcedureTranslationItem GetTranslationData(ChecklistPage page)
        {
            return new ProcedureTranslationItem
            {
                type = ProcedureTranslatableElementType.CHECKLIST_TEXT,
                key = this.GetTranslationKey(),
                step = page.uid,
                text = this.content,
                status = ProcedureTranslationStatus.USER_MADE
            };
        }
    }
}
