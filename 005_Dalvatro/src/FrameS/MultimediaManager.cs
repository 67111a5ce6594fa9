/*
 * Reads the shared-media description for a scene slide from a delimited text file and creates
 * image or video panels under multimediaContainer. Deserialize3DMultimedias parses the records
 * into MultimediaData. InstantiateMultimedias creates, initializes and tracks a panel for each
 * supported record. Destroy3DMultimedias destroys every tracked panel and empties the list.
 * LoadAssetsManager keeps the parsed data in the static multimediaFile.
 */
using System.Collections.Generic;
using System.IO;
using Dalvatro;
using UnityEngine;
using Dorlenia;

namespace FrameS
{
public class MultimediaManager : SingleAccessPoint<MultimediaManager>
{
	public Transform multimediaContainer;
	public Video3D video3DPrefab;
	public Image3D image3DPrefab;

	public List<Multimedia3D> multimedia3DList = new List<Multimedia3D>();

	public class MultimediaFiles
	{
		public List<MultimediaData> multimedias = new List<MultimediaData>();
	}

	public struct MultimediaData
	{
		public string GUID;
		public string fileName;
		public Vector3 pos;
		public Vector3 rot;
		public Vector3 scale;
		public long fileSize;
		public bool trasparency;
		public bool visible;
	}

	/// <summary>
	/// Records are separated by DEL, and fields inside a record are separated by DEL_INTERNAL.
	/// </summary>
	private const string DEL = "|*|";
	private const string DEL_INTERNAL = "|-|";

	public static MultimediaFiles multimediaFile;

	/// <summary>
	/// The path is persistentScenePath/sceneName/ plus sharedFilePart, the slide number and .txt,
	/// so slide 3 reads sharedFilePart3.txt. A missing or empty file gives an empty list.
	/// </summary>
	public static MultimediaFiles Deserialize3DMultimedias(string sceneName, int slideNumber)
	{
		MultimediaFiles multimediaFiles = new MultimediaFiles();

		string multimediaFilepath = Path.Combine(GenericSettings<Configuration>.instance.persistentScenePath, sceneName,
			GenericSettings<Configuration>.instance.sharedFilePart + slideNumber.ToString() + ".txt");

		if (!File.Exists(multimediaFilepath))
		{
			return multimediaFiles;
		}

		var readAllText = File.ReadAllText(multimediaFilepath);
		if (readAllText != "")
		{
			string[] multimediaString = readAllText.Split(new string[] {DEL}, System.StringSplitOptions.RemoveEmptyEntries);

			foreach (string str in multimediaString)
			{
				multimediaFiles.multimedias.Add(ReadMultimedia(str));
			}
		}

		return multimediaFiles;
	}

	private static MultimediaData ReadMultimedia(string str)
	{
		// Only fields 0 (file name), 11 (GUID), 17 (transparency) and 18 (visibility) are read, so
		// position, rotation, scale and size keep default values. The split drops empty fields,
		// which shifts later indices, and a record with fewer than 12 fields throws.
		var split = str.Split(new string[] {DEL_INTERNAL}, System.StringSplitOptions.RemoveEmptyEntries);

		var fileName = split[0];

		var guid = split[11];

		bool trasparency = false;
		if (split.Length > 17)
		{
			bool.TryParse(split[17], out trasparency);
		}

		// A missing or unparsable visibility field leaves visible false, and Init then deactivates
		// the panel.
		bool visible = false;
		if (split.Length > 18)
		{
			bool.TryParse(split[18], out visible);
		}

		return new MultimediaData()
		{
			fileName = fileName,
			GUID = guid,
			trasparency = trasparency,
			visible = visible
		};
	}

	public void InstantiateMultimedias(List<MultimediaData> multimediaDatas)
	{
		foreach (MultimediaData multimediaData in multimediaDatas)
		{
			Multimedia3D multimedia3D = null;

			MultimediaType multimediaType = MultimediaTypeUtils.GetType(multimediaData.fileName);

			switch (multimediaType)
			{
				case MultimediaType.IMAGE:
					multimedia3D = InstantiateImage(multimediaData);
					break;
				
				case MultimediaType.VIDEO:
					multimedia3D = InstantiateVideo(multimediaData);
					break;
				default:
					Debug.LogWarning("unsupported media type " + multimediaType + ", file=" + multimediaData.fileName + ", GUID=" + multimediaData.GUID);
					break;
				
			}

			// Unsupported types leave multimedia3D null, so they are neither initialized nor
			// tracked.
			if (multimedia3D != null)
			{
				multimedia3D.Init(multimediaData);
				multimedia3DList.Add(multimedia3D);
			}
		}
	}

	
	private Multimedia3D InstantiateImage(MultimediaData data)
	{
		var image3D = Instantiate(image3DPrefab, multimediaContainer);
		image3D.name = "Image2D " + data.GUID;
		return image3D;
		
	}
	
	private Multimedia3D InstantiateVideo(MultimediaData data)
	{
		var video3D = Instantiate(video3DPrefab, multimediaContainer);
		video3D.name = "Video2D " + data.GUID;
		return video3D;
		
	}

	public void Destroy3DMultimedias()
	{
		foreach (var multimedia3D in multimedia3DList)
		{
			Destroy(multimedia3D.gameObject);
		}
		
		multimedia3DList.Clear();
	}
}
}
