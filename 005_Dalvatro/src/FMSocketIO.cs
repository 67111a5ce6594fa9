/*
 * Socket network role, emit targets, and a struct carrying one emitted message as text or bytes,
 * along with its target.
 */
using SimpleFileBrowser;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using WebSocketSharp;

public enum FMSocketIONetworkType { Server, Client }
public enum FMSocketIOEmitType { All, Server, Others }
public struct FMSocketIOData
{
    public FMSocketIOEmitType EmitType;
    public string DataString;
    public byte[] DataByte;
}
