// Stand-in for the engine's UI components: images, texts and buttons keep their state; a button's
// listeners run when the host clicks it.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI{

	public class Graphic : Component{

		public Color color = Color.white;

	}

	public class Image : Graphic{}

	public class Text : Graphic{

		public string text = "";

	}

	public class Button : Component{

		public bool interactable = true;
		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public class ButtonClickedEvent{

			private List<Action> Listeners = new List<Action>();

			public void AddListener(Action call){ Listeners.Add(call); }

			public void Invoke(){ foreach(Action call in Listeners.ToArray()) call(); }

		}

	}

}
