/*
 * Serializable choices for the kind of texture source and for microphone device selection.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public enum FMTextureType { Texture2D,  RenderTexture, WebcamTexture }
[System.Serializable]
public enum MicDeviceMode { Default, TargetDevice }
