/*
 * Declares non-generic, serializable subclasses of UnityEvent for common argument types, so fields
 * of these types can be serialized and set up in the Inspector. UnityEventClass is an empty
 * component.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class UnityEventFloat : UnityEvent<float>
{

}

[Serializable]
public class UnityEventInt : UnityEvent<int>
{

}

[Serializable]
public class UnityEventBool : UnityEvent<bool>
{

}


[Serializable]
public class UnityEventString : UnityEvent<string>
{

}

[Serializable]
public class UnityEventByteArray : UnityEvent<byte[]>
{

}

[Serializable]
public class UnityEventTexture2D : UnityEvent<Texture2D>
{

}

[Serializable]
public class UnityEventRenderTexture : UnityEvent<RenderTexture>
{

}

[Serializable]
public class UnityEventWebcamTexture : UnityEvent<WebCamTexture>
{

}

public class UnityEventClass : MonoBehaviour
{

}
