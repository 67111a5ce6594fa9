/*
 * On click, quits the remote assistance web socket, then calls UnloadSceneRa on the app settings.
 */
using UnityEngine;
using Dorlenia;

public class BackButtonSelectAssistance : MonoBehaviour
{
    public void OnClick()
    {
        Dorlenia.LazyCreateSingleton<RemoteAssistance.RemoteAssistanceManager>.instance.QuitWebSocket();

        GenericSettings<Dalvatro_AppSettings>.instance.UnloadSceneRa();
    }
}
