/*
 * A timeline command that shows a 2D PDF while time lies within its span and removes it outside.
 * The pdf field holds the document and is also the translatable text. A value in fileName is moved
 * into pdf by Clean, and Init registers pdf among the used 2D media.
 */
using UnityEngine;
using Paroxe.PdfRenderer;
using Dorlenia;
using System.ComponentModel;
using TranslationItem = Dalvatro.ProcedureTranslationItem;
using TranslationStatusEnum = Dalvatro.ProcedureTranslationStatus;
using TranslationElementEnum = Dalvatro.ProcedureTranslatableElementType;
namespace Dalvatro
{
	public class Show2DPdfCommand : Base2DCommand
	{
		public string pdf;

		/* old */
		[DefaultValue(null)]
		public string fileName;

		public override void Init(DorleniaStep step)
		{
			base.Init(step);
			animation.used2DMedias.Add(pdf);
		}

		public override void Clean()
		{
			base.Clean();
			// Moves a non-empty fileName into pdf and clears it, so afterwards only pdf carries
			// the value.
			if(!string.IsNullOrEmpty(fileName))
			{
				pdf = fileName;
				fileName = null;
			}
		}
		public override bool GoToTime(int time, float frac)
		{
			// At exactly the end time the PDF stays visible; the command never asks to wait.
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
			return TextManager.Translate("SHOW2DPDF_COMMAND_NAME");
		}

		public override string GetDescriptiveCommandParams()
		{
			if (pdf == null) return TextManager.Translate("NOPDF_COMMAND_PARAM");
			// Parameters show at most the first 20 characters.
			return pdf.Substring(0, Mathf.Min(pdf.Length, 20));
		}

		public override string PrettyFormatString()
		{
			// Prints the pdf value under the label fileName.
			return base.PrettyFormatString() + ", fileName= " + pdf;
		}

		public override bool RequireTranslation()
		{
			return true;
		}

		public override void SetTranslationData(TranslationItem data)
		{
			// Data that fails validation as a PDF item is ignored.
			if (!ValidateTranslationData(data, TranslationElementEnum.PROC_PDF)) return;
			pdf = data.text;
		}

		public override TranslationItem GetTranslationData()
		{
			return new TranslationItem()
			{
				type = TranslationElementEnum.PROC_PDF,
				key = GetTranslationKey(),
				step = step.uid,
				text = pdf,
				status = TranslationStatusEnum.USER_MADE
			};
		}
	}
}
