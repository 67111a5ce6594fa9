/*
 * Unity component that on start installs a sample user expiring one day ahead, saves it encrypted
 * through UserManager, decrypts it back and logs its key when decryption returns a user.
 */
using UnityEngine;
using System;
using Dorlenia;

namespace FrameS.Testing
{
	public class TestUserEncryption : MonoBehaviour
	{
		void Start()
		{
			User tempUser = new User();
			tempUser.userkey = "sampleuser";
			tempUser.expireTime = TimeUtility.DateTimeToUnixTimeStamp(System.DateTime.Now.AddDays(1));
			tempUser.lastLoginTime = TimeUtility.DateTimeToUnixTimeStamp(System.DateTime.Now);
			tempUser.machineId = SystemInfo.deviceUniqueIdentifier;
			UserManager.instance.loggedUser = tempUser;
			UserManager.instance.SaveEncryptedUser();
			User user = UserManager.instance.DecryptUser();

			if (user != null) {
				Debug.Log("name=" + user.userkey);
			}
		}
	}
}
