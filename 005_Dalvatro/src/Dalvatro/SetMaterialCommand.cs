/*
 * A timeline command that swaps a model object's material and color. Before its start it applies
 * the start material and color, and from the start onward the end ones. Hex color strings are
 * parsed in Init and SetStartColor, and an empty string becomes opaque white. GoToTime reports
 * whether the object system needs time to apply the material, and InteractionEnded and
 * InteractionProgress then poll it. The start values are not written to XML.
 */
using System.ComponentModel;
using UnityEngine;
using Dorlenia;
using Dorlenia.ExtendColors;
using TranslationItem = Dalvatro.ProcedureTranslationItem;
using TranslationStatusEnum = Dalvatro.ProcedureTranslationStatus;
using TranslationElementEnum = Dalvatro.ProcedureTranslatableElementType;

namespace Dalvatro
{
	public class SetMaterialCommand : BaseCommand
	{
		static readonly Color DEFAULT_COLOR = new Color(1.0f, 1.0f, 1.0f, 1f);

		[System.Xml.Serialization.XmlIgnore]
		public string startMaterial;
		[System.Xml.Serialization.XmlIgnore]
		public string startColor;

		public string endMaterial;
		[DefaultValue(null)]
		public string endColor;

		[DefaultValue(false)]
		public bool applyToChildrens;

		/// <summary>
		/// Parsed colors used by GoToTime.
		/// </summary>
		private Color _startColor, _endColor;

		/// <summary>
		/// True when the last GoToTime started a material assignment that must be waited for.
		/// </summary>
		bool requireInteraction;

		public override void Init(DorleniaStep step)
		{
			base.Init(step);
			if (string.IsNullOrEmpty(startColor))
			{
				_startColor = DEFAULT_COLOR;
			}
			else
			{
				_startColor = startColor.ThreadSafeColorFromHexString();
			}

			if (string.IsNullOrEmpty(endColor))
			{
				_endColor = DEFAULT_COLOR;
			}
			else
			{
				_endColor = endColor.ThreadSafeColorFromHexString();
			}

			// A blank end material is not registered in the animation's usedMaterials.
			if (!string.IsNullOrWhiteSpace(endMaterial))
			{
				animation.usedMaterials.Add(endMaterial);
			}
		}

		/// <summary>
		/// Sets and parses the start color outside Init, with the same white fallback.
		/// </summary>
		public void SetStartColor(string color)
		{
			startColor = color;
			if (string.IsNullOrEmpty(startColor))
			{
				_startColor = DEFAULT_COLOR;
			}
			else
			{
				_startColor = startColor.ThreadSafeColorFromHexString();
			}
		}

		public override bool GoToTime(int time, float frac)
		{
			// A missing objectID or object logs a single warning and applies nothing.
			if (objectID == null || objectID.gameObject == null)
			{
				if(objectID == null)
				{
					SingleTimeWarning("missing gameobject");
				}
				else
				{
					SingleTimeWarning("missing gameobject " + objectID.modelGuid + " mesh= " + objectID.meshId);
				}
				return false;
			}
			if(objectID.objectType != ObjectType.Model)
			{
				Debug.LogWarning("can't set material on " + objectID.objectType.ToString());
				return false;
			}
			requireInteraction = false;
			// The end material is applied both inside the span and after it, so the change takes
			// effect at the start; only a time before the start restores the start material.
			if (time >= absoluteEndTime)
			{
				requireInteraction = objectSystem.SetMaterial(objectID, endMaterial, _endColor);
			}
			else if (IsTimeBeforeStart(time))
			{
				// start as start material , start color
				requireInteraction = objectSystem.SetMaterial(objectID, startMaterial, _startColor);
			}
			else
			{
				requireInteraction = objectSystem.SetMaterial(objectID, endMaterial, _endColor);
			}
			return requireInteraction;
		}

		public override bool InteractionEnded()
		{
			if (requireInteraction)
			{
				return objectSystem.IsMaterialAssignDone();
			}
			return base.InteractionEnded();
		}

		public override float InteractionProgress()
		{
			if (requireInteraction)
			{
				return objectSystem.GetMaterialAssignProgress();
			}
			return base.InteractionProgress();
		}

		/// <summary>
		/// Overridden with no action, so the base objectID cleanup does not run for this command.
		/// </summary>
		protected override void CleanObjectID()
		{
			
		}

		public override string GetDescriptiveCommandName()
		{
			return TextManager.Translate("SETMATERIAL_COMMAND_NAME");
		}

		public override string GetDescriptiveCommandParams()
		{
			if (objectID == null) return TextManager.Translate("NOMATERIAL_COMMAND_PARAM");
			return objectID.GetDescriptiveName();
		}

		public override string PrettyFormatString()
		{
			string s = base.PrettyFormatString();
			s += ", startMaterial= " + startMaterial + ", endMaterial= " + endMaterial;
			s += ", startColor= " + startColor + ", endColor= " + endColor;
			s += ", applyToChildrens= " + applyToChildrens.ToString();
			return s;
		}
	}
}
