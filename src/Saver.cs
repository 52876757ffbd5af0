using UnityEngine;

/// <summary>
/// Saved values, over the engine's PlayerPrefs. A boolean is kept as 1 or 0, a date as its text.
/// </summary>
public static class Saver{

	public static int GetInt(string Key){

		return PlayerPrefs.GetInt(Key);

	}

	public static void SetInt(string Key, int Value){

		PlayerPrefs.SetInt(Key,Value);

	}

	public static void Set(string Key, int Value){

		PlayerPrefs.SetInt(Key,Value);

	}

	public static void Set(string Key, bool Value){

		PlayerPrefs.SetInt(Key,Value ? 1 : 0);

	}

	public static void Set(string Key, string Value){

		PlayerPrefs.SetString(Key,Value);

	}

	public static bool GetBoolean(string Key){

		return PlayerPrefs.GetInt(Key) == 1;

	}

	/// <summary>
	/// A date saved as DateTime.ToString(); DateTime.MinValue when none was saved.
	/// </summary>
	public static System.DateTime GetDate(string Key){

		System.DateTime Date;
		if(System.DateTime.TryParse(PlayerPrefs.GetString(Key), out Date)) return Date;
		return System.DateTime.MinValue;

	}

	public static void Save(){

		PlayerPrefs.Save();

	}

}
