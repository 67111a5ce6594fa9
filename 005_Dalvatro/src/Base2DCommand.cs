using UnityEngine;
using Dorlenia;

public abstract class Base2DCommand : BaseCommand {

    protected override void CleanObjectID() {
        if (objectID != null) {
            objectID.ResetModelGuid();
            objectID.ResetMeshId();
            objectID.ResetSubmeshId();
        }
    }
}
