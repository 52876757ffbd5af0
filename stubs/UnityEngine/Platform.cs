// Stand-in for the engine's view of the device: time is in Behaviours.cs; here are input, screen,
// application, saved preferences, web requests and the game service (Social). The host sets what
// a real device would give (touches, keys, the data folder, the network).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine{

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch{

		public Vector2 position;
		public Vector2 deltaPosition;
		public float deltaTime;
		public TouchPhase phase;

	}

	public static class Input{

		/// <summary>This frame's touches; the host sets them and the frame clears them.</summary>
		public static Touch[] touches = new Touch[0];

		/// <summary>Not an engine member: the keys pressed this frame, set by the host.</summary>
		public static List<string> KeysDown = new List<string>();

		public static bool GetKeyDown(string name){ return KeysDown.Contains(name); }

	}

	public static class Screen{

		public static float dpi = 320;
		public static int width = 720;
		public static int height = 1280;

	}

	public enum SystemLanguage { English }

	public static class SystemInfo{

		public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }

	}

	public static class Application{

		/// <summary>The data folder; the host sets it.</summary>
		public static string persistentDataPath = Path.Combine(Environment.CurrentDirectory, "data");

		public static SystemLanguage systemLanguage = SystemLanguage.English;

		/// <summary>Not an engine member: every address opened, in order.</summary>
		public static List<string> OpenedURLs = new List<string>();

		public static void OpenURL(string url){
			OpenedURLs.Add(url);
			Console.WriteLine("[browser] opens " + url);
		}

	}

	/// <summary>Saved preferences, kept in a file in the data folder.</summary>
	public static class PlayerPrefs{

		private static Dictionary<string, string> Values;

		private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		private static Dictionary<string, string> Loaded(){
			if(Values != null) return Values;
			Values = new Dictionary<string, string>();
			if(File.Exists(FilePath)) foreach(string line in File.ReadAllLines(FilePath)){
				int tab = line.IndexOf('\t');
				if(tab > 0) Values[line.Substring(0, tab)] = line.Substring(tab + 1);
			}
			return Values;
		}

		public static int GetInt(string key){
			int value;
			string text;
			return Loaded().TryGetValue(key, out text) && int.TryParse(text, out value) ? value : 0;
		}

		public static string GetString(string key){
			string text;
			return Loaded().TryGetValue(key, out text) ? text : "";
		}

		public static void SetInt(string key, int value){ Loaded()[key] = value.ToString(); }
		public static void SetString(string key, string value){ Loaded()[key] = value.Replace('\n', ' '); }

		public static void Save(){
			Directory.CreateDirectory(Application.persistentDataPath);
			List<string> lines = new List<string>();
			foreach(KeyValuePair<string, string> pair in Loaded()) lines.Add(pair.Key + "\t" + pair.Value);
			File.WriteAllLines(FilePath, lines);
		}

		internal static void Forget(){ Values = null; }

	}

	public class WWWForm{

		/// <summary>Not an engine member: the fields as added, for the network's handler.</summary>
		public Dictionary<string, string> Fields = new Dictionary<string, string>();

		public void AddField(string fieldName, string value){ Fields[fieldName] = value; }

	}

	/// <summary>A web request, handed at once to the handler that the host sets as the network.</summary>
	public class WWW{

		/// <summary>Not an engine member: the network. It answers the body, or null where nothing answers.</summary>
		public static Func<string, WWWForm, string> Handler;

		public string text { get; private set; }
		public string error { get; private set; }

		public WWW(string url) : this(url, null){}

		public WWW(string url, WWWForm form){
			text = Handler == null ? null : Handler(url, form);
			if(text == null) error = "Cannot reach " + url;
		}

	}

	/// <summary>The game service: the local user signs in as this machine's user; scores and progress are recorded.</summary>
	public static class Social{

		public static LocalUser localUser = new LocalUser();

		/// <summary>Not engine members: the best score reported to each board, and each achievement's progress.</summary>
		public static Dictionary<string, long> Scores = new Dictionary<string, long>();
		public static Dictionary<string, double> Progress = new Dictionary<string, double>();

		public static void ReportScore(long score, string board, Action<bool> callback){
			long best;
			if(!Scores.TryGetValue(board, out best) || score > best) Scores[board] = score;
			callback(true);
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback){
			Progress[achievementID] = progress;
			callback(true);
		}

		public static void ShowLeaderboardUI(){
			Console.WriteLine("[game service] leaderboards:");
			foreach(KeyValuePair<string, long> pair in Scores) Console.WriteLine("  " + pair.Key + ": " + pair.Value);
		}

		public static void ShowAchievementsUI(){
			Console.WriteLine("[game service] achievements:");
			foreach(KeyValuePair<string, double> pair in Progress) Console.WriteLine("  " + pair.Key + ": " + pair.Value + "%");
		}

		internal static void Forget(){
			localUser = new LocalUser();
			Scores.Clear();
			Progress.Clear();
		}

	}

	public class LocalUser{

		public bool authenticated { get; private set; }
		public string userName { get; private set; }

		public void Authenticate(Action<bool> callback){
			authenticated = true;
			userName = Environment.UserName;
			callback(true);
		}

	}

}
