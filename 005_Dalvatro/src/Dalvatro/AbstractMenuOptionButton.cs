/*
 * Base class for home-menu option buttons. Each instance refreshes its state once when enabled,
 * and again on every ConnectionManager connection change while it stays enabled. Subclasses decide
 * interactivity, caption and contact visibility in UpdateButtonStatus, and the click action in
 * OnClick.
 */
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using Dorlenia;
using Dorlenia.Services;
using Dorlenia.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using RemoteAssistance;

namespace Dalvatro{
	[RequireComponent(typeof(AbstractButton))]
	public abstract class AbstractMenuOptionButton : MonoBehaviour
	{
		[SerializeField] protected AbstractButton mainButton;
		[SerializeField] protected TMP_Text message;
		[SerializeField] protected GameObject contactButton;

		private void OnEnable()
		{
			UpdateButtonStatus();
			ConnectionManager.onConnectionChange += UpdateButtonStatus;
		}

		private void OnDisable()
		{
			ConnectionManager.onConnectionChange -= UpdateButtonStatus;
		}

		public virtual void UpdateButtonStatus()
		{

		}

		public abstract void OnClick();
	}
}
