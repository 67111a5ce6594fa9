/*
 * Reports through Unity's Application.HasUserAuthorization whether microphone and webcam access
 * are granted; CheckAllPermissions queries both.
 */
using UnityEngine;
namespace FrameS
{
    public static class PermissionChecker{

        public static void CheckAllPermissions(){
            HasMicPermission();
            HasCamPermission();
        }
        public static bool HasMicPermission(){
                return(Application.HasUserAuthorization(UserAuthorization.Microphone));
        }
        
        public static bool HasCamPermission(){
            return(Application.HasUserAuthorization(UserAuthorization.WebCam));
        }


    }
}
