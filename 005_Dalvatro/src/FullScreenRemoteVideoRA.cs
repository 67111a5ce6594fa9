/*
 * Switches a remote video view between normal and full screen. It toggles the two containers,
 * moves the video texture under the matching parent and moves every listed button under the
 * matching button container. StopFullScreen undoes each step of StartFullScreen.
 */
using UnityEngine;

public class FullScreenRemoteVideoRA : MonoBehaviour
{
    [SerializeField] private GameObject fullScreenScreenContainer;
    [SerializeField] private GameObject normalScreenContainer;

    [SerializeField] private Transform textureToMove;

    [SerializeField] private Transform fullScreenTextureParent;
    [SerializeField] private Transform normalScreenTextureParent;
    
    [Space]
    [SerializeField] private Transform fullScreenButtonsContainer;
    [SerializeField] private Transform normalScreenButtonsContainer;
    [SerializeField] private Transform[] buttons;

    public void StartFullScreen()
    {
        normalScreenContainer.SetActive(false);
        fullScreenScreenContainer.SetActive(true);

        textureToMove.SetParent(fullScreenTextureParent);
        // SetParent keeps the world position, so the local position is reset to place the texture
        // at its new parent's origin.
        textureToMove.localPosition = Vector3.zero;

        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].SetParent(fullScreenButtonsContainer);
        }
    }

    public void StopFullScreen()
    {
        normalScreenContainer.SetActive(true);
        fullScreenScreenContainer.SetActive(false);

        textureToMove.SetParent(normalScreenTextureParent);
        textureToMove.localPosition = Vector3.zero;

        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].SetParent(normalScreenButtonsContainer);
        }
    }
}
