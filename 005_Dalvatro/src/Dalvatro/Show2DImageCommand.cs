/*
 * A timeline command that shows a 2D image while time lies within its span and removes it outside.
 * The image field is also the translatable text, so applying a translation swaps the image
 * reference. Init registers the image among the animation's used 2D media.
 */
using UnityEngine;
using Dorlenia;
using TranslationItem = Dalvatro.ProcedureTranslationItem;
using TranslationStatusEnum = Dalvatro.ProcedureTranslationStatus;
using TranslationElementEnum = Dalvatro.ProcedureTranslatableElementType;
namespace Dalvatro
{
	public class Show2DImageCommand : Base2DCommand
	{
		public string image;

		public override void Init(DorleniaStep step)
		{
			base.Init(step);
			animation.used2DMedias.Add(image);
		}

		public override bool GoToTime(int time, float frac)
		{
			// The check is strictly greater, so at exactly the end time the image is still shown;
			// the command never asks to wait.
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
			return TextManager.Translate("SHOW2DIMAGE_COMMAND_NAME");
		}

		public override string GetDescriptiveCommandParams()
		{
			if (image == null) return TextManager.Translate("NOIMAGE_COMMAND_PARAM");
			// Parameters show at most the first 20 characters.
			return image.Substring(0, Mathf.Min(image.Length, 20));
		}

		public override string PrettyFormatString()
		{
			return base.PrettyFormatString() + ", image= " + image;
		}

		public override bool RequireTranslation()
		{
			return true;
		}

		public override void SetTranslationData(TranslationItem data)
		{
			// Data that fails validation as an image item is ignored.
			if (!ValidateTranslationData(data, TranslationElementEnum.PROC_IMAGE)) return;
			image = data.text;
		}

		public override TranslationItem GetTranslationData()
		{
			return new TranslationItem()
			{
				type = TranslationElementEnum.PROC_IMAGE,
				key = GetTranslationKey(),
				step = step.uid,
				text = image,
				status = TranslationStatusEnum.USER_MADE
			};
		}
	}
}
