/*
 * Base component for a media panel in the scene. Init copies the file name, GUID and visibility
 * from the parsed data. A subclass loads the content and calls OnContentReady, which hides the
 * waiting panel and shows the content, or calls ShowError on failure. FreeResource runs from
 * OnDestroy, and TranslateMedia shows the waiting panel again with the new file name.
 */
using UnityEngine;
using Dorlenia;

namespace FrameS
{
public class Multimedia3D : MonoBehaviour
{
	[SerializeField] protected Transform mainPanel;
	[SerializeField] private GameObject waitingPanel;
	[SerializeField] private GameObject errorPanel;

	[field: SerializeField]
	[field: DisableInInspector]
	public string fileName { get; private set; }
	
	[field: SerializeField]
	[field: DisableInInspector]
	public string GUID { get; private set; }
	
	[field: HideInInspector]
	public GameObject fastGameObject { get; private set; }

	public virtual void Init(MultimediaManager.MultimediaData data)
	{
		fastGameObject = gameObject;
		fastGameObject.SetActive(data.visible);
		fileName = data.fileName;
		GUID = data.GUID;
	}

	public virtual void ShowContent()
	{
	}

	protected virtual void OnContentReady()
	{
		waitingPanel.SetActive(false);
		ShowContent();
	}

	protected virtual void ShowError()
	{
		errorPanel.SetActive(true);
	}

	protected virtual void FreeResource()
	{
	}
	
	private void OnDestroy()
	{
		FreeResource();
	}

	public virtual void TranslateMedia(string translatedFileName)
	{
		waitingPanel.SetActive(true);
		fileName = translatedFileName;
	}
}
}
