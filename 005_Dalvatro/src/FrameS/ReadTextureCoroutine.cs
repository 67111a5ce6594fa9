/*
 * Reads an image file into a Texture2D. The constructor queues a binary file read and, when
 * decrypt is true, a decryption step fed by that read. It then adds a provider that decodes
 * whichever byte array comes last.
 */
using UnityEngine;
using Dorlenia;
using Dorlenia.HTTP;

namespace FrameS
{
public class ReadTextureCoroutine : SerialCoroutineProvider<Texture2D>
{
	private string filePath;

	public ReadTextureCoroutine(string path, bool decrypt = false)
	{
		filePath = path;

		ContentProvider<byte[]> arrayToOpen = null;
		ReadBinaryFileThread readFileThread = new ReadBinaryFileThread(filePath);
		AddChildCoroutine(readFileThread);

		if (decrypt)
		{
			arrayToOpen = new DecryptArrayThread(readFileThread);
			AddChildCoroutine((CoroutineProvider<byte[]>) arrayToOpen);
		}
		else
		{
			arrayToOpen = readFileThread;
		}

		AddImmediateChildProvider(new DelegateContentProvider<Texture2D>(() => CreateTextureFromBinary(arrayToOpen)));
	}

	private Texture2D CreateTextureFromBinary(ContentProvider<byte[]> bytesProvider)
	{
		// The 2x2 size is a placeholder that LoadImage replaces with the image's dimensions, and
		// Apply(true) rebuilds the mipmaps.
		Texture2D loadedTexture = new Texture2D(2, 2, TextureFormat.RGB24, true);
		loadedTexture.LoadImage(bytesProvider.GetContent());
		loadedTexture.filterMode = FilterMode.Trilinear;
		loadedTexture.wrapMode = TextureWrapMode.Clamp;
		loadedTexture.Apply(true);
		return loadedTexture;
	}
}
}
