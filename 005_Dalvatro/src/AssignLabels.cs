/*
 * Adds a LabelsRoot if missing, reruns its Init to relabel every child transform, and returns it.
 */
using UnityEngine;
using Dorlenia;
using Dorlenia.ExtendGameObjects;

public class AssignLabels
{
    public static LabelsRoot AssignGroupedLabels(GameObject obj)
    {
        LabelsRoot root = obj.AddComponentIfMissing<LabelsRoot>();
        root.Init();
        return root;
    }
}
