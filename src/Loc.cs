using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Texts in the player's language, from Resources/Loc/(language).txt, one Key=Text a line.
/// English is the fallback.
/// </summary>
public class Loc{

	private static Dictionary<string,Dictionary<string,string>> Tables = new Dictionary<string,Dictionary<string,string>>();

	public static string L(string Key){

		string Text;
		if(Table(Settings.Language).TryGetValue(Key, out Text)) return Text;
		if(Table("English").TryGetValue(Key, out Text)) return Text;
		return Key;

	}

	private static Dictionary<string,string> Table(string Language){

		Dictionary<string,string> Texts;
		if(Tables.TryGetValue(Language, out Texts)) return Texts;

		Texts = new Dictionary<string,string>();
		TextAsset Asset = Resources.Load("Loc/" + Language) as TextAsset;

		if(Asset != null) Read(Asset.text, Texts);

		Tables[Language] = Texts;
		return Texts;

	}

	/// <summary>
	/// Reads one Key=Value a line into the dictionary, as the texts here and the server's tunes are written.
	/// </summary>
	public static void Read(string Text, Dictionary<string,string> Into){

		foreach(string Line in Text.Split('\n')){
			int At = Line.IndexOf('=');
			if(At > 0) Into[Line.Substring(0,At)] = Line.Substring(At+1).TrimEnd('\r');
		}

	}

}
