/*
 * A timeline command that plays a 2D video over its span. Timeline progress maps onto a playback
 * position between playStart, or 0, and playEnd. Before the start or after the end the video is
 * hidden, and at exactly the end it is placed at playEnd. Inside the span it returns true, so
 * InteractionEnded and InteractionProgress then follow the video through the object system. Init
 * enforces a minimum span of 1.
 */
using System.ComponentModel;
using UnityEngine;
using Dorlenia;
using TranslationItem = Dalvatro.ProcedureTranslationItem;
using TranslationStatusEnum = Dalvatro.ProcedureTranslationStatus;
using TranslationElementEnum = Dalvatro.ProcedureTranslatableElementType;
namespace Dalvatro
{
	public class Show2DVideoCommand : BaseCommand
	{
		public string video;

		public const float FULL_LENGTH_VIDEO = 100;
		
		/// <summary>
		/// FULL_LENGTH_VIDEO is both the field default and the serializer default, so an unchanged
		/// playEnd is omitted from XML.
		/// </summary>
		[DefaultValue(FULL_LENGTH_VIDEO)]
		public float playEnd = FULL_LENGTH_VIDEO;

		[DefaultValue(0f)]
		public float playStart;

		bool requireInteraction = false;

		private const float MIN_ALLOWED_VIDEO_COMMAND_TIME = 1;

		public override void Init(DorleniaStep step)
		{
			// Runs before base.Init so the base sees the widened span; startTime 5 with endTime
			// 5.5 becomes endTime 6.
			if (endTime - startTime < MIN_ALLOWED_VIDEO_COMMAND_TIME)
			{
				endTime = startTime + MIN_ALLOWED_VIDEO_COMMAND_TIME;
			}
			base.Init(step);
			animation.used2DMedias.Add(video);
		}

		public override bool GoToTime(int time, float frac)
		{
			if (time > absoluteEndTime)
			{
				objectSystem.Hide2DVideo();
				requireInteraction = false;
				return requireInteraction;
			}
			// At exactly the end time the video is positioned at playEnd without waiting.
			if (time == absoluteEndTime)
			{
				objectSystem.Play2DVideo(this, playEnd);
				requireInteraction = false;
				return requireInteraction;
			}
			if (IsTimeBeforeStart(time))
			{
				objectSystem.Hide2DVideo();
				requireInteraction = false;
				return requireInteraction;
			}
			int duration = absoluteEndTime - absoluteStartTime;
			// With start 10, end 18, time 15 and frac 0, the fraction is 5/8 = 0.625; Clamp01
			// keeps it within 0..1.
			float progressFrac = Mathf.Clamp01(((float)(time + frac - absoluteStartTime)) / duration);
			// With a start offset the fraction maps linearly onto playStart..playEnd; e.g. 20..100
			// at 0.625 gives 70. Without an offset it maps onto 0..playEnd the same way.
			if (playStart > 0)
			{
				float curFrac = Mathf.Lerp(playStart, playEnd, progressFrac);
				objectSystem.Play2DVideo(this, curFrac);
			}
			else
			{
				objectSystem.Play2DVideo(this, Mathf.Lerp(0f, playEnd, progressFrac));
			}
			// Only inside the span does the command ask the timeline to wait for the video.
			requireInteraction = true;
			return requireInteraction;
		}

		public override bool InteractionEnded()
		{
			// Completion follows the video only while playback was requested; otherwise the base
			// answer is used.
			if (requireInteraction)
			{
				return objectSystem.IsVideoEnded(this);
			}
			return base.InteractionEnded();
		}

		public override float InteractionProgress()
		{
			if (requireInteraction)
			{
				return objectSystem.GetVideoProgress(this);
			}
			return base.InteractionProgress();
		}

		public override string GetDescriptiveCommandName()
		{
			return TextManager.Translate("SHOW2DVIDEO_COMMAND_NAME");
		}

		public override string GetDescriptiveCommandParams()
		{
			if (!string.IsNullOrEmpty(video)) return video;
			return TextManager.Translate("NOVIDEO_COMMAND_PARAM");
		}

		public override string PrettyFormatString()
		{
			return base.PrettyFormatString() + ", video= " + video;
		}

		public override bool RequireTranslation()
		{
			return true;
		}

		public override void SetTranslationData(TranslationItem data)
		{
			// Data that fails validation as a video item is ignored.
			if (!ValidateTranslationData(data, TranslationElementEnum.PROC_VIDEO)) return;
			video = data.text;
		}

		public override TranslationItem GetTranslationData()
		{
			return new TranslationItem()
			{
				type = TranslationElementEnum.PROC_VIDEO,
				key = GetTranslationKey(),
				step = step.uid,
				text = video,
				status = TranslationStatusEnum.USER_MADE
			};
		}
	}
}
