/*
 * Video panel built on an AVPro MediaPlayer. Init resolves the file path and opens the media if
 * the player is active; otherwise OnEnable opens it later. Player events size the panel, start
 * playback, hide the waiting panel, track the playing state for the buttons and retry after
 * errors. OnDisable closes the media and drops the listener, and TranslateMedia reuses it to
 * switch files.
 */
using System.IO;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;

namespace FrameS
{
public class Video3D : Multimedia3D
{
	[Header("Video")][SerializeField]private GameObject videoPanel;
	[SerializeField]private RenderHeads.Media.AVProVideo.MediaPlayer mediaPlayer;
	[SerializeField]private CanvasGroup controlPanel;

	public GameObject playVideoButton;
	public GameObject pauseVideoButton;

	public bool autoplay = true;
	
	private bool _isPlaying;
	
	public Slider videoSeekSlider;

	[Header("Audio")]
	public Slider audioVolumeSlider;
	public Toggle muteToggle;

	/// <summary>
	/// Every assignment refreshes the play and pause buttons.
	/// </summary>
	public bool isPlaying
	{
		get => _isPlaying;
		private set
		{
			_isPlaying = value;
			UpdatePlayButtons();
		}
	}

	private string mediaFileToOpen;

	public override void Init(MultimediaManager.MultimediaData data)
	{
		base.Init(data);
		LoadVideoFile();
	}
	
	private void LoadVideoFile()
	{
		// With encryption enabled, the file is taken from tempSharedPath instead of sharedPath.
		if (ConfigurationManager.useEncryption)
		{
			mediaFileToOpen = Path.Combine(GenericSettings<Configuration>.instance.tempSharedPath, fileName);
		}
		else
		{
			mediaFileToOpen = Path.Combine(GenericSettings<Configuration>.instance.sharedPath, fileName);
		}
		
		// Any earlier registration is removed first, so the listener is registered only once.
		mediaPlayer.Events.RemoveListener(OnMediaPlayerEvent);
		mediaPlayer.Events.AddListener(OnMediaPlayerEvent);
		//we open media only if active, if not we open inside ONENABLE event
		if (mediaPlayer.gameObject.activeInHierarchy)
		{
			MediaPath mp = new MediaPath(mediaFileToOpen, MediaPathType.AbsolutePathOrURL);
			mediaPlayer.OpenMedia(mp, false);
		}
	}

	void OnEnable()
	{
		// Opens media that LoadVideoFile deferred because the object was inactive. Nothing happens
		// before Init has set mediaFileToOpen.
		if (!mediaPlayer.MediaOpened && !string.IsNullOrEmpty(mediaFileToOpen))
		{
			MediaPath mp = new MediaPath(mediaFileToOpen, MediaPathType.AbsolutePathOrURL);
			mediaPlayer.OpenMedia(mp, false);
		}
	}

	void OnDisable()
	{
		// Media is paused, stopped and closed only if it was opened, but isPlaying is cleared
		// either way.
		if (mediaPlayer.MediaOpened)
		{
			mediaPlayer.Events.RemoveListener(OnMediaPlayerEvent);
			mediaPlayer.Pause();
			mediaPlayer.Stop();
			mediaPlayer.CloseMedia();
		}

		isPlaying = false;
	}


	private void OnMediaPlayerEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
	{
		switch (et)
		{
			case MediaPlayerEvent.EventType.MetaDataReady:
				SetMovieSize();
				break;
			case MediaPlayerEvent.EventType.ReadyToPlay:
				OnContentReady();
				break;
			case MediaPlayerEvent.EventType.Started:
				isPlaying = true;
				break;
			case MediaPlayerEvent.EventType.FinishedPlaying:
				isPlaying = false;
				break;
			case MediaPlayerEvent.EventType.Error:
				Debug.Log("ERROR OPEN MEDIA");
				// Each error reopens the file until the count reaches 5. Errors 1 to 4 call
				// LoadVideoFile, and the fifth shows the error panel.
				countRetry++;
				Debug.Log("RETRY OPEN VIDEO STREAMING " + countRetry);
				if (countRetry < 5)
				{
					LoadVideoFile();
					break;
				}
				ShowError();
				break;
			case MediaPlayerEvent.EventType.FirstFrameReady:
			case MediaPlayerEvent.EventType.ResolutionChanged:
				break;
			default:
				Debug.Log("SharedPanel unhandled event type " + et);
				break;
		}
	}

	void SetMovieSize()
	{
		if (mediaPlayer.Info.HasVideo() && mediaPlayer.Info.GetVideoHeight() > 0 &&
			mediaPlayer.Info.GetVideoWidth() > 0)
		{
			// Height keeps the video's proportion. A 1920x1080 video gives a ratio of 0.5625, so a
			// localScale.x of 2 becomes (2, 1.125, 0.01).
			float ratio = (float) mediaPlayer.Info.GetVideoHeight() / mediaPlayer.Info.GetVideoWidth();

			float x = transform.localScale.x;
			transform.localScale = new Vector3(x, x * ratio, 0.01f);
		}
	}

	protected override void OnContentReady()
	{
		// Playback starts before the base hides the waiting panel and shows the content.
		if (autoplay)
		{
			mediaPlayer.Play();
		}

		base.OnContentReady();
	}

	public override void ShowContent()
	{
		base.ShowContent();
		videoPanel.SetActive(true);
		UpdatePlayButtons();
	}

	private void UpdatePlayButtons()
	{
		playVideoButton.SetActive(!isPlaying);
		pauseVideoButton.SetActive(isPlaying);
	}

	private int countRetry;

	public override void TranslateMedia(string translatedFileName)
	{
		base.TranslateMedia(translatedFileName);
		
		// OnDisable closes the current media and removes the listener before LoadVideoFile
		// registers it again and opens the new file.
		OnDisable();
		FreeResource();
		videoPanel.SetActive(false);
		LoadVideoFile();
	}
}
}
