using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;
using System.Globalization;

public class SaveUtil {
	public class LoadError {
		public enum ErrorType {
			InvalidFileError,
			NoFileFoundError,
			ValidationError
		}

		public LoadError(ErrorType type, string message) {
			this.type = type;
			this.message = message;
		}

		public ErrorType type { get; private set; }
		public string message { get; private set; }
	}
	
	public const int SaveObjectVersion = 4;
	
	public static void Save (string filename, SaveObject so) {
		so.version = SaveObjectVersion;
		so.timestamp = GetTimestamp(DateTime.Now);
		so.salt = null;
		so.hash = null;

		string salt = GetSalt();
		string hash = GetHash(JsonUtility.ToJson(so, true), salt);

		so.salt = salt;
		so.hash = hash;

		var path = Path.Combine(GetPersistentDataPath(), filename);
		var data = JsonUtility.ToJson(so, true);
		
		Write(path, data);
	}
	
	public static SaveObject Load (string filename, Action<SaveObject> onSuccess = null, Action<LoadError> onFailure = null) {
		var path = Path.Combine(GetPersistentDataPath(), filename);
		var data = Read(path);

		SaveObject so;
		try {
			so = JsonUtility.FromJson<SaveObject>(data);
		} catch (Exception e) {
			so = null;
			if (onFailure != null) {
				onFailure(new LoadError(LoadError.ErrorType.InvalidFileError, "Invalid file."));
			}
			Debug.LogErrorFormat("SaveUtil - Load exception {0}", e);
			return null;
		}
		if (so != null) {
			if (Validate(so.version, data)) {
				Patch(so);
				if (onSuccess != null) {
					onSuccess(so);
				}
				return so;
			} else {
				if (onFailure != null) {
					onFailure(new LoadError(LoadError.ErrorType.ValidationError, "Save file validation failed. It may have been tampered with."));
				}
				Debug.LogWarning("SaveUtil - Validation error");
			}
		} else {
			if (onFailure != null) {
				onFailure(new LoadError(LoadError.ErrorType.NoFileFoundError, "No saved file found."));
			}
			Debug.LogWarning("SaveUtil - File does not exist");
		}
		return null;
	}

	public static bool HasSaveFile (string filename) {
		var path = Path.Combine(GetPersistentDataPath(), filename);

		bool hasSaveFile = false;
		Load(path, so => {
			hasSaveFile = true;

			// If this is a Mew save, then let's check if the game is still valid
			if (so.mew.isMewGame && MewGameManager.Instance.IsModifierEnabled(
				(MewGameModifiers)so.mew.modifiers,
				MewGameModifiers.NineLives)
			) {
				if ( so.mew.livesLeft <= 0 ) {
					hasSaveFile = false;
				}
			}
		});
		
		return hasSaveFile;
	}
	
	public static void Backup (string filename) {
		var path = Path.Combine(GetPersistentDataPath(), filename);
		if (File.Exists(path)) {
			var dest = Path.Combine(GetPersistentDataPath(), string.Format("{0}-{1}.bak", DateTime.Now.ToString("ddMMyy-HHmm"), filename));
			File.Copy(path, dest, true);
		}
	}
	
	public static void Delete (string filename) {
		var path = Path.Combine(GetPersistentDataPath(), filename);
		if (File.Exists(path)) {
			File.Delete(path);
			MelreRio.GooglePlaySavedGame.instance.DeleteGame(filename);
		}
	}
	
	public static void Write (string path, string data) {
		try {
			if (File.Exists(path)) {
				// Write the new data to a temporary file
				var tmp = string.Format("{0}.tmp", path);
				var bak = string.Format("{0}.bak", path);
				File.WriteAllText(tmp, data, Encoding.UTF8);

				// Replace the original file
				File.Replace(tmp, path, bak);
			} else {
				File.WriteAllText(path, data, Encoding.UTF8);
			}
		} catch (Exception e) {
			Debug.LogErrorFormat("SaveUtil - Write exception {0}", e);
		}
	}
	
	public static string Read (string path) {
		if (File.Exists(path)) {
			return File.ReadAllText(path, Encoding.UTF8);
		} else {
			return null;
		}
	}
	
	public static void Patch (SaveObject so) {
		// Patch to v2
		if (so.version == 1) {
			so.version = 2;
			
			// Add monuments
			so.monumentsVisited = new MetaSaveObject[0];
			so.cavesCompleted = new MetaSaveObject[0];
		}
		
		// Patch to v3
		if (so.version == 2) {
			so.version = 3;
			so.mainQuestSubIndex = -1;
			so.sideQuestSubIndex = -1;
		}
		
		// Patch to v4
		if (so.version == 3) {
			so.version = 4;
			so.mew = new MewSaveObject {
				isMewGame = false,
				modifiers = 0,
				livesLeft = 0,
				timePlayed = 0
			};
		}
	}
	
