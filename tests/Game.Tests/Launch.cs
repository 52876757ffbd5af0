using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine and the game keep static state: one launch at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A launch of the game through play's own Host, with a data folder of its own.
/// </summary>
public sealed class Launch : IDisposable{

	public Host Host;
	public Game Game;
	public string Folder;

	public Launch(string ThatFolder = null){

		Folder = ThatFolder ?? Path.Combine(Path.GetTempPath(), "floes-" + Guid.NewGuid().ToString("N"));
		// The same layouts on every run of the tests.
		UnityEngine.Random.InitState(1);
		Host = new Host(Folder);
		Game = Host.Scene.Game;

	}

	/// <summary>Quits and starts the game again on the same data.</summary>
	public Launch Again(){

		Host.Quit();
		Assert.Equal(0, EngineLoop.Errors);
		return new Launch(Folder);

	}

	public void Do(params string[] Commands){

		foreach(string Command in Commands) Assert.Equal("", Host.Command(Command));

	}

	public void Until(Func<bool> Done, float Seconds = 10){

		for(float i=0;i<Seconds && !Done();i+=0.1f) Host.Command("wait 0.1");
		Assert.True(Done());

	}

	public T Get<T>(string Name){ return (T)Field(Name).GetValue(Game); }

	public void Set(string Name, object Value){ Field(Name).SetValue(Game, Value); }

	private static FieldInfo Field(string Name){ return typeof(Game).GetField(Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic); }

	public List<GameObject> Floes { get { return Get<List<GameObject>>("Platforms"); } }
	public List<int> Types { get { return Get<List<int>>("Types"); } }

	/// <summary>Signs in and starts a run.</summary>
	public void StartRun(){ Do("tap", "tap"); }

	/// <summary>A jump to the next floe, of the given kind (still by default), landed and settled.</summary>
	public void Hop(int Kind = 0){

		Types[Game.Score + 1] = Kind;
		Do("tap", "wait 0.8");

	}

	/// <summary>The floe under the player goes down into the sea; the run ends.</summary>
	public void Drown(){

		Transform Floe = Floes[Game.Score].transform;
		Floe.position = new Vector3(Floe.position.x, -5, Floe.position.z);
		Until(() => Game.GameOverMenu.activeInHierarchy);

	}

	/// <summary>Whether the floe holds something on that layer (10 oil, 11 a crystal, 13 a film reel).</summary>
	public static bool HasChildOnLayer(GameObject Floe, int Layer){

		foreach(Transform Child in Floe.transform) if(Child.gameObject.layer == Layer) return true;
		return false;

	}

	public void Dispose(){

		Assert.Equal(0, EngineLoop.Errors);
		if(Directory.Exists(Folder)) Directory.Delete(Folder, true);

	}

}
