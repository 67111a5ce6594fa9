/*
 * Photo checklist cell that hands capture and saving to an InputPhotoManager and passes the
 * manager's photo events on as OnDataChange. Init sets up the manager with the cell id and save
 * path. When the entry has AI, or the debugAI flag is set, Init also initializes an AICheckManager
 * with this cell, the manager and the assistant id. IsFilled depends on whether the manager holds
 * a confirmed photo. OnDestroy unhooks the listener and resets any AI manager.
 */
using UnityEngine;
using static Dalvatro.ProcedureChecklistResult;

public class ChecklistPlayCellInputPhoto : ChecklistPlayCell
{
    [SerializeField] bool debugAI;
    [SerializeField] InputPhotoManager photoManager;
    [SerializeField] GameObject requiredIcon;

    Dalvatro.ChecklistPlayer checklistPlayer;
    AICheckManager aiCheckManager;

    public bool isRequired = false;
    public bool isValid = true;

    public void Init(string id, bool hasAI, string assistantId, string savePath, Dalvatro.ChecklistPlayer _checklistPlayer)
    {
        checklistPlayer = _checklistPlayer;
        Init(id);

        photoManager.Init(id, savePath, checklistPlayer);
        photoManager.OnPhotoEvent.AddListener(SignalPhotoChanged);

        if (hasAI || debugAI)
        {
            // The ??= reuses an existing AI manager if Init runs again and only creates one the
            // first time.
            aiCheckManager ??= new();
            aiCheckManager.Init(this, photoManager, assistantId);
        }
    }

    public void SetImage(Texture2D texture, bool canRetakePhoto)
    {
        photoManager.SetPhoto(texture, canRetakePhoto);
    }

    public void SetConstraints(bool required)
    {
        isRequired = required;
        requiredIcon.SetActive(isRequired);
    }

    public override bool IsValid()
    {
        return isValid;
    }

    public override bool IsFilled()
    {
        // A required cell is filled only after a photo is confirmed or set through SetImage; a
        // retake clears it again.
        return !isRequired || photoManager.isPhotoConfirmed;
    }

    private void SignalPhotoChanged()
    {
        OnDataChange?.Invoke();
    }

    private void OnDestroy()
    {
        photoManager.OnPhotoEvent.RemoveListener(SignalPhotoChanged);
        aiCheckManager?.ResetAll();
    }
}