	public static bool Validate (int version, string data) {
		// Deserializing the data directly from the file allows us to get the right type, eg. SaveObjectV1 vs SaveObjectV2
		BaseSaveObject bso;
		try {
			switch (version) {
			case 1:
				bso = JsonUtility.FromJson<SaveObjectV1>(data);
				break;

			case 2:
				bso = JsonUtility.FromJson<SaveObjectV2>(data);
				break;

			case 3:
				bso = JsonUtility.FromJson<SaveObjectV3>(data);
				break;
				
			default:
				bso = JsonUtility.FromJson<SaveObject>(data);
				break;
			}
		} catch (Exception e) {
			Debug.LogErrorFormat("SaveUtil - Read exception {0}", e);
			return false;
		}
		
		string salt = bso.salt;
		string hash = bso.hash;

		// Set the salt & hash to null so they are ignored in the partial serialization
		bso.salt = null;
		bso.hash = null;
		
		// Check for data integrity
		return string.Compare(hash, GetHash(JsonUtility.ToJson(bso, true), salt)) == 0;
	}
	
	static string GetHash (string data, string salt) {
		byte[] bytes = new byte[Encoding.UTF8.GetByteCount(data) + Encoding.UTF8.GetByteCount(salt)];
		
		// Encode the data & salt into bytes
		int len = 0;
		len = Encoding.UTF8.GetBytes(data, 0, data.Length, bytes, 0);
		len = Encoding.UTF8.GetBytes(salt, 0, salt.Length, bytes, len);
		
		// Compute the hash
		SHA256Managed sha256 = new SHA256Managed();
		byte[] hashBytes = sha256.ComputeHash(bytes);
		
		// Convert the hash to hex
		StringBuilder hash = new StringBuilder();
		for (int i = 0; i < hashBytes.Length; i++) {
			hash.Append(hashBytes[i].ToString("x2"));
		}
		
		// Return the hash as a string
		return hash.ToString();
	}
	
	static string GetSalt () {
		// Generate 32 bytes of random bytes using the over-secure RNGCryptoServiceProvider
		RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
		byte[] saltBytes = new byte[32];
		rng.GetBytes(saltBytes);
		
		// Convert the salt to hex
		StringBuilder salt = new StringBuilder();
		for (int i = 0; i < saltBytes.Length; i++) {
			salt.Append(saltBytes[i].ToString("x2"));
		}
		
		// Return the salt as a string
		return salt.ToString();
	}
	
	public static string GetTimestamp (DateTime dateTime) {
		return dateTime.ToString("O", CultureInfo.InvariantCulture);
	}
	
	public static DateTime GetDateTime (string timestamp) {
		return DateTime.ParseExact(timestamp, "O", CultureInfo.InvariantCulture);
	}
	
	public static string GetPersistentDataPath () {
		string path = null;

		try {
			//Now do all those tedious Java interop stuff to retrieve the internal path 
			IntPtr activityClass = AndroidJNI.FindClass("android/content/ContextWrapper");
			IntPtr getFilesDir = AndroidJNIHelper.GetMethodID(activityClass, "getFilesDir", "()Ljava/io/File;");
			using (AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				using (AndroidJavaObject currentActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity")) {
					IntPtr fileObject = AndroidJNI.CallObjectMethod(currentActivity.GetRawObject(), getFilesDir, new jvalue[0]);
					IntPtr fileClass = AndroidJNI.FindClass("java/io/File");
					IntPtr getCanonicalPath = AndroidJNIHelper.GetMethodID(fileClass, "getAbsolutePath", "()Ljava/lang/String;");
					path = AndroidJNI.CallStringMethod(fileObject, getCanonicalPath, new jvalue[0]);
					
					if (path != null) {
						Debug.Log("Got internal path: " + path);
					} else {
						Debug.Log("Using fallback path");
						path = string.Format("/data/data/{0}/files", Application.identifier);
					}
				}
			}
		}
		catch (System.Exception e) {
			Debug.Log(e.ToString());
			path = Application.persistentDataPath;
		}

		return path;
	}

	#region Player
	
	public static void SavePlayer(string filename, PlayerSaveObject so) {
		so.version = 1;
		
		// Write the file
		var path = Path.Combine(GetPersistentDataPath(), filename);
		var data = JsonUtility.ToJson(so, true);
		Write(path, data);

		// Is the player signed in to Google Play? If so sync
#if !UNITY_EDITOR
		if (UnityEngine.Social.localUser.authenticated) {
			MelreRio.GooglePlaySavedGame.instance.SaveGame(filename, data);
		}
#endif
	}
	
	public static PlayerSaveObject LoadPlayer (string filename, Action<PlayerSaveObject> onSuccess = null, Action<LoadError> onFailure = null) {
		var path = Path.Combine(GetPersistentDataPath(), filename);
		var data = Read(path);

		PlayerSaveObject so;
		try {
			so = JsonUtility.FromJson<PlayerSaveObject>(data);
		} catch (Exception e) {
			so = null;
			if (onFailure != null) {
				onFailure(new LoadError(LoadError.ErrorType.InvalidFileError, "Invalid file."));
			}
			Debug.LogErrorFormat("SaveUtil - Load exception {0}", e);
			return null;
		}
		if (so != null) {
			so.Patch();
			if (onSuccess != null) {
				onSuccess(so);
			}
			return so;
		} else {
			if (onFailure != null) {
				onFailure(new LoadError(LoadError.ErrorType.NoFileFoundError, "No saved file found."));
			}
			Debug.LogWarning("SaveUtil - File does not exist");
		}
		return null;
	}
	
	#endregion
	
	#region System Hooks
	
	public static void Destroy () {
	}
	
	#endregion
}
