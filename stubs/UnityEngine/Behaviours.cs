// Stand-in for the engine's script runtime: MonoBehaviour with coroutines run as the engine runs
// them, and EngineLoop, a small entry (not an engine member) with which the host runs one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine{

	public class MonoBehaviour : Component{

		internal static List<MonoBehaviour> All = new List<MonoBehaviour>();
		internal bool Awoken;
		internal bool Started;

		/// <summary>Runs the routine to its first yield at once; the rest runs frame by frame.</summary>
		public Coroutine StartCoroutine(IEnumerator routine){ return Coroutine.Start(this, routine, null); }

		public Coroutine StartCoroutine(string methodName){ return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value){
			MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			object[] arguments = method.GetParameters().Length == 0 ? null : new object[]{ value };
			return Coroutine.Start(this, (IEnumerator)method.Invoke(this, arguments), methodName);
		}

		/// <summary>Stops every routine of this behaviour that was started by that name.</summary>
		public void StopCoroutine(string methodName){
			foreach(Coroutine routine in Coroutine.Running) if(routine.Owner == this && routine.Name == methodName) routine.Done = true;
		}

	}

	public sealed class Coroutine{

		internal static List<Coroutine> Running = new List<Coroutine>();

		internal MonoBehaviour Owner;
		internal string Name;
		internal bool Done;
		private IEnumerator Routine;
		private object Waiting;
		private float ResumeTime;
		private int LastFrame = -1;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name){
			Coroutine coroutine = new Coroutine();
			coroutine.Owner = owner;
			coroutine.Routine = routine;
			coroutine.Name = name;
			Running.Add(coroutine);
			EngineLoop.Guard(coroutine.Step);
			return coroutine;
		}

		private bool Ready(){
			if(Owner == null) Done = true;
			if(Done || LastFrame == Time.frameCount || !Owner.gameObject.activeInHierarchy) return false;
			if(Waiting is Coroutine) return ((Coroutine)Waiting).Done;
			return !(Waiting is WaitForSeconds) || Time.time >= ResumeTime;
		}

		private void Step(){
			LastFrame = Time.frameCount;
			bool more;
			try{ more = Routine.MoveNext(); }
			catch{ Done = true; throw; }
			if(!more){ Done = true; return; }
			Waiting = Routine.Current;
			if(Waiting is WaitForSeconds) ResumeTime = Time.time + ((WaitForSeconds)Waiting).Seconds;
		}

		/// <summary>One step of every routine whose wait is over, in the order they were started.</summary>
		internal static void RunAll(){
			foreach(Coroutine coroutine in Running.ToArray()) if(coroutine.Ready()) EngineLoop.Guard(coroutine.Step);
			Running.RemoveAll(coroutine => coroutine.Done);
		}

	}

	public sealed class WaitForSeconds{

		internal float Seconds;

		public WaitForSeconds(float seconds){ Seconds = seconds; }

	}

	public static class Time{

		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }

	}

	/// <summary>
	/// Not an engine member: what the engine's player does each frame, for the host that stands in for it.
	/// </summary>
	public static class EngineLoop{

		/// <summary>Errors thrown by scripts; as in the engine, each is printed and the frame goes on.</summary>
		public static int Errors;

		/// <summary>Awake and Start of new behaviours, then FixedUpdate, Update, coroutines and LateUpdate of the active ones.</summary>
		public static void RunFrame(float deltaTime){
			Time.frameCount++;
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			MonoBehaviour.All.RemoveAll(behaviour => behaviour == null);
			MonoBehaviour[] behaviours = MonoBehaviour.All.ToArray();
			foreach(MonoBehaviour behaviour in Active(behaviours)) if(!behaviour.Awoken){ behaviour.Awoken = true; Call(behaviour, "Awake"); }
			foreach(MonoBehaviour behaviour in Active(behaviours)) if(behaviour.Awoken && !behaviour.Started){ behaviour.Started = true; Call(behaviour, "Start"); }
			foreach(MonoBehaviour behaviour in Active(behaviours)) if(behaviour.Started) Call(behaviour, "FixedUpdate");
			foreach(MonoBehaviour behaviour in Active(behaviours)) if(behaviour.Started) Call(behaviour, "Update");
			Coroutine.RunAll();
			foreach(MonoBehaviour behaviour in Active(behaviours)) if(behaviour.Started) Call(behaviour, "LateUpdate");
			Input.touches = new Touch[0];
			Input.KeysDown.Clear();
		}

		/// <summary>The application goes to the background (true) or comes back (false).</summary>
		public static void ApplicationPause(bool pause){
			foreach(MonoBehaviour behaviour in Active(MonoBehaviour.All.ToArray())){
				MethodInfo method = behaviour.GetType().GetMethod("OnApplicationPause", new Type[]{ typeof(bool) });
				if(method != null) Guard(() => ((Action<bool>)Delegate.CreateDelegate(typeof(Action<bool>), behaviour, method))(pause));
			}
		}

		/// <summary>Forgets the scene and all engine state, as a fresh launch of the player.</summary>
		public static void Reset(){
			GameObject.All.Clear();
			MonoBehaviour.All.Clear();
			Coroutine.Running.Clear();
			Time.time = 0;
			Time.frameCount = 0;
			Input.touches = new Touch[0];
			Input.KeysDown.Clear();
			PlayerPrefs.Forget();
			Social.Forget();
			Application.OpenedURLs.Clear();
			AudioListener.volume = 1;
			Errors = 0;
		}

		private static IEnumerable<MonoBehaviour> Active(MonoBehaviour[] behaviours){
			foreach(MonoBehaviour behaviour in behaviours) if(behaviour != null && behaviour.gameObject.activeInHierarchy) yield return behaviour;
		}

		private static void Call(MonoBehaviour behaviour, string methodName){
			MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if(method != null) Guard((Action)Delegate.CreateDelegate(typeof(Action), behaviour, method));
		}

		internal static void Guard(Action action){
			try{ action(); }
			catch(Exception e){ Errors++; Console.Error.WriteLine(e); }
		}

	}

}
