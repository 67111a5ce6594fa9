/*
 * A timeline command that shows a 2D text message while time lies within its span and removes it
 * outside. The message is the translatable text, and the two alignment enums set its placement.
 * Defaults are declared with DefaultValue so that XML serialization omits them.
 */
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;
using System.ComponentModel;
using TranslationItem = Dalvatro.ProcedureTranslationItem;
using TranslationStatusEnum = Dalvatro.ProcedureTranslationStatus;
using TranslationElementEnum = Dalvatro.ProcedureTranslatableElementType;
namespace Dalvatro
{
	public class Show2DMessageCommand : Base2DCommand
	{
		public string message;

		[DefaultValue(VerticalAlign.BOTTOM)]
		public VerticalAlign verticalPos = VerticalAlign.BOTTOM;

		[DefaultValue(HorizontalAlign.LEFT)]
		public HorizontalAlign horizontalAlign;

		public override bool GoToTime(int time, float frac)
		{
			// At exactly the end time the message stays visible; the command never asks to wait.
			if (time > absoluteEndTime)
			{
				objectSystem.DestroySceneObject(this);
			}
			else if (IsTimeBeforeStart(time))
			{
				objectSystem.DestroySceneObject(this);
			}
			else
			{
				objectSystem.CreateSceneObject(this);
			}
			return false;
		}

		public override string GetDescriptiveCommandName()
		{
			return TextManager.Translate("SHOW2DTEXT_COMMAND_NAME");
		}

		public override string GetDescriptiveCommandParams()
		{
			// A null or empty message shows a translated placeholder.
			if(!string.IsNullOrEmpty(message)) return message;
			return TextManager.Translate("NOTEXT_COMMAND_PARAM");
		}

		public override string PrettyFormatString()
		{
			return base.PrettyFormatString() + ", message= " + message;
		}

		public override bool RequireTranslation()
		{
			return true;
		}

		public override void SetTranslationData(TranslationItem data)
		{
			// Data that fails validation as a text item is ignored.
			if (!ValidateTranslationData(data, TranslationElementEnum.PROC_TEXT)) return;
			message = data.text;
		}

		public override TranslationItem GetTranslationData()
		{
			return new TranslationItem()
			{
				type = TranslationElementEnum.PROC_TEXT,
				key = GetTranslationKey(),
				step = step.uid,
				text = message,
				status = TranslationStatusEnum.USER_MADE
			};
		}

		public enum HorizontalAlign
		{
			LEFT, CENTER, RIGHT
		}

		public enum VerticalAlign
		{
			TOP, CENTER, BOTTOM
		}
	}
}
