/*
 * Abstract base for a chat panel driven by an AbstractAiHelper. Subclasses implement the display,
 * input and status methods. The base mirrors the helper's audio playback onto SetSpeakerStatus and
 * forwards speaker and recording commands to the helper.
 */
using UnityEngine;

namespace FrameS {
public abstract class AbstractAiChatUI : MonoBehaviour {
	protected AbstractAiHelper aiHelper;
	public abstract void ShowPopup(string botName, string botId);
	public abstract void HidePopup();
	public abstract void ClearChat();
	public abstract void TranscriveMessage(string text, bool final);
	public abstract void WriteQuestion(string text);
	public abstract void WriteAnswer(string text);
	public abstract void SendQuestionFromUI();
	protected abstract void SendQuestion(string text, bool dictated = false);
	
	public abstract void LockSendButtons();
	public abstract void UnlockSendButtons();
	
	public abstract void SetSpeakerStatus(bool talking);
	public abstract void SetMicrophoneStatus(bool listening);
	public abstract void SetMicrophoneEnable(bool enable);

	/// <summary>
	/// Init must be called before Close or any of the forwarding methods, because they all
	/// dereference aiHelper. Close removes exactly the two handlers added here, so each Init should
	/// be paired with one Close.
	/// </summary>
	public virtual void Init(AbstractAiHelper helper) {
		aiHelper = helper;
		aiHelper.audioPlayer.OnPlayStart += OnPlayStart;
		aiHelper.audioPlayer.OnPlayStop += OnPlayStop;
	}

	public virtual void Close() {
		aiHelper.audioPlayer.OnPlayStart -= OnPlayStart;
		aiHelper.audioPlayer.OnPlayStop -= OnPlayStop;
	}

	private void OnPlayStart() {
		SetSpeakerStatus(true);
	}

	private void OnPlayStop() {
		SetSpeakerStatus(false);
	}

	public virtual void StopSpeaker() {
		aiHelper.StopSpeaker();
	}

	public virtual void ToggleRecording() {
		aiHelper.ToggleRecording();
	}

	public virtual void StopRecording() {
		aiHelper.StopRecording();
	}

}
}
