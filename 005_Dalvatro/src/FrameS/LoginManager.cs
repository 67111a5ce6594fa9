/*
 * Handles licence login and logout against the login server and keeps the current user on disk as
 * DES-encrypted JSON. LoginRequest works through these cases in order: offline guest access
 * succeeds at once; offline mode checks the given credentials against the saved user; a matching
 * online session with more than five minutes left is reused. Otherwise a POST is sent, and the
 * reply is parsed into UserManager.loggedUser and saved. LogoutRequest posts the key and machine
 * id and clears the stored user on success. User carries the licence, session and permission
 * fields, and UserManager owns the single logged user and its file.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using Dorlenia;
using Dorlenia.HTTP;

namespace FrameS
{
	/// <summary>
	/// Login coroutine built either from a user key, which may be empty to reuse the stored one, or
	/// from a username and password. Fields that are not given stay null.
	/// </summary>
	public class LoginRequest : BaseCoroutine
	{
		private string userkey;
		private string username;
		private string password;
		/// <summary>
		/// Kept while the request runs so that GetProgress reports the download's progress, and
		/// cleared at the end of MainCoroutine.
		/// </summary>
		private JsonDownloadRequest<string> downloader;
		public LoginRequest(string userkey = "")
		{
			this.userkey = userkey;
		}

		public LoginRequest(string username, string password)
		{
			this.username = username;
			this.password = password;
		}

		protected override float GetProgress()
		{
			if (downloader != null)
				return downloader.progress;

			return base.GetProgress();
		}

		public override IEnumerator MainCoroutine()
		{
			if (UserManager.instance.offlineMode && UserManager.instance.allowOfflineGuestAccess)
			{
				Debug.Log($"Skipping login, offline guest mode");
				CallCompletedWithSuccess();
				yield break;
			}

			if (UserManager.instance.offlineMode)
			{
				if (verbose) Debug.Log("no connection, decrypt saved user");
				User savedUser = UserManager.instance.DecryptUser();
				if (savedUser.IsPopulated())
				{
					// An empty userkey or username acts as a wildcard, so only the values that
					// were given must match the saved user. Example: LoginRequest() with no
					// arguments accepts any populated saved user.
					if ((string.IsNullOrEmpty(userkey) || userkey == savedUser.userkey)
						&& (string.IsNullOrEmpty(username) || (username == savedUser.username && password == savedUser.password)))
					{
						UserManager.instance.loggedUser = savedUser;
						CallCompletedWithSuccess();
					}
					else
					{
						// A mismatch clears the user in memory but does not overwrite the saved
						// file.
						UserManager.instance.ResetUser();
						CallCompletedWithFailure(404, TextManager.Translate("WRONG_CREDENTIALS"));
					}
				}
				else
				{
					var noConnectionError = TextManager.Translate("FIRST_LOGIN_NEED_CONNECTION");
					noConnectionError = noConnectionError.Replace("\r", string.Empty);
					CallCompletedWithFailure(-1, noConnectionError);
				}
				yield break;
			}

			// This is the same User object as the manager's loggedUser, so the field writes below
			// change the manager's user before the request is sent.
			User loggedUser = UserManager.instance.loggedUser;
			if (UserManager.instance.loggedUser.IsPopulated())
			{
				if ((string.IsNullOrWhiteSpace(userkey) || UserManager.instance.loggedUser.userkey == userkey)
					&& (string.IsNullOrEmpty(username) || (UserManager.instance.loggedUser.username == username && UserManager.instance.loggedUser.password == password))) // still the same user as before?
				{
					// A zero session expiry means no session is known, so the request is sent.
					// Example: 12 minutes left skips the refresh, while 4 minutes left or a past
					// expiry falls through to a new login.
					if (UserManager.instance.loggedUser.sessionExpireTime != 0)
					{
						TimeSpan remaining = TimeUtility.UnixTimeStampToDateTime(UserManager.instance.loggedUser.sessionExpireTime) - DateTime.Now;
						if (verbose) Debug.Log("<color=orange>session</color> expire=" + UserManager.instance.loggedUser.sessionExpireTime + " current time=" + TimeUtility.DateTimeToUnixTimeStamp(DateTime.Now).ToString() + ", span= " + TimeUtility.FormatTimeSpan(remaining));
						if (remaining > TimeSpan.FromMinutes(5))
						{
							if (verbose) Debug.Log("<color=green>session</color> Long time before expiry (" + TimeUtility.FormatTimeSpan(remaining) + "), skip token refresh");
							CallCompletedWithSuccess();
							yield break;
						}
					}
				}
			}

			JsonDownloadRequest<string> downloader;
			// Username login is used when a password was passed or the stored user has both
			// username and password, but never for URL launches. Otherwise the key is sent, to
			// "auto-login" for URL launches and to "loginnew" for the rest.
			bool useUsername = (!string.IsNullOrEmpty(password) || (!string.IsNullOrEmpty(loggedUser.username) && !string.IsNullOrEmpty(loggedUser.password))) && !UserManager.instance.launchedFromUrl;
			PostHTTPRequest postRequest;
			if (useUsername)
			{
				postRequest = new PostHTTPRequest(IOUtility.UrlCombine(GenericSettings<Configuration>.instance.loginServerURL, "new-login"));
			}
			else
			{
				postRequest = new PostHTTPRequest(IOUtility.UrlCombine(GenericSettings<Configuration>.instance.loginServerURL, UserManager.instance.launchedFromUrl ? "auto-login" : "loginnew"));
			}

			// Only non-empty arguments overwrite the stored values, so a request without a key
			// reuses the saved key.
			if (!string.IsNullOrEmpty(userkey))
			{
				loggedUser.userkey = userkey;
			}
			if (!string.IsNullOrEmpty(username))
			{
				loggedUser.username = username;
			}
			if (!string.IsNullOrEmpty(password))
			{
				loggedUser.password = password;
			}

			// The current device id is written into the user. Validate later compares the saved id
			// with this device's id.
			loggedUser.machineId = SystemInfo.deviceUniqueIdentifier;
			string appType = GenericSettings<Configuration>.instance.appType.ToString();

			if (useUsername)
			{
				Debug.Log("LoginRequest username=" + loggedUser.username + " machine=" + loggedUser.machineId + " type=" + appType + " url=" + postRequest.GetAddress());
				postRequest.addField("username", loggedUser.username);
				postRequest.addField("password", loggedUser.password);
				postRequest.addField("machine", loggedUser.machineId);
				postRequest.addField("type", appType);
			}
			else
			{
				postRequest.addField("key", loggedUser.userkey);
				postRequest.addField("machine", loggedUser.machineId);
				postRequest.addField("type", appType);

				if (!UserManager.instance.launchedFromUrl)
				{
					Debug.Log("LoginRequest username=" + loggedUser.username + " machine=" + loggedUser.machineId + " type=" + appType + " url=" + postRequest.GetAddress());
				}
				else
				{
					Debug.Log("LoginRequest username=" + loggedUser.username + " machine=" + loggedUser.machineId + " type=" + appType + " avatar_name=" + UserManager.instance.emailFromUrl + " url=" + postRequest.GetAddress());
					postRequest.addField("avatar_name", UserManager.instance.emailFromUrl);
				}
			}

			downloader = new JsonDownloadRequest<string>(postRequest);
			this.downloader = downloader;
			downloader.verbose = verbose;
			if (blocking)
				downloader.RunAsChildBlocking(this);
			else
				yield return downloader.RunAsChild(this);

			if (verbose) Debug.Log("LOGIN json= " + downloader.jsonString);

			if (downloader.success)
			{
				try
				{
					// ParseJson writes straight into the manager's user, and the whole user,
					// including username and password, is then saved encrypted.
					UserManager.instance.loggedUser.ParseJson(downloader.jsonString);
					UserManager.instance.SaveEncryptedUser();
					CallCompletedWithSuccess();
				}
				catch (Exception e)
				{
					// response.error come "riposta" anche in chiamate con codice 200!!! (wtf?!)
					CallCompletedWithFailure(e);
				}
			}
			else
			{
				// A failed key login clears and saves an empty user, so offline login later finds
				// no populated saved user. A failed username login keeps the saved user.
				if (!string.IsNullOrEmpty(userkey))
				{
					UserManager.instance.ResetUser();
					UserManager.instance.SaveEncryptedUser();
				}

				try
				{
					// The body is read as a success flag and error message to show the server's
					// text. If it cannot be parsed, the downloader's own error is reported.
					ServerResponse errorResponse = JsonUtility.FromJson<ServerResponse>(downloader.jsonString);
					CallCompletedWithFailure(downloader.errorCode, errorResponse.error);
				}
				catch
				{
					CallCompletedWithFailure(downloader);
				}
			}

			this.downloader = null;
		}

		private class ServerResponse
		{
			public bool success;
			public string error;
		}
	}

	/// <summary>
	/// Only a successful logout reply clears the user and saves the empty one, so a failed logout
	/// leaves the stored login in place.
	/// </summary>
	public class LogoutRequest : BaseCoroutine
	{
		public override IEnumerator MainCoroutine()
		{
			PostHTTPRequest postRequest = new PostHTTPRequest(IOUtility.UrlCombine(GenericSettings<Configuration>.instance.loginServerURL, "logout"));

			User loggedUser = UserManager.instance.loggedUser;
			// Like LoginRequest, this writes the current device id into the shared user object.
			loggedUser.machineId = SystemInfo.deviceUniqueIdentifier;
			if (verbose) Debug.Log("LogoutRequest machine id= " + loggedUser.machineId);

			postRequest.addField("key", loggedUser.userkey);
			postRequest.addField("machine", loggedUser.machineId);
			postRequest.addField("app_id", 7);

			TextFileDownloadRequest downloader = new TextFileDownloadRequest(postRequest);
			downloader.verbose = verbose;
			if (blocking)
				downloader.RunAsChildBlocking(this);
			else
				yield return downloader.RunAsChild(this);

			if (downloader.success)
			{
				UserManager.instance.ResetUser();
				UserManager.instance.SaveEncryptedUser();
				CallCompletedWithSuccess();
			}
			else
			{
				CallCompletedWithFailure(downloader);
			}
		}
	}

	/// <summary>
	/// Serialized with JsonUtility for the user file. The NonSerialized customer id, token and
	/// session expiry are never written, so a decrypted user has no session until the next login.
	/// </summary>
	[Serializable]
	public class User
	{
		[NonSerialized] public int customerId;
		[NonSerialized] public string sessionToken = "";
		[NonSerialized] public ulong sessionExpireTime = 0;
		public string userkey = "";
		public string machineId = "";
		public string customerName = "";
		public string nickName = "";

		/// <summary>
		/// Licence expiry as a Unix timestamp. Zero means the user is not populated.
		/// </summary>
		public ulong expireTime = 0;
		/// <summary>
		/// Set by Validate on each successful check. A clock that later reads earlier than this
		/// value fails validation.
		/// </summary>
		public ulong lastLoginTime = 0;
		public string username = "";
		public string password = "";
		public int maxModelsInScene = 1;
		public bool supervisorRole = false;
		public bool checklist;
		public bool editor2dAvailable;
		/// <summary>
		/// Hex string of the content key, used by ApplyDecryptKey. It is null when the last server
		/// reply had none.
		/// </summary>
		public string decryptKey;
		public bool procedureEditing;
		public bool assistantEditing;
		public string customAvatarUrl = "";
		/// <summary>
		/// Hands the licence's content key (16 bytes in hex: the DES key, then its seed) to the file encryption.
		/// </summary>
		public void ApplyDecryptKey()
		{
			// Any value other than exactly 32 characters is ignored and leaves the previously set
			// keys in place. Each pair of characters becomes one byte, for example "0A" gives 10,
			// and a non-hex pair makes Convert.ToByte throw.
			if (string.IsNullOrEmpty(decryptKey) || decryptKey.Length != 32) return;
			byte[] bytes = new byte[16];
			for (int i = 0; i < 16; i++) bytes[i] = Convert.ToByte(decryptKey.Substring(i * 2, 2), 16);
			EncryptionUtility.SetDESEncryptionkeys(new ArraySegment<byte>(bytes, 0, 8).ToArray(), new ArraySegment<byte>(bytes, 8, 8).ToArray());
		}

		/// <summary>
		/// MemberwiseClone copies every field value, so setting a field on the copy does not change
		/// this user.
		/// </summary>
		public User ShallowCopy()
		{
			return (User)this.MemberwiseClone();
		}

		/// <summary>
		/// Reads the "appkey" and "session" objects of a login reply into this user. A non-numeric
		/// expiry throws, and fields are written as they are read, so a throw partway through
		/// leaves this user partly updated. Optional keys keep their current values when absent,
		/// except decrypt_key, which is reset to null.
		/// </summary>
		public void ParseJson(string json)
		{
			var globalObj = LitJson.JsonMapper.ToObject(json);

			// parse appkey
			var akeyObj = globalObj["appkey"];

			// expiry date
			string expiryDate = (string)akeyObj["expiry_date"];
			if (!ulong.TryParse(expiryDate, out expireTime))
				throw new Exception("Invalid expiry_date " + expiryDate);
			// client name
			customerName = (string)akeyObj["client_name"];
			// nickname
			nickName = (string)akeyObj["name"];
			// max models
			maxModelsInScene = (int)akeyObj["max_models"];
			if (akeyObj.ContainsKey("key"))
				userkey = (string)akeyObj["key"];

			if (akeyObj.ContainsKey("avatar_url"))
			{
				string url = (string)akeyObj["avatar_url"];
				if (!string.IsNullOrEmpty(url))
				{
					customAvatarUrl = (string)akeyObj["avatar_url"];
					Debug.Log("custom avatar found with url " + url);
				}
			}

			if (akeyObj.ContainsKey("maintenance_message"))
			{
				UserManager.instance.maintenanceMessage = (string)akeyObj["maintenance_message"];
			}

			if (akeyObj.ContainsKey("procedure_editing"))
			{
				procedureEditing = (bool)akeyObj["procedure_editing"];
			}

			if (akeyObj.ContainsKey("editing2d"))
			{
				editor2dAvailable = (bool)akeyObj["editing2d"];
			}

			if (akeyObj.ContainsKey("ai_assistant"))
			{
				assistantEditing = (bool)akeyObj["ai_assistant"];
			}

			if (akeyObj.ContainsKey("supervisor"))
			{
				supervisorRole = (bool)akeyObj["supervisor"];
			}

			if (akeyObj.ContainsKey("checklist"))
			{
				checklist = (bool)akeyObj["checklist"];
			}

			// key_access sets the mode only when the app was not launched from a URL. "editor"
			// gives EDITOR and any other value gives VIEWER, and realUserMode is reset to match.
			if (!UserManager.instance.launchedFromUrl && akeyObj.ContainsKey("key_access"))
			{
				// user mode
				string userMode = (string)akeyObj["key_access"];
				UserManager.instance.userMode = userMode == "editor" ? UserManager.UserMode.EDITOR : UserManager.UserMode.VIEWER;
				UserManager.instance.realUserMode = UserManager.instance.userMode;
			}

			if (akeyObj.ContainsKey("decrypt_key"))
			{
				decryptKey = (string)akeyObj["decrypt_key"];
			}
			else
			{
				decryptKey = null;
			}
			// Runs on every parse, so the file encryption keys follow this licence at once. A
			// missing or malformed key skips the call and leaves the earlier keys set.
			ApplyDecryptKey();

			// parse session
			var sessionObj = globalObj["session"];

			// expiry date
			string sessionExpiryDate = (string)sessionObj["expiryDate"];
			if (!ulong.TryParse(sessionExpiryDate, out sessionExpireTime))
				throw new Exception("Invalid session expiryDate " + sessionExpiryDate);
			// client id
			customerId = (int)sessionObj["client_id"];
			// token
			sessionToken = (string)sessionObj["token"];
		}

		/// <summary>
		/// True only after a login reply has set a token in this process, since the token is never
		/// saved.
		/// </summary>
		public bool IsLogged()
		{
			return !string.IsNullOrWhiteSpace(sessionToken);
		}

		/// <summary>
		/// A user counts as populated once it has a key and a non-zero licence expiry, so a fresh
		/// User() is not populated.
		/// </summary>
		public bool IsPopulated()
		{
			return !string.IsNullOrWhiteSpace(userkey) && expireTime != 0;
		}

		public string GetUserKeyMD5()
		{
			return EncryptionUtility.GetMd5String(userkey);
		}

		public string GetPasswordMD5()
		{
			return EncryptionUtility.GetMd5String(password);
		}

		/// <summary>
		/// Fails if the clock reads earlier than the last successful check. Otherwise it requires
		/// an unexpired licence and, unless the app was launched from a URL, a saved machine id
		/// equal to this device's id. Success records now as lastLoginTime in memory only. Example:
		/// with expireTime 1000, a clock of 900 passes and a clock of 1001 fails.
		/// </summary>
		public bool Validate()
		{
			bool ret = false;
			ulong timestamp = TimeUtility.DateTimeToUnixTimeStamp(System.DateTime.Now);

			if (lastLoginTime > timestamp)
			{
				return false; // security -> use time machine
			}

			if (UserManager.instance.launchedFromUrl)
			{
				ret = timestamp <= expireTime;
			}
			else
			{
				ret = timestamp <= expireTime && machineId == SystemInfo.deviceUniqueIdentifier;
			}

			if (ret)
			{
				lastLoginTime = timestamp;
			}
			return ret;
		}

		public string GetFormattedUser()
		{
			return "customer = " + customerName + " (" + customerId.ToString() + ") user key = " + userkey + " pc_id = " + machineId + "\n" +
				   "Expire " + Dorlenia.TimeUtility.FormatUnixTimeStamp(expireTime) +
				   "; last login " + Dorlenia.TimeUtility.FormatUnixTimeStamp(lastLoginTime) + "\n" +
				   "Session: " + Dorlenia.TimeUtility.FormatUnixTimeStamp(sessionExpireTime) + " token= " + sessionToken;
		}
	}

	/// <summary>
	/// Singleton that owns the logged user and its encrypted file under the persistent DATA folder.
	/// Awake sets the file path, so it must run before DecryptUser or SaveEncryptedUser.
	/// </summary>
	public class UserManager : LazyCreateSingleton<UserManager>
	{
		public enum UserMode
		{
			VIEWER = 0,
			EDITOR = 1
		}

		// placeholder key
		private static byte[] encryptionKey = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };
		private static byte[] encryptionInitialValues = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
		
		public enum UserRole
		{
			GUEST = 0,
			HOST = 1
		}

		public bool permissionsAllowed = true;

		public User loggedUser = new User();
		public bool offlineMode;
		public bool allowOfflineGuestAccess;
		public string emailFromUrl = "";
		private string userPath;
		public UserMode userMode = UserMode.EDITOR;
		public UserMode realUserMode = UserMode.EDITOR; // user mode without role change in meeting
		public bool launchedFromUrl = false;
		public string inviteKey = "";
		public bool usernameSetFromUrl = false;
		public string maintenanceMessage = "";
		public UserRole userRole = UserRole.GUEST;
		public bool singleUserMode = false;
		public string userScene="";

		[Space]
		public Sprite companyLogo;

		public override void Awake()
		{
			base.Awake();

			string folder = Path.Combine(Configuration.threadSafePersistentPath, "DATA");
			Directory.CreateDirectory(folder);
			userPath = Path.Combine(folder, "user.dat");
			loggedUser = DecryptUser();
		}

		/// <summary>
		/// Replaces the user with an empty one in memory only. Callers that want the file cleared
		/// call SaveEncryptedUser afterwards.
		/// </summary>
		public void ResetUser()
		{
			loggedUser = new User();
			// reset re-seller logo
			companyLogo = null;
		}

		/// <summary>
		/// Returns a new User on each call. That user is empty when the file is missing, and also
		/// when reading or decrypting fails, which is only logged. As a side effect, the saved
		/// licence content key is applied.
		/// </summary>
		public User DecryptUser()
		{
			User user = new User();
			if (File.Exists(userPath))
			{
				try
				{
					ICryptoTransform cryptoDecryptor = new DESCryptoServiceProvider().CreateDecryptor(encryptionKey, encryptionInitialValues);
					using (FileStream fs = File.Open(userPath, FileMode.Open))
					{
						using (CryptoStream stream = new CryptoStream(fs, cryptoDecryptor, CryptoStreamMode.Read))
						{
							using (StreamReader reader = new StreamReader(stream))
							{
								user = JsonUtility.FromJson<User>(reader.ReadToEnd()) ?? new User();
								user.ApplyDecryptKey();
							}
						}
					}
				}
				catch (System.Exception ex)
				{
					Debug.LogException(ex);
				}
			}

			return user;
		}

		/// <summary>
		/// Does nothing for URL launches, so those sessions never change the saved login.
		/// </summary>
		public void SaveEncryptedUser()
		{
			if (launchedFromUrl) return;

			if (File.Exists(userPath))
			{
				File.Delete(userPath);
			}

			ICryptoTransform cryptoEncryptor = new DESCryptoServiceProvider().CreateEncryptor(encryptionKey, encryptionInitialValues);
			using (FileStream fs = File.Create(userPath))
			{
				using (CryptoStream stream = new CryptoStream(fs, cryptoEncryptor, CryptoStreamMode.Write))
				{
					// Disposing the writer flushes the final DES block. The nested usings close
					// the writer, then the crypto stream, then the file.
					using (StreamWriter writer = new StreamWriter(stream))
					{
						writer.Write(JsonUtility.ToJson(loggedUser));
					}
				}
			}
		}
	}
}
