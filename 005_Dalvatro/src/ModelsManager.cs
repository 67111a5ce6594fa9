/*
 * Keeps the list of loaded models and finds one by id, or by a labeled child through its root's
 * objId. Both lookups scan the list and return the first match.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Dorlenia;

public class ModelsManager : MonoBehaviour
{
    public const string MODELS_LAYER = "ProcedureModel";

    [DisableInInspector]
    public List<DatiNave> naveAttiva = new List<DatiNave>(); 

    public DatiNave FindNaveById(long id)
    {
        foreach (DatiNave nave in naveAttiva)
        {
            if (nave.positionIndex == id)
            {
                return nave;
            }
        }
        return null;
    }

    public DatiNave FindNaveByChild(GameObject child)
    {
        if (child == null) return null;
        // Only the given object is checked, not its parents, so an unlabeled object gives null and
        // logs a warning.
        TransformLabel label = child.GetComponent<TransformLabel>();
        if (label == null) {
            Debug.LogWarning("not a model child: " + child.name);
            return null;
        }
        
        return FindNaveById(label.modelRoot.objId);
    }

    public void DebugLog()
    {
        Debug.Log("List DatiNave:");
        foreach (DatiNave nave in naveAttiva)
        {
            Debug.Log("id= " + nave.positionIndex + ", gameobject= " + nave.gameObject);
        }
    }
}
