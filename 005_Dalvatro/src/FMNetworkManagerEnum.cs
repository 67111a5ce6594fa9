/*
 * Network role, server environment, and a struct holding a transform's position, rotation and
 * local scale.
 */
using SimpleFileBrowser;
using UnityEngine;

public enum FMNetworkType { Server, Client }
public enum ServerType {PRODUCTION, STAGE, DEV }

public struct FMNetworkTransform
{
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 localScale;
}
