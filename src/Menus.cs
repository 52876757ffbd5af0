using UnityEngine;
using UnityEngine.UI;
using Heyzap;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Sits on the camera beside Game: input, buttons, popups, fades, tunes from the server, the game
/// service, the store and the ads.
/// </summary>
public class Menus : MonoBehaviour{

	public GameObject PopupMenu;
	public Text PopupText;
	public Button PopupOK;
	public Button PopupYes;
	public Button PopupNo;
	public Image Fade;

	[System.NonSerialized]
	public static List<CustomTouch> Touches = new List<CustomTouch>();
	[System.NonSerialized]
	public static string PlayerName = "";
	[System.NonSerialized]
	public static bool MadePurchase;

	// Tune.php lies in the same server folder as GameOver.php (Game.ShowGameOver).
	private const string ServerFolder = "http://studio.example/System/Polybear/";

	private static Dictionary<string,string> Tunes = new Dictionary<string,string>();

	private Game TheGame;
	private string Clicked;
	private string LastButton = "";
	private System.Action<bool> PopupAnswer;

	public virtual void Awake(){

		TheGame = GetComponent(typeof(Game)) as Game;
		TheGame.InitializeTune();

		PlayerName = PlayerPrefs.GetString("PlayerName");
		MadePurchase = Saver.GetBoolean("MadePurchase");

		foreach(Button ThatButton in FindObjectsOfType(typeof(Button), true)){

			string Name = ThatButton.name;
			ThatButton.onClick.AddListener(() => Clicked = Name);

		}

		StartCoroutine(DownloadTunes());

	}

	/// <summary>
	/// The server's tunes, one Name=Value a line, replace the defaults that TuneAdd gave.
	/// </summary>
	public virtual IEnumerator DownloadTunes(){

		WWW Request = new WWW(ServerFolder + "Tune.php");
		yield return Request;

		if(!string.IsNullOrEmpty(Request.error)) yield break;

		Loc.Read(Request.text, Tunes);

	}

	/// <summary>
	/// Called first in every Game.Update: this frame's touches, then the button clicked since the
	/// last frame. Popup buttons are answered here; any other starts Game.ButtonWasPressed.
	/// </summary>
	public virtual void CheckButtons(){

		Touches.Clear();

		foreach(Touch ThatTouch in Input.touches){

			CustomTouch Custom = new CustomTouch();
			Custom.position = ThatTouch.position;
			Custom.delta = ThatTouch.deltaPosition;
			Custom.time = ThatTouch.deltaTime;
			Custom.phase = ThatTouch.phase;
			Touches.Add(Custom);

		}

		if(Clicked == null) return;

		string Name = Clicked;
		Clicked = null;

		if(Name == "PopupOK" || Name == "PopupYes" || Name == "PopupNo"){

			System.Action<bool> Answer = PopupAnswer;
			PopupAnswer = null;
			PopupMenu.SetActive(false);
			if(Answer != null && Name != "PopupOK") Answer(Name == "PopupYes");

		}else{

			LastButton = Name;
			TheGame.StartCoroutine(TheGame.ButtonWasPressed(Name));

		}

	}

	public virtual bool Began(CustomTouch ThatTouch){

		return ThatTouch.phase == TouchPhase.Began;

	}

	public virtual bool Begins(string Prefix){

		return LastButton.StartsWith(Prefix, System.StringComparison.Ordinal);

	}

	public virtual void Login(){

		Social.localUser.Authenticate(Success => {

			if(!Success) return;

			PlayerName = Social.localUser.userName;
			Saver.Set("PlayerName",PlayerName);
			Saver.Save();

		});

	}

	/// <summary>
	/// A message with an OK button; the box is sized to the number of lines.
	/// </summary>
	public virtual void Popup(string Message, int Lines){

		PopupAnswer = null;
		ShowPopup(Message, Lines, false);

	}

	/// <summary>
	/// A question with Yes and No buttons; the answer goes to the callback.
	/// </summary>
	public virtual void Popup(string Message, System.Action<bool> Answer){

		PopupAnswer = Answer;
		ShowPopup(Message, 2, true);

	}

	private void ShowPopup(string Message, int Lines, bool Question){

		PopupMenu.SetActive(true);
		PopupMenu.transform.localScale = new Vector3(1,Lines,1);
		PopupText.text = Message;
		PopupOK.gameObject.SetActive(!Question);
		PopupYes.gameObject.SetActive(Question);
		PopupNo.gameObject.SetActive(Question);

	}

