/*
 * Network packet holding the bytes to send, a send mode, and IP strings to target or skip.
 */
using UnityEngine;

public struct FMPacket
{
    public byte[] SendByte;
    public string SkipIP;
    public FMSendType SendType;
    public string TargetIP;
}

/// <summary>
/// All is 0, so a default FMPacket has SendType All.
/// </summary>
public enum FMSendType { All, Server, Others, TargetIP }
