/*
 * Clears the model, mesh and submesh identifiers from an existing object ID.
 */
using UnityEngine;
using Dorlenia;
using Dalvatro;

public abstract class Base2DCommand : BaseCommand {

    protected override void CleanObjectID() {
        if (objectID != null) {
            objectID.ResetModelGuid();
            objectID.ResetMeshId();
            objectID.ResetSubmeshId();
        }
    }
}
