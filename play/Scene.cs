using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene, built in code as the engine would load it: the camera with Game and Menus, a blank
/// object for each of their public object fields, the characters, the prefabs and the buttons.
/// </summary>
public class Scene{

	/// <summary>Every button that Game.ButtonWasPressed and Menus read, by name (StoreD is the StoreDoubler button).</summary>
	private static readonly string[] ButtonNames = {
		"MainPlayer", "MainAwards", "MainBoards", "MainMore", "MainSettings", "MainStore",
		"PlayerBack", "PlayerPlay", "PlayerUnlock", "StoreBack", "Store0", "Store1", "Store2", "StoreD",
		"SettingsRemoveAds", "SettingsMusic", "SettingsHelp", "SettingsRestore", "SettingsBack",
		"InGameMainMenu", "InGamePause", "PauseMainMenu", "PausePlay",
		"GameOverPlay", "GameOverPlayer", "GameOverMainMenu", "GameOverVideo", "GameOverRate",
		"VideoCompleteExit", "MoreBack", "MoreGames", "MoreNews", "PopupOK", "PopupYes", "PopupNo" };

	public Game Game;
	public Menus Menus;
	/// <summary>The menus at the top of the hierarchy, in the order they were made.</summary>
	public List<GameObject> MenuObjects = new List<GameObject>();

	private Dictionary<string,GameObject> Made = new Dictionary<string,GameObject>();

	public Scene(){

		GameObject CameraObject = new GameObject("Main Camera");
		CameraObject.AddComponent(typeof(Camera));
		Game = (Game)CameraObject.AddComponent(typeof(Game));
		Menus = (Menus)CameraObject.AddComponent(typeof(Menus));
		Fill(Game);
		Fill(Menus);

		for(int i=0;i<17;i++){

			GameObject Character = new GameObject(i.ToString());
			GameObject Body = new GameObject("Body");
			Body.layer = 12;
			Body.AddComponent(typeof(MeshRenderer));
			((MeshFilter)Body.AddComponent(typeof(MeshFilter))).mesh = Shape(new int[]{ 0,1,2, 0,2,3, 0,3,1, 1,3,2 }, new Vector3(-0.3f,0,-0.3f), new Vector3(0.3f,0,-0.3f), new Vector3(0,0,0.3f), new Vector3(0,0.8f,0));
			Body.transform.SetParent(Character.transform);

		}

		Made["BackQuad"].AddComponent(typeof(MeshRenderer));
		((MeshFilter)Made["BackQuad"].AddComponent(typeof(MeshFilter))).mesh = Shape(new int[]{ 0,1,2, 0,2,3 }, new Vector3(-1,-1,0), new Vector3(1,-1,0), new Vector3(1,1,0), new Vector3(-1,1,0));
		Made["Crystal"].layer = 11;
		Made["FilmReel"].layer = 13;
		Made["Oil"].layer = 10;
		Made["IceLight"].AddComponent(typeof(Light));

		foreach(string Name in ButtonNames){
			if(!Made.ContainsKey(Name)) Made[Name] = new GameObject(Name);
			if(Made[Name].GetComponent(typeof(Button)) == null) Made[Name].AddComponent(typeof(Button));
		}

		foreach(GameObject Thing in Made.Values) if(IsMenu(Thing) || Thing.GetComponent(typeof(Graphic)) != null || Thing.GetComponent(typeof(Button)) != null) Place(Thing);

		// The scene opens on the main menu; the other menus and the popup wait hidden.
		foreach(GameObject Menu in MenuObjects) Menu.SetActive(Menu.name == "MainMenu");

	}

	/// <summary>
	/// A blank object named after each public object field (arrays of 3, StoreItems of 4).
	/// </summary>
	private void Fill(MonoBehaviour Behaviour){

		foreach(FieldInfo Field in Behaviour.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)){

			Type Kind = Field.FieldType;
			if(Kind.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(Kind.GetElementType())){
				Array Items = Array.CreateInstance(Kind.GetElementType(), Field.Name == "StoreItems" ? 4 : 3);
				for(int i=0;i<Items.Length;i++) Items.SetValue(Make(Field.Name + i, Kind.GetElementType()), i);
				Field.SetValue(Behaviour, Items);
			}else if(typeof(UnityEngine.Object).IsAssignableFrom(Kind)){
				Field.SetValue(Behaviour, Make(Field.Name == "StoreDoubler" ? "StoreD" : Field.Name, Kind));
			}

		}

	}

	private UnityEngine.Object Make(string Name, Type Kind){

		if(!typeof(Component).IsAssignableFrom(Kind) && Kind != typeof(GameObject)){
			UnityEngine.Object Thing = (UnityEngine.Object)Activator.CreateInstance(Kind);
			Thing.name = Name;
			return Thing;
		}

		GameObject Holder = new GameObject(Name);
		Made[Name] = Holder;
		if(Kind == typeof(GameObject)) return Holder;
		if(Kind == typeof(Transform)) return Holder.transform;
		return Holder.AddComponent(Kind);

	}

	private static bool IsMenu(GameObject Thing){

		return Thing.name.EndsWith("Menu") && Thing.GetComponent(typeof(Button)) == null;

	}

	/// <summary>
	/// A label goes under the button whose name it starts with (PlayerUnlockCost under PlayerUnlock);
	/// anything else under the menu whose name it starts with (MainBest under MainMenu); the rest
	/// stays at the top.
	/// </summary>
	private void Place(GameObject Thing){

		GameObject Parent = null;
		int Longest = 0;

		foreach(GameObject Other in Made.Values){

			string Prefix = IsMenu(Other) ? Other.name.Substring(0, Other.name.Length - 4) : Other.name;
			bool Fits = Other != Thing && Thing.name.StartsWith(Prefix) && (IsMenu(Other) || (Thing.GetComponent(typeof(Text)) != null && Other.GetComponent(typeof(Button)) != null));
			if(Fits && Prefix.Length > Longest){ Parent = Other; Longest = Prefix.Length; }

		}

		if(Parent != null) Thing.transform.SetParent(Parent.transform);
		else if(IsMenu(Thing)) MenuObjects.Add(Thing);

	}

	/// <summary>A placeholder mesh: the corners and the triangles between them.</summary>
	private static Mesh Shape(int[] Triangles, params Vector3[] Corners){

		Mesh Result = new Mesh();
		Result.vertices = Corners;
		Result.triangles = Triangles;
		Result.uv = new Vector2[Corners.Length];
		Result.RecalculateNormals();
		return Result;

	}

}
