/*
 * Shows a field's status as an icon, a border color and a message. SetStatusMessage and
 * SetCustomIcon only store values; they show up on the next SetStatus call. SetStatus picks the
 * sprite and colors for the status, and it applies them to the image, border and text together.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FrameS
{
public class StatusComponent : MonoBehaviour
{
	[Header("Status Components")]
	[SerializeField] private MaskableGraphic fieldBorder;
	[SerializeField] private Image statusImage;
	[SerializeField] private TMP_Text statusText;

	[Header("Status Icons")]
	[SerializeField] private Sprite errorSprite;
	[SerializeField] private Sprite warningSprite;
	[SerializeField] private Sprite correctSprite;
	/// <summary>
	/// Used only by the CUSTOM status.
	/// </summary>
	private Sprite customIcon;
	private Color customColor;

	[Header("Status Colors")]
	[SerializeField] private Color idleBorderColor = new Color32(205, 207, 212, 255);
	[SerializeField] private Color idleIconColor = new Color32(77, 85, 102, 255);
	[SerializeField] private Color errorColor = new Color32(234, 45, 45, 255);
	[SerializeField] private Color warningColor = new Color32(237, 191, 63, 255);
	[SerializeField] private Color correctColor = new Color32(58, 211, 101, 255);

	/// <summary>
	/// Serialized, so it can be set in the inspector; SetStatus overwrites it.
	/// </summary>
	[SerializeField] private StatusComponentStatus currentStatus;

	private string statusMessage = "";

	public StatusComponentStatus GetStatus()
	{
		return currentStatus;
	}

	public void SetStatusMessage(string message)
	{
		statusMessage = message;
	}

	public void SetCustomIcon(Sprite icon)
	{
		SetCustomIcon(icon, idleIconColor);
	}

	public void SetCustomIcon(Sprite icon, Color iconColor)
	{
		customIcon = icon;
		customColor = iconColor;
	}

	public void SetStatus(StatusComponentStatus status)
	{
		// Defaults are idle colors, no sprite and a visible icon. A status not in the switch keeps
		// them.
		Sprite sprite = null;
		Color iconColor = idleIconColor;
		Color borderColor = idleBorderColor;
		bool iconActive = true;
		string message = statusMessage;

		currentStatus = status;

		switch (currentStatus)
		{
			// IDLE only hides the icon; border and text keep idle colors.
			case StatusComponentStatus.IDLE:
				iconActive = false;
				break;
			case StatusComponentStatus.CUSTOM:
				sprite = customIcon;
				iconColor = customColor;
				borderColor = idleBorderColor;
				iconActive = true;
				break;
			case StatusComponentStatus.CORRECT:
				sprite = correctSprite;
				iconColor = correctColor;
				// For CORRECT, WARNING and ERROR, border and text share the icon color. CUSTOM
				// keeps the idle border.
				borderColor = iconColor;
				break;
			case StatusComponentStatus.WARNING:
				sprite = warningSprite;
				iconColor = warningColor;
				borderColor = iconColor;
				break;
			case StatusComponentStatus.ERROR:
				sprite = errorSprite;
				iconColor = errorColor;
				borderColor = iconColor;
				break;
		}

		statusImage.sprite = sprite;
		statusImage.color = iconColor;
		statusImage.gameObject.SetActive(iconActive);

		fieldBorder.color = borderColor;
		// Text follows the border color and is hidden when the stored message is null or empty.
		statusText.color = borderColor;
		statusText.text = message;
		statusText.gameObject.SetActive(!string.IsNullOrEmpty(message));
	}
}
}