	public virtual IEnumerator FadeAudio(AudioSource Source, float Volume, float Seconds){

		float StartVolume = Source.volume;

		for(float i=0;i<Seconds;i+=Time.deltaTime){

			Source.volume = Mathf.Lerp(StartVolume, Volume, i/Seconds);
			yield return null;

		}

		Source.volume = Volume;

	}

	/// <summary>
	/// Fades the full-screen Fade image to the colour at the given alpha.
	/// </summary>
	public virtual IEnumerator FadeColor(float Alpha, Color TargetColor, float Seconds){

		Fade.gameObject.SetActive(true);

		Color StartColor = Fade.color;
		Color EndColor = new Color(TargetColor.r, TargetColor.g, TargetColor.b, Alpha);

		for(float i=0;i<Seconds;i+=Time.deltaTime){

			Fade.color = Color.Lerp(StartColor, EndColor, i/Seconds);
			yield return null;

		}

		Fade.color = EndColor;

	}

	/// <summary>
	/// A tune as a number: the server's value, else the default from TuneAdd, else 0.
	/// </summary>
	public static float Tune(string Name){

		float Value;
		if(float.TryParse(TuneString(Name), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out Value)) return Value;
		return 0;

	}

	public static string TuneString(string Name){

		string Value;
		if(Tunes.TryGetValue(Name, out Value)) return Value;
		return "";

	}

	public static void TuneAdd(string Name, float Value){

		Tunes[Name] = Value.ToString(System.Globalization.CultureInfo.InvariantCulture);

	}

	public static void TuneAdd(string Name, string Value){

		Tunes[Name] = Value;

	}

	/// <summary>
	/// Keeps the best score under the board's name and reports it to the game service.
	/// </summary>
	public static void HighScore(string Board, int NewScore){

		if(NewScore > Saver.GetInt(Board)){

			Saver.SetInt(Board,NewScore);
			Saver.Save();

		}

		Score(Board, Saver.GetInt(Board));

	}

	public static void Score(string Board, int NewScore){

		Social.ReportScore(NewScore, Board, Success => {});

	}

	public virtual void Achievement(string ID, int Percent){

		Social.ReportProgress(ID, Percent, Success => {});

	}

	public virtual void ShowAchievements(){

		Social.ShowAchievementsUI();

	}

	public virtual void ShowLeaderboards(){

		Social.ShowLeaderboardUI();

	}

	public virtual void Purchase(string ID){

		Billing.Store.Buy(ID, Paid => {

			if(Paid){

				Purchased(ID);

			}else{

				Popup("The purchase did not go through.",1);

			}

		});

	}

	public virtual void Restore(){

		Billing.Store.Restore(Purchased);

	}

	/// <summary>
	/// A product paid or restored: a purchase was made, and the game hands it out.
	/// </summary>
	private void Purchased(string ID){

		MadePurchase = true;
		Saver.Set("MadePurchase",true);
		Saver.Save();
		TheGame.CompletePurchase(ID);

	}

	public virtual string PurchasableItemCost(string ID){

		return Billing.Store.Price(ID);

	}

	public virtual void FirstAd(){

		HeyzapAds.start();
		HZIncentivizedAd.fetch();

	}

	public virtual bool CachedVideo(){

		return HZIncentivizedAd.isAvailable();

	}

	/// <summary>
	/// Shows the rewarded video and waits for its end; a video watched to the end pays out.
	/// </summary>
	public virtual IEnumerator RunVideo(){

		bool Ended = false;
		bool Completed = false;

		HZIncentivizedAd.setDisplayListener(Watched => { Completed = Watched; Ended = true; });
		HZIncentivizedAd.show();

		while(!Ended) yield return null;

		HZIncentivizedAd.fetch();

		if(Completed) TheGame.StartCoroutine(TheGame.CompletedRewardedVideo(0));

	}

	public virtual void Rate(){

		Application.OpenURL("market://details?id=example.studio." + App.EvbebexURL);
		TheGame.RatedApp();

	}

	/// <summary>
	/// Opens the studio's page that a More button names: MoreGames opens .../games/.
	/// </summary>
	public virtual void MoreLink(string Name){

		Application.OpenURL("http://studio.example/" + App.EvbebexURL + "/" + Name.Substring("More".Length).ToLower() + "/");

	}

	public static string NEscapeURL(string Text){

		return System.Uri.EscapeDataString(Text);

	}

	public static string NUnEscapeURL(string Text){

		return System.Uri.UnescapeDataString(Text);

	}

	/// <summary>
	/// The text's MD5 as lower-case hex.
	/// </summary>
	public static string Hash(string Text){

		byte[] Bytes = System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(Text));
		return System.BitConverter.ToString(Bytes).Replace("-","").ToLower();

	}

}
