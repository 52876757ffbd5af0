using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the engine player's part: loads the scene, points the network at the game's server
/// stand-in, runs frames of 1/60 s and turns typed commands into input.
/// </summary>
public class Host{

	public const float FrameTime = 1/60f;

	public Scene Scene;

	public Host(string DataFolder){

		EngineLoop.Reset();
		Application.persistentDataPath = Path.GetFullPath(DataFolder);
		WWW.Handler = Server.GameServer.Handle;
		Scene = new Scene();

		// The launch: two seconds of frames, through the white fade-in.
		Command("wait 2");

	}

	/// <summary>
	/// Carries out one typed command and answers what it prints, if anything.
	/// </summary>
	public string Command(string Line){

		string[] Words = Line.Trim().Split(new char[]{ ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		string Verb = Words.Length == 0 ? "" : Words[0];
		string Argument = Words.Length > 1 ? Words[1].Trim() : "";
		float Number;
		bool IsNumber = float.TryParse(Argument, NumberStyles.Float, CultureInfo.InvariantCulture, out Number);

		if(Verb == "show") return Show();

		if(Verb == "tap"){
			Input.touches = new Touch[]{ new Touch{ position = new Vector2(Screen.width/2, Screen.height/2), deltaTime = FrameTime, phase = TouchPhase.Began } };
		}else if(Verb == "swipe" && IsNumber){
			Input.touches = new Touch[]{ new Touch{ position = new Vector2(Screen.width/2, Screen.height/2), deltaPosition = new Vector2(Number, 0), deltaTime = FrameTime, phase = TouchPhase.Moved } };
		}else if(Verb == "press" && Argument != ""){
			GameObject Thing = GameObject.Find(Argument);
			Button Pressed = Thing == null ? null : (Button)Thing.GetComponent(typeof(Button));
			if(Pressed == null || !Pressed.interactable) return "no active button " + Argument + "\n";
			Pressed.onClick.Invoke();
		}else if(Verb == "wait" && IsNumber && Number >= 0){
			for(int i=0;i<Math.Round(Number/FrameTime);i++) EngineLoop.RunFrame(FrameTime);
			return "";
		}else if(Verb == "key" && Argument != ""){
			Input.KeysDown.Add(Argument);
		}else if(Verb == "background" || Verb == "foreground"){
			EngineLoop.ApplicationPause(Verb == "background");
		}else{
			return "unknown command: " + Line.Trim() + " (tap, swipe DX, press NAME, wait SECONDS, key K, background, foreground, show, quit)\n";
		}

		EngineLoop.RunFrame(FrameTime);
		return "";

	}

	/// <summary>
	/// What the player sees: each active menu with its texts, images and buttons, then the crystals and the score.
	/// </summary>
	public string Show(){

		StringBuilder Text = new StringBuilder();

		foreach(GameObject Menu in Scene.MenuObjects){
			if(!Menu.activeInHierarchy) continue;
			StringBuilder Buttons = new StringBuilder();
			Text.Append(Menu.name + "\n");
			Describe(Menu.transform, Text, Buttons);
			if(Buttons.Length > 0) Text.Append("  buttons:" + Buttons + "\n");
		}

		Text.Append("crystals: " + Saver.GetInt("Currency") + "  score: " + Game.Score + "\n");
		return Text.ToString();

	}

	private static void Describe(Transform Parent, StringBuilder Text, StringBuilder Buttons){

		foreach(Transform Child in Parent){

			if(!Child.gameObject.activeInHierarchy) continue;

			Button ThatButton = (Button)Child.GetComponent(typeof(Button));
			Text Label = (Text)Child.GetComponent(typeof(Text));

			if(ThatButton != null) Buttons.Append(" " + Child.name + (ThatButton.interactable ? "" : "(greyed)"));
			else if(Label != null) Text.Append("  " + Child.name + ": " + Label.text + "\n");
			else if(Child.GetComponent(typeof(Image)) != null) Text.Append("  [" + Child.name + "]\n");

			Describe(Child, Text, Buttons);

		}

	}

	/// <summary>
	/// As the engine does on quitting, the saved preferences are written.
	/// </summary>
	public void Quit(){

		PlayerPrefs.Save();

	}

}
