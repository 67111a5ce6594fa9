/*
 * Keeps a UI list of available remote assistants in step with the server. On enable it requests
 * the list, and when refreshAutomatically is set a coroutine repeats the request every
 * timeBetweenRefresh seconds until the component is disabled. Each successful response rebuilds
 * the container's children from the prefab and then raises OnRefreshAvailableUsers; a failed one
 * only logs the error.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia.Services;
using UnityEngine.Networking;
using System;

namespace RemoteAssistance
{
    public class AvailableUsersManager : MonoBehaviour
    {
        [SerializeField] private bool refreshAutomatically = true;
        [SerializeField] private float timeBetweenRefresh = 5;

        [SerializeField] private GameObject noAssistantGo;
        [SerializeField] private AvailableAssistantButton availableUserPrefab;
        [SerializeField] private Transform container;

        public Action<UsersList> OnRefreshAvailableUsers;

        /// <summary>
        /// Handle kept only so OnDisable can stop the refresh loop; it stays null when automatic
        /// refresh is off.
        /// </summary>
        private Coroutine _refreshUserListCoroutine;

        private void OnEnable()
        {
            if (refreshAutomatically)
            {
                _refreshUserListCoroutine = StartCoroutine(RefreshAvailableUsersList()); 
            }
            FetchAssistants();
        }

        /// <summary>
        /// Stopping the loop does not cancel a request already sent, so its callback can still
        /// rebuild the list after the component is disabled.
        /// </summary>
        private void OnDisable()
        {
            if (_refreshUserListCoroutine != null)
                StopCoroutine(_refreshUserListCoroutine);
        }

        private IEnumerator RefreshAvailableUsersList()
        {
            while (true)
            {
                FetchAssistants();
                yield return new WaitForSeconds(timeBetweenRefresh);
            }
        }

        public void FetchAssistants()
        {
            var request = new GetAvailableRAUsers();
            // Each fetch builds its own request and the callback reads that captured instance, so
            // overlapping refreshes each rebuild the list when they finish.
            request.OnCompleteRequest += () =>
            {
                if (request.isSuccess)
                {
                    FillAvailableUsersList(request.users);
                    OnRefreshAvailableUsers?.Invoke(request.users);
                }
                else
                {
                    Debug.LogError("Error in request: " + request.Error);
                }
            };
            request.Send();
        }

        public void FillAvailableUsersList(UsersList list)
        {
            if (container == null)
            {
                Debug.LogWarning("Missing container on AvailableUsersManager");
                return;

            }

            // Unity's Destroy takes effect at the end of the frame, so the old buttons still exist
            // while the new ones are created below; only the new set remains after the frame.
            foreach (Transform child in container)
            {
                GameObject.Destroy(child.gameObject);
            }

            noAssistantGo.SetActive(list.Users.Length == 0);

            foreach (var user in list.Users)
            {
                var p = Instantiate(availableUserPrefab, container);
                p.Init(user);
            }
        }
    }
}
