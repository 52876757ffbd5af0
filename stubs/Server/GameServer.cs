// Stand-in for the game's web server: Tune.php answers the tunes it holds, one Name=Value a line;
// GameOver.php checks a score's salted hash and keeps a higher world record. Its state is a file
// in the data folder.
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Server{

	public static class GameServer{

		private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "server.txt"); } }

		/// <summary>The network's handler: the answer to a request, or null for an address it does not serve.</summary>
		public static string Handle(string url, WWWForm form){
			Dictionary<string, string> tunes = Load();
			if(url.EndsWith("/Tune.php")) return Text(tunes);
			if(!url.EndsWith("/GameOver.php") || form == null) return null;
			string device, score, name, check;
			int points;
			form.Fields.TryGetValue("DeviceID", out device);
			form.Fields.TryGetValue("Score", out score);
			form.Fields.TryGetValue("PlayerName", out name);
			form.Fields.TryGetValue("scra", out check);
			if(!int.TryParse(score, out points) || check != Hash(Hash("SALT_1" + device + "SALT_2") + "SALT_3" + Hash(name + "SALT_4" + (points * 6).ToString()))) return "refused";
			if(points <= float.Parse(tunes["TuneWorldRecord"])) return "kept";
			tunes["TuneWorldRecord"] = points.ToString();
			tunes["TuneWorldRecordName"] = name;
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, Text(tunes));
			return "record";
		}

		/// <summary>The tunes one Name=Value a line, as Tune.php answers them and the file keeps them.</summary>
		private static string Text(Dictionary<string, string> tunes){
			StringBuilder text = new StringBuilder();
			foreach(KeyValuePair<string, string> tune in tunes) text.Append(tune.Key + "=" + tune.Value + "\n");
			return text.ToString();
		}

		private static Dictionary<string, string> Load(){
			Dictionary<string, string> tunes = new Dictionary<string, string>{
				{ "TuneWorldRecord", "25" }, { "TuneWorldRecordName", "Frosty%20Fox" }, { "RunsBetweenAds", "5" } };
			if(File.Exists(FilePath)) foreach(string line in File.ReadAllLines(FilePath)){
				int at = line.IndexOf('=');
				if(at > 0) tunes[line.Substring(0, at)] = line.Substring(at + 1);
			}
			return tunes;
		}

		private static string Hash(string text){
			StringBuilder hex = new StringBuilder();
			foreach(byte b in MD5.HashData(Encoding.UTF8.GetBytes(text))) hex.Append(b.ToString("x2"));
			return hex.ToString();
		}

	}

}
