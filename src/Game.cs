using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class Game : MonoBehaviour{

	[System.NonSerialized]
	public static Menus Menu;

	public AudioSource OceanAudio;
	public AudioSource JumpAudio;
	public AudioSource SplashAudio;
	public AudioSource BingAudio;
	public AudioSource SandAudio;
	public AudioSource SplatAudio;
	public AudioSource GongAudio;
	public AudioSource TapAudio;
	public AudioSource IncrementerAudio;
	public Transform IceLight;
	public ParticleSystem OilSpurt;
	public ParticleSystem WaterSpurt;
	public ParticleSystem SnowParticles;
	public GameObject Crystal;
	public GameObject FilmReel;
	public Material LedgeMaterial;
	public Material WaterMaterial;
	public Material ShadowMaterial;
	private Transform Player;
	public GameObject BackQuad;
	[System.NonSerialized]
	public static int Score;
	private List<GameObject> Platforms;
	private bool OilJumping;
	private bool Jumping;
	private float JumpAngle;
	private float YRot;
	private Vector3 TargetPos;
	private float Sum;
	private Vector3[] Periods;
	private Vector3[] InitialPositions;
	private List<int> Types;

	private GameObject Water;

	private Vector3 TargetPlayerPosition;
	public GameObject Oil;
	private float Wiggle;
	private Vector2 Wobble;

	private bool IsMenu = true;

	public Image GameOverFade;
	public GameObject GameOverMenu;
	public Text GameOverScoreText;
	public Text GameOverBestText;
	public Text GameOverWorldRecordText;
	public Text GameOverWorldRecordName;
	public Image GameOverRate;
	public Image GameOverVideo;
	public GameObject GameOverMenuCamera;
	public GameObject GameOverGoalsMenu;
	public Image[] GameOverStrikethroughs;
	public Text[] GameOverGoals;
	public GameObject InGameMenu;
	public Image InGameReel;
	public Text InGameScore;
	public GameObject InGamePause;
	public GameObject InGameMainMenu;
	public GameObject MainMenu;
	public Text MainCurrencyAmount;
	public Text MainBest;
	public Text MainTap;
	public GameObject MoreMenu;
	public GameObject MoreMenuTitle;
	public GameObject PauseMenu;
	public GameObject PausePlay;
	public GameObject[] PauseCountdowns;
	public GameObject PlayerMenu;
	public GameObject TickerMenu;
	public Text TickerCurrency;
	public Text PlayerName;
	public Button PlayerPlay;
	public Button PlayerUnlock;
	public Text PlayerUnlockCost;
	public GameObject SettingsMenu;
	public GameObject StoreMenu;
	public GameObject StoreMenuCamera;
	public Button StoreDoubler;
	public Text StoreDoublerText;
	public Text[] StoreTotals;
	public Text StoreCost0;
	public Text StoreCost1;
	public Text StoreCost2;
	public Text StoreCostDoubler;
	public GameObject VideoCompleteMenu;
	public Image VideoCompleteCrystal;
	public Text VideoCompleteText;
	public Transform[] StoreItems;
	private Quaternion[] StoreItemRotations;

	public List<Transform> Players;
	private int PlayerVisible;
	private int PlayerChosen;
	private bool PlayerSelection;
	private float Inertia;
	public Transform PlayerCam;
	public List<string> PlayerNames;
	private float PlayerGameScale = 1.5f;

	private bool Paused;

	private float LastOffset;
	private int LastDirection = 1;

	private Vector3[] OrigVerts;
	private Mesh PlayerMesh;

	private int WaterGridSize = 12;
	private int WaterTilesZ = 4;

	private GameObject LedgeHolder;
	private int[] ScoreAchievements;
	private int[] CrackAchievements;
	private int[] TarAchievements;
	private int RunsThisSession;

	private List<Vector3[]> OrigVertsArray;
		
	private bool IsDying;
	private Vector2 DeathWiggle;
	private float JumpHeight;
	private float JumpCount;
	private int CurrencyCollectedThisGame;
	private bool CamReset;
	private int CurrencyThisGame;
	private bool GotReel;
	private List<Mesh> LedgeMeshes;
	private float LastPeriod;

	public float baseWaveSpeed = 0.02f;
	public float waveScale = 2.0f + 0.0105f;
	public float speedMultiplier = 100;
	public float strengthMultiplier = 10;
	public float baseNoiseStrength = 0.03f;

	private float[] randoms;
	private int randomIndex = 0;
	private float ACount = 0;

	private GameObject[] LinkedObjects;
	private Bounds[] LinkedObjectsBounds;
	public Mesh[] meshes;
	public List<Vector3[]> allBaseVertices;

	private bool[] MeshesVisible;

	private float PeakSpot;

	private int CracksJumped;
	private int TarsJumped;

	private float PlayerSpacing = 2;
	private int LastPlayerVisible;

	public virtual void Start (){

		Menu = GetComponent (typeof(Menus)) as Menus;
		Players = new List<Transform>();
		PlayerNames = new List<string>();
		StartCoroutine(Menu.FadeAudio(OceanAudio,1,0.5f));

		OrigVertsArray = new List<Vector3[]>();

		// Characters are scene objects named "0" to "98". OrigVertsArray stays aligned with
		// Players only if every character has a child on layer 12. ChoosePlayer and PlayerSelect
		// index both lists with the same number.
		for(int i=0;i<99;i++){

			if(GameObject.Find(i.ToString()) != null){

				Transform Character = GameObject.Find(i.ToString()).transform;
				Players.Add(Character);
				PlayerNames.Add(Loc.L("Player" + i.ToString()).ToUpper());

				foreach(Transform child in Character){

					if(child.gameObject.layer == 12){
						
						OrigVertsArray.Add(((MeshFilter)child.gameObject.renderer.GetComponent(typeof(MeshFilter))).mesh.vertices);

						break;
					}
				}
			}
		}

		StoreItemRotations = new Quaternion[StoreItems.Length];

		for(int q=0;q<StoreItemRotations.Length;q++){
			StoreItemRotations[q] = StoreItems[q].rotation;
		}

		ScoreAchievements = new int[6];
		ScoreAchievements[0] = 5;
		ScoreAchievements[1] = 10;
		ScoreAchievements[2] = 15;
		ScoreAchievements[3] = 20;
		ScoreAchievements[4] = 25;
		ScoreAchievements[5] = 30;

		CrackAchievements = new int[5];
		CrackAchievements[0] = 2;
		CrackAchievements[1] = 4;
		CrackAchievements[2] = 6;
		CrackAchievements[3] = 8;
		CrackAchievements[4] = 10;

		TarAchievements = new int[5];
		TarAchievements[0] = 2;
		TarAchievements[1] = 4;
		TarAchievements[2] = 6;
		TarAchievements[3] = 8;
		TarAchievements[4] = 10;

		Platforms = new List<GameObject>();
		Types = new List<int>();

		LedgeHolder = new GameObject("LedgeHolder");
		
		GenerateLedges();

		ChoosePlayer(Saver.GetInt("ChosenPlayer"));

		Water = new GameObject("Water");

		Vector3 TempWater = Water.transform.position;
		TempWater.z += 21;
		Water.transform.position = TempWater;

		Water.transform.localScale = Vector3.one * 7f;

		// Builds 4 rows of 90 water tiles. Each tile is 12 x 12 cells of two triangles, with 6
		// unshared vertices per cell (864 vertices) and triangle indices 0..n-1. Unshared vertices
		// give each triangle its own flat normal.
		for(int q=0;q<WaterTilesZ;q++){

			for(int i=0;i<90;i++){

				GameObject WaterTile = new GameObject("Water" + i.ToString() + "," + q.ToString());
				WaterTile.transform.SetParent(Water.transform);

				var mesh = new Mesh();
				WaterTile.AddComponent (typeof(MeshFilter));
				WaterTile.AddComponent (typeof(MeshRenderer));

				Vector3[] TileVertices = new Vector3[WaterGridSize*WaterGridSize*6];

				for (int x = 0; x < WaterGridSize; x++) for (int z = 0; z < WaterGridSize; z++) {
					TileVertices[(x * WaterGridSize + z) * 6] = new Vector3(x + i*WaterGridSize, 0, z + q*WaterGridSize + 1);
					TileVertices[(x * WaterGridSize + z) * 6 + 1] = new Vector3(x + i*WaterGridSize + 1, 0, z + q*WaterGridSize + 1);
					TileVertices[(x * WaterGridSize + z) * 6 + 2] = new Vector3(x + i*WaterGridSize + 1, 0, z + q*WaterGridSize);
					TileVertices[(x * WaterGridSize + z) * 6 + 3] = new Vector3(x + i*WaterGridSize, 0, z + q*WaterGridSize + 1);
					TileVertices[(x * WaterGridSize + z) * 6 + 4] = new Vector3(x + i*WaterGridSize + 1, 0, z + q*WaterGridSize);
					TileVertices[(x * WaterGridSize + z) * 6 + 5] = new Vector3(x + i*WaterGridSize, 0, z + q*WaterGridSize);
				}

				int[] TileTriangles = new int[TileVertices.Length];

				for(int c=0;c<TileVertices.Length;c++) TileTriangles[c] = c;

				mesh.vertices = TileVertices;
				mesh.triangles = TileTriangles;
				mesh.uv = new Vector2[mesh.vertices.Length];
				mesh.RecalculateNormals();
				mesh.RecalculateBounds();

				((MeshFilter)WaterTile.GetComponent (typeof(MeshFilter))).mesh = mesh;
				WaterTile.renderer.material = WaterMaterial;

				WaterTile.layer = 8;

			}

		}

		randoms = new float[100000];
		for(int i=0;i<randoms.Length;i++) randoms[i] = Random.value;

		waveScale = 3; //water

		MeshFilter[] Filters = new MeshFilter[Water.transform.childCount];
		LinkedObjects = new GameObject[Water.transform.childCount];

		LinkedObjectsBounds = new Bounds[LinkedObjects.Length];

		int qq = 0;

		foreach(Transform child in Water.transform){

			Filters[qq] = (MeshFilter)child.gameObject.GetComponent(typeof(MeshFilter));
			LinkedObjects[qq] = child.gameObject;
			qq++;
		}

		meshes = new Mesh[Filters.Length];
		for(int i=0;i<meshes.Length;i++) meshes[i] = Filters[i].mesh;

		MeshesVisible = new bool[meshes.Length]; //water

		CheckMeshVisibility();

		allBaseVertices = new List<Vector3[]>(meshes.Length);

		for (var i = 0; i < meshes.Length; i++) allBaseVertices.Add(meshes[i].vertices);

		// The water is shifted only after its base vertices are captured. The vertices stay in
		// local space, and WaterHeightAtPosition subtracts this position.
		Vector3 TempWater2 = Water.transform.position;
		TempWater2.x = Water.transform.position.x -10;
		Water.transform.position = TempWater2;

		if(Saver.GetBoolean("MuteIt")){ AudioListener.volume = 0;}else{AudioListener.volume = 1;}

		StartCoroutine(StartStuff());

		MainTap.gameObject.SetActive(false);

		// The tap hint is shown only to players with no high score yet.
		if(Saver.GetInt("highScore") == 0) StartCoroutine("TapIndicator");

		Menu.FirstAd();

		if(!Saver.GetBoolean("LaunchedBefore")){
			Saver.SetInt("PlayerAchievement",1);
			Saver.Set("LaunchedBefore",true);
		}

		// Bounds are captured once here and used for culling in FixedUpdate from then on.
		for(int i=0;i<LinkedObjects.Length;i++) LinkedObjectsBounds[i] = LinkedObjects[i].renderer.bounds;

		// Adding zero only refreshes the currency labels.
		AddCurrency(0);

	}
		
	public virtual IEnumerator StartStuff(){

		yield return StartCoroutine(NewLife());
		ReturnToMain();

	}

	public virtual void Update(){

		Menu.CheckButtons();

#if UNITY_EDITOR
		if(Input.GetKeyDown("a")) StartCoroutine(CompletedRewardedVideo(0));
#endif

		if(Paused) return;

		if(IsMenu){

			Wobble.x += Time.deltaTime;
			Wobble.y += Time.deltaTime * 0.8f;

			transform.position = new Vector3(20,6.59f,9);

			if(!PlayerSelection) transform.LookAt(new Vector3(Player.position.x-2,transform.position.y-3.3f + Mathf.Cos(Wobble.y)*0.2f,Player.position.z + Mathf.Sin(Wobble.x)*0.2f));
			
			WaterMaterial.color = new Color(WaterMaterial.color.r,WaterMaterial.color.g,WaterMaterial.color.b,0.75f);

			IceLight.transform.eulerAngles = new Vector3(57,307,214);
			IceLight.light.intensity = 0.58f;

			camera.fieldOfView = 59;

			for(int i=1;i<Platforms.Count;i++) Platforms[i].SetActive(false);

		}else{
			
			camera.fieldOfView = 54f;
			transform.position = new Vector3(Mathf.Lerp(transform.position.x,Player.position.x-5,Time.deltaTime * 4),transform.position.y,transform.position.z);
			transform.position = new Vector3(transform.position.x,Mathf.Lerp(transform.position.y,14.2f,Time.deltaTime * 4),transform.position.z);
			transform.position = new Vector3(transform.position.x,transform.position.y,Mathf.Lerp(transform.position.z,Player.position.z-5,Time.deltaTime * 4));

			Quaternion StartingRot = transform.rotation;
			// Aims at a point between the player and the next floe. LookAt is used only to compute
			// the target rotation, which is then restored and slerped toward for smoothing.
			Vector3 TargetRotation = (Platforms[Score+1].transform.position + Player.position)/2 + new Vector3(0,0.5f,-1);
			transform.LookAt(new Vector3(TargetRotation.x,0.75f,TargetRotation.z));
			Quaternion TargetRotPlease = transform.rotation;

			transform.rotation = StartingRot;
			transform.rotation = Quaternion.Slerp(StartingRot, TargetRotPlease, Time.deltaTime * 6);

			WaterMaterial.color = new Color(WaterMaterial.color.r,WaterMaterial.color.g,WaterMaterial.color.b,0.5f);

			IceLight.transform.eulerAngles = new Vector3(52,56,217);
			IceLight.light.intensity = 0.58f;

			for(int i=1;i<Platforms.Count;i++) Platforms[i].SetActive(true);

		}

		// The starting floe settles 0.4 above the water under the player.
		Platforms[0].transform.position = new Vector3(Platforms[0].transform.position.x, Mathf.Lerp(Platforms[0].transform.position.y, WaterHeightAtPosition(Player.position) + 0.4f,Time.deltaTime * 2),Platforms[0].transform.position.z);

		Sum += Time.deltaTime * 5;
		// Only floes within 9 of the current score are animated each frame.
		for(int i=0;i<Platforms.Count;i++) if(i < Score+10 && i > Score-10){

			float ThatMultiplier = 1;
			if(i == 0) ThatMultiplier = 0.3f;

			Platforms[i].transform.position = new Vector3(InitialPositions[i].x + Mathf.Cos(Sum * Periods[i].x * 0.3f * ThatMultiplier) * 0.3f,Platforms[i].transform.position.y, Platforms[i].transform.position.z);
			Platforms[i].transform.position = new Vector3(Platforms[i].transform.position.x, Platforms[i].transform.position.y, InitialPositions[i].z + Mathf.Cos(Sum * Periods[i].z * 0.3f * ThatMultiplier + Periods[i].z * 125) * 0.3f);

			// Only bobbing floes still ahead of or under the player follow the water height. The
			// first child with neither a crystal nor a reel layer decides: the position update
			// runs only if that child sits at the origin.
			if(Types[i] == 1 && i >= Score) foreach(Transform child in Platforms[i].transform){
					if(child.gameObject.layer != 11 && child.gameObject.layer != 13){
						if(child.transform.localPosition == Vector3.zero){
							Platforms[i].transform.position = new Vector3(Platforms[i].transform.position.x,Mathf.Lerp(
								Platforms[i].transform.position.y, WaterHeightAtPosition(
									Platforms[i].transform.position) + Mathf.Sin(Sum * Periods[i].y)*1.5f + 0.3f,Time.deltaTime * 6),
								Platforms[i].transform.position.z);
					}
					break;
				}
			}

		}

		// Deforms the character mesh from its rest vertices every frame. The offset along Z grows
		// with the sine of each vertex's height and with JumpAngle.
		Vector3[] newVerts = new Vector3[OrigVerts.Length];
		Wiggle += Time.deltaTime * 0.4f;

		if(!IsDying){
			for(int ii=0;ii<newVerts.Length;ii++) newVerts[ii] = OrigVerts[ii] + new Vector3(
				0, 0, Mathf.Sin(Wiggle * 180 * Mathf.Deg2Rad) * Mathf.Sin(OrigVerts[ii].y)) * 0.1f + new Vector3(0,0,JumpAngle * Mathf.Sin(JumpCount + OrigVerts[ii].y) * 1.5f);
		}else{
			for(int ii=0;ii<newVerts.Length;ii++) newVerts[ii] = OrigVerts[ii] + new Vector3(
				0, 0, Mathf.Sin(Wiggle * 180 * Mathf.Deg2Rad) * Mathf.Sin(OrigVerts[ii].y)) * 0.15f + new Vector3(0,0,0.4f * Mathf.Sin(JumpAngle * 2 + OrigVerts[ii].y));
		}

		PlayerMesh.vertices = newVerts;

		if(Score > 1){

			// Only non-bobbing floes sink while the player stands on them. Type 1 floes instead
			// follow the water height in the loop above.
			if(Types[Score] != 1 && !Jumping){ //depending on the type

				// Sink speed grows linearly with score. With the default tune of 20 and cap of 90,
				// the clamp gives 0.05*20 = 1, so at score 10 the speed is 1 + 10*1 = 11.
				float SinkSpeed = 1 + Score * Mathf.Clamp(0.05f * Menus.Tune("TuneNewSinkRateIncrease"), 0, Menus.Tune("TuneNewSinkRateCap"));

				float FirstSpeed = SinkSpeed;
				// Cracked floes (type 3) drop at a fixed speed of 20. Shrinking below still uses
				// the score-based FirstSpeed.
				if(Types[Score] == 3) SinkSpeed = 20;
	
				Platforms[Score].transform.Translate (new Vector3 (0, -1*Time.deltaTime*0.2f*SinkSpeed, 0));
				
				float ThatScale = Platforms[Score].transform.localScale.x - 0.05f * FirstSpeed * Time.deltaTime;
	
				Platforms[Score].transform.localScale = Vector3.one * ThatScale;

			}
		}

		// A zero target is treated as unset, so the first frame snaps to the next floe instead of
		// lerping from the origin.
		if(TargetPos == Vector3.zero) TargetPos = Platforms[Score+1].transform.position;
		TargetPos = Vector3.Lerp(TargetPos, Platforms[Score+1].transform.position,Time.deltaTime*3);
		if(!IsMenu) Player.transform.LookAt(new Vector3(TargetPos.x,Player.position.y + JumpAngle*2,TargetPos.z));

		bool Touched = false;

		foreach(CustomTouch touch in Menus.Touches){

			Touched = true;

			if(PlayerSelection){
				
				if(touch.time != 0){
				
					PlayerCam.position = new Vector3(PlayerCam.position.x,
					                                 PlayerCam.position.y,
					                                 PlayerCam.position.z - touch.delta.x * Time.deltaTime/touch.time/Settings.DPI * 3);
					Inertia -= touch.delta.x*Time.deltaTime/touch.time/Settings.DPI;
				}
				
			}else{

				// While a jump, a hop in place or death is in progress, taps are ignored, except
				// that an OilJump does not set Jumping, so a tap during it goes through.
				if(Menu.Began(touch) && !Jumping && !IsDying){

					if(IsMenu){

						// A run cannot start without a player name; Menu.Login is called instead.
						if(Menus.PlayerName == string.Empty){
							Menu.Login();
						}else{
							IsMenu = false;
							InGameMenu.SetActive(true);
							MainMenu.SetActive(false);
							TickerMenu.SetActive(true);
							InGameMainMenu.SetActive(true);
							InGamePause.SetActive(false);
							GongAudio.Play();
							RunsThisSession += 1;
							if(Settings.Language == "English" && Saver.GetBoolean("PlayedBefore") == false) Menu.Popup("Tap to jump from one ice floe to the next",1);
						}

					}else{

						if(Score == 0){
							InGameMainMenu.SetActive(false);
							InGamePause.SetActive(true);
						}

						if(Types[Score] == 2 && !OilJumping){

							StopCoroutine("OilJump");
							StartCoroutine("OilJump");

						}else{

							StopCoroutine("OilJump");
							StartCoroutine(Jump());

						}

					}

				}

			}

		}

		Inertia = Mathf.Lerp(Inertia,0,Time.deltaTime * 3);

		if(!Touched){

			PlayerCam.position = new Vector3(PlayerCam.position.x,
			                                 PlayerCam.position.y,
			                                 PlayerCam.position.z + Inertia*Time.deltaTime*18);

			// Once the swipe momentum drops below 0.2, the camera eases to the nearest multiple of
			// PlayerSpacing, so it rests centred on one character.
			if(Mathf.Abs(Inertia) < 0.2f){
				
				PlayerCam.position = new Vector3(PlayerCam.position.x,
				                                 PlayerCam.position.y,
				                                 Mathf.Lerp(PlayerCam.position.z, Mathf.Round(PlayerCam.position.z/PlayerSpacing)*PlayerSpacing,Time.deltaTime*10));
				
			}

		}

		// Keeps the selection camera between the first character and the last one at Z =
		// (Count-1)*2 + 1.
		PlayerCam.position = new Vector3(PlayerCam.position.x,
		                                 PlayerCam.position.y,
		                                 Mathf.Clamp(PlayerCam.position.z,0,Players.Count * PlayerSpacing-1));

		// The shadow fades as the player rises. At the top of a jump (height 2, angle 1) the alpha
		// works out to 0.6 - 1.0, below zero.
		ShadowMaterial.color = new Color(ShadowMaterial.color.r,ShadowMaterial.color.g,ShadowMaterial.color.b,0.6f - (JumpHeight + JumpAngle*2) * 0.25f);
	
	}

	public virtual void LateUpdate(){

		if(Paused) return;

		if(!PlayerSelection){
			if(!Jumping) TargetPlayerPosition = Platforms[Score].transform.position;
			Player.position = new Vector3(TargetPlayerPosition.x + DeathWiggle.x,JumpHeight + TargetPlayerPosition.y + 0.05f,TargetPlayerPosition.z + DeathWiggle.y);
		}

		// Death is checked only while standing still, after LateUpdate has placed the player. A
		// floe that has sunk or shrunk until its surface is below the water surface kills the
		// player. Score 0, the starting floe, is exempt.
		if(Score > 0 && !Jumping && !OilJumping && !IsDying) if(Player.position.y < WaterHeightAtPosition(Player.position)) StartCoroutine("Die");

		if(CamReset){

			CamReset = false;

			transform.position = new Vector3(Player.position.x-5,transform.position.y,transform.position.z);
			transform.position = new Vector3(transform.position.x,transform.position.y,Player.position.z-5);
			transform.position = new Vector3(transform.position.x,14.2f,transform.position.z);

		}
	
	}

	/// <summary>
	/// Shows only the chosen character, places it on the starting floe and saves the choice. The
	/// starting floe must already exist.
	/// </summary>
	public virtual void ChoosePlayer(int Index){

		PlayerChosen = Index;

		for(int i=0;i<Players.Count;i++){
		
			if(i != PlayerChosen){

				Players[i].gameObject.SetActive(false);

			}else{

				Players[i].gameObject.SetActive(true);

			}
		
		}
	
		Player = Players[PlayerChosen];
		Player.position = Platforms[0].transform.position + new Vector3(0.1f,0,0);
		Player.transform.eulerAngles = new Vector3(0,70,0);
		Player.transform.localScale = Vector3.one * PlayerGameScale;

		foreach(Transform child in Player.transform){

			if(child.gameObject.layer == 12){
			
				PlayerMesh = ((MeshFilter)child.gameObject.renderer.GetComponent(typeof(MeshFilter))).mesh;
				break;

			}
		
		}

		OrigVerts = OrigVertsArray[PlayerChosen];

		Saver.SetInt("ChosenPlayer",Index);
		Saver.Save();

	}

	/// <summary>
	/// Must be started by name: NewLife stops it with StopCoroutine("Die"). The 200-second loop
	/// otherwise keeps the sinking wiggle going through the game-over screen.
	/// </summary>
	public virtual IEnumerator Die(){

		IsDying = true;
		
		StartCoroutine(MeltLedge(Platforms[Score],Score,true));

		InGamePause.SetActive(false);
		
		SplashAudio.pitch = Random.Range(0.9f,1.3f);
		SplashAudio.Play();
		
		Menus.HighScore("highScore",Score);
		Menus.HighScore("playerscore" + Saver.GetInt("ChosenPlayer").ToString(),Score);

		StopCoroutine("Squish");
		StartCoroutine("Squish",true);

		float TheStart = JumpAngle;
		float Counter = 0;

		Vector2 Rand = new Vector2(Random.Range(0.5f,1),Random.Range(0.5f,1));
		if(Random.value < 0.5f) Rand.x *= -1;
		if(Random.value < 0.5f) Rand.y *= -1;

		WaterSpurt.Clear();
		WaterSpurt.transform.position = Player.position;

		WaterSpurt.transform.position = new Vector3(WaterSpurt.transform.position.x, 0, WaterSpurt.transform.position.z);

		WaterSpurt.Play();

		bool StartedNewLife = false;

		float Count = 0;

		while(Count < 200){

			Counter += Time.deltaTime*2;

			DeathWiggle.x = Mathf.Sin(Counter*Rand.x) * 0.5f;
			DeathWiggle.y = Mathf.Sin(Counter*Rand.y) * 0.5f;

			// JumpAngle is driven toward 500 and feeds the sin-based vertex wiggle in Update,
			// giving the sinking body a fast wobble.
			JumpAngle = Mathf.Lerp(TheStart, 500, Count/200);

			// The game-over screen opens about 0.5 s in, when Counter, which grows at twice
			// deltaTime, passes 1.
			if(!StartedNewLife && Counter > 1f){
			
				StartedNewLife = true;
				StartCoroutine(ShowGameOver());
			
			}

			yield return null;

			Count += Time.deltaTime;

		}

	}

	public virtual IEnumerator BobLedge(int Index,bool FullJump){

		float StartingPos = Platforms[Index].transform.position.y;

		if(Types[Index] != 1){

			if(FullJump){

				float Count = 0;

				while(Count < 0.5f){

					while(Paused) yield return null;

					Platforms[Index].transform.position = new Vector3(Platforms[Index].transform.position.x,
					                                                  StartingPos - Mathf.Sin(Count * 180 * Mathf.Deg2Rad) * 0.9f,
					                                                  Platforms[Index].transform.position.z);
					
					yield return null;
					Count += Time.deltaTime*1.5f;
					
				}

			}else{

				float Count = 0;

				while(Count < 1){

					while(Paused) yield return null;
					
					Platforms[Index].transform.position = new Vector3(Platforms[Index].transform.position.x,
					                                                  InitialPositions[Index].y - Mathf.Sin(Count * 180 * Mathf.Deg2Rad) * 0.4f,
					                                                  Platforms[Index].transform.position.z);

					yield return null;
					Count += Time.deltaTime*3;

				}

			}
		}

		if(FullJump) StartCoroutine(MeltLedge(Platforms[Index], Index,false));

	}

	public virtual IEnumerator BobLedgeOil(int Index){

		float StartingDiff = InitialPositions[Index].y - Platforms[Index].transform.position.y;

		if(Types[Index] != 1){

			float Count = 0;
			
			while(Count < 1f){
				
				while(Paused) yield return null;

				
				Platforms[Index].transform.position = new Vector3(Platforms[Index].transform.position.x,
				                                                  StartingDiff * (1 - Count) + InitialPositions[Index].y - Mathf.Sin(Count * 180 * Mathf.Deg2Rad) * 0.4f,
				                                                  Platforms[Index].transform.position.z);
				
				yield return null;
				Count += Time.deltaTime*3;
				
			}
		}

	}

	/// <summary>
	/// A tap on a tar floe (type 2) only hops in place: the score does not change. Update sends the
	/// next tap that arrives while OilJumping is set into Jump, so leaving a tar floe takes two
	/// taps timed within one hop.
	/// </summary>
	public virtual IEnumerator OilJump(){

		OilJumping = true;

		float InitialHeight = TargetPlayerPosition.y;
		SplatAudio.pitch = Random.Range(0.9f,1.3f);
		SplatAudio.Play();

		StopCoroutine("Squish");
		StartCoroutine("Squish",false);
		StopCoroutine("BobLedgeOil");
		// Started by name so Jump can stop it with StopCoroutine("BobLedgeOil").
		StartCoroutine("BobLedgeOil",Score);

		OilSpurt.Clear();
		OilSpurt.transform.position = Player.position;
		OilSpurt.Play();


		float Count = 0;

		while(Count < 1){

			while(Paused) yield return null;

			JumpHeight = Mathf.Sin(Count * 180 * Mathf.Deg2Rad) * 1.5f;
			// Eases the player's rest height onto the floe's current height, since the floe is
			// moving under the player.
			TargetPlayerPosition.y = Mathf.Lerp(InitialHeight, Platforms[Score].transform.position.y,Count);
			yield return null;
			// A hop lasts about 0.25 s (Count rises by 4 per second).
			Count += Time.deltaTime*4;

		}

		JumpHeight = 0;
		OilJumping = false;

		JumpAngle = 0;

	}

	/// <summary>
	/// Score is incremented before the flight, so Platforms[Score] is the destination floe
	/// throughout the loop below.
	/// </summary>
	public virtual IEnumerator Jump(){

		StopCoroutine("BobLedgeOil");
		// Dips the floe being left. With FullJump set, it then starts MeltLedge on it, so each
		// floe the player leaves breaks up.
		StartCoroutine(BobLedge(Score, true));

		JumpAudio.pitch = Random.Range(0.9f,1.3f);
		JumpAudio.Play();

		OilJumping = false;
		Jumping = true;

		Score += 1;
		InGameScore.text = Score.ToString();

		Vector3 Starting = Player.position;
		
		StopCoroutine("Squish");
		StartCoroutine("Squish",true);

		Vector3 TargetPosition = Starting;

		Vector3 InitialPosition = TargetPlayerPosition;

		bool GotCrystal = false;
		float Count = 0;

		while(Count < 1){

			while(Paused) yield return null;

			TargetPosition = Vector3.Lerp(Starting,Platforms[Score].transform.position + new Vector3(0.1f,0,0),Count);
			Player.position = new Vector3(TargetPosition.x,Player.position.y,Player.position.z);
			Player.position = new Vector3(Player.position.x,Player.position.y,TargetPosition.z);

			JumpHeight = Mathf.Sin(Count*180 * Mathf.Deg2Rad)*2f;
			JumpAngle = Mathf.Sin(Count*180* Mathf.Deg2Rad);
			TargetPlayerPosition = Vector3.Lerp(InitialPosition, Platforms[Score].transform.position, Count);

			// Pickups are collected once, halfway through the flight, from the destination floe.
			// Only the first crystal or reel found is taken.
			if(Count > 0.5f && !GotCrystal){

				GotCrystal = true;

				foreach(Transform Child in Platforms[Score].transform){
				
					if(Child.gameObject.layer == 11){
					
						StartCoroutine(CollectCrystal(Child.gameObject));
						CurrencyThisGame += 1;
						break;

					}

					if(Child.gameObject.layer == 13){

						StartCoroutine(CollectCrystal(Child.gameObject));
						// Records when a reel was taken. GenerateLedges compares this against
						// TimeBetweenVideos before placing another one.
						Saver.Set("LastVideo",System.DateTime.Now.ToString());
						Saver.Save();
						GotReel = true;
						break;

					}
				
				}

			} //crystal

			JumpCount = Count; //offset siny wiggle

			yield return null;
			// The flight takes about 0.33 s (Count rises by 3 per second).
			Count += Time.deltaTime*3;

		}

		StopCoroutine("Squish");
		StartCoroutine("Squish",false);

		// The landing sound plays only if the player did not die during the flight.
		if(!IsDying) if(Types[Score] != 2){

			SandAudio.pitch = Random.Range(0.9f,1.3f);
			SandAudio.Play();

		}else{

			SplatAudio.pitch = Random.Range(0.9f,1.3f);
			SplatAudio.Play();

		}

		JumpHeight = 0;
		Jumping = false;
		
		JumpAngle = 0;

		// These per-game counters feed the crack and tar goals in ShowGameOver.
		if(Types[Score] == 2) TarsJumped++;
		else if(Types[Score] == 3) CracksJumped++;

		if(Types[Score] == 2){

			OilSpurt.Clear();
			OilSpurt.transform.position = Player.position;
			OilSpurt.Play();

		}

		StartCoroutine(BobLedge(Score,false));

		if(Types[Score] == 3){

			StopCoroutine("DriftLedge");
			StartCoroutine("DriftLedge",Platforms[Score]);

		}

		if(Settings.Language == "English" && Saver.GetBoolean("PlayedBefore") == false){
			
			Menu.Popup("Time your jumps to stay above the water. If you stand on an ice floe below sea level, it will break away.",2);
			
			Saver.Set("PlayedBefore",true);
			Saver.Save();

		}

	}

	public virtual IEnumerator CollectCrystal(GameObject Obj){

		bool IsReel = false;

		BingAudio.Play();

		if(Obj.layer == 13) IsReel = true;

		Vector2 Destination = new Vector2(0,camera.pixelHeight);
		Vector3 StartingPoint = Obj.transform.position;

		float DistAway = Vector3.Distance(Obj.transform.position, transform.position);

		float Count = 0;

		while(Count < 1){

			while(Paused) yield return null;

			Obj.transform.position = Vector3.Lerp(StartingPoint, camera.ScreenToWorldPoint(new Vector3(Destination.x,Destination.y,DistAway)), Count);

			yield return null;
			Count += Time.deltaTime*4;

		}

		if(Obj != null) Obj.SetActive(false);

		if(IsReel){

			InGameReel.color = new Color(InGameReel.color.r,InGameReel.color.g,InGameReel.color.b,1);

		}else{

			if(Saver.GetBoolean("Doubler")){

				CurrencyCollectedThisGame += 2;
				AddCurrency(2);

			}else{

				CurrencyCollectedThisGame += 1;
				AddCurrency(1);

			}

		}
		
	}

	/// <summary>
	/// Drifts the pieces of a cracked floe outward at one tenth of the melt speed. Like MeltLedge,
	/// it ends only when piece 0 is destroyed, so it is restarted by name and stopped before each
	/// new cracked landing.
	/// </summary>
	public virtual IEnumerator DriftLedge(GameObject TargetPlatform){

		Transform[] Childs = new Transform[TargetPlatform.transform.childCount];
		float[] Directions = new float[Childs.Length];
		float[] Turnings = new float[Childs.Length];

		foreach(Transform Child in TargetPlatform.transform){

			int NameNumber = 0;
			
			if(int.TryParse(Child.name, out NameNumber)){

					Childs[NameNumber] = Child;

			}

			if(Child.gameObject.layer == 10){
				
				StartCoroutine(ScaleOil(Child));
				
			}

		}

		//determine directions randomly
		
		for(int i=0;i<Directions.Length;i++){
			
			Directions[i] = Random.Range(0.5f,1);
			Turnings[i] = Random.Range(0.5f,1);
			
			if(Random.value < 0.5f) Turnings[i] *= -1;
			
		}
		
		while(Childs[0] != null){

			while(Paused) yield return null;

			for(int i=0;i<Childs.Length;i++) if(Childs[i] != null){

				float Degrees = i * (360.0f/Childs.Length);

				Childs[i].transform.Translate(new Vector3(-Mathf.Sin(Mathf.Deg2Rad * Degrees),0,-Mathf.Cos(Mathf.Deg2Rad * Degrees)) * Time.deltaTime * 2 * Directions[i] * 0.1f);
				Childs[i].transform.Rotate(new Vector3(0,Turnings[i] * Time.deltaTime * 2,0));

			}

			yield return null;
		}
	
	}

	/// <summary>
	/// Breaks a floe apart. Pieces are found by their numeric child names "0" to "5", given in
	/// GenerateLedges. Crystal, reel and oil children have other names and leave their slots null.
	/// The loop runs until piece 0 is destroyed, which happens when GenerateLedges destroys the
	/// floe, so this coroutine lasts until the next layout.
	/// </summary>
	public virtual IEnumerator MeltLedge(GameObject TargetPlatform, int Index, bool IsDeath){

		Transform[] Childs = new Transform[TargetPlatform.transform.childCount];
		float[] Directions = new float[Childs.Length];
		float[] Turnings = new float[Childs.Length];

		foreach(Transform Child in TargetPlatform.transform){

			int NameNumber = 0;
			
			if(int.TryParse(Child.name, out NameNumber)){

					// The array length is the full child count, so an extra child (crystal or oil)
					// adds a null slot. That slot also widens the angle step used to spread the
					// pieces.
					Childs[NameNumber] = Child;

			}

			if(Child.gameObject.layer == 10){
				
				StartCoroutine(ScaleOil(Child));
				
			}

		}

		//determine directions randomly

		for(int i=0;i<Directions.Length;i++){

			Directions[i] = Random.Range(0.5f,1);
			Turnings[i] = Random.Range(0.5f,1);

			if(Random.value < 0.5f) Turnings[i] *= -1;

		}

		float Timer = 0;
		float MeltMultiplier;

		float Scale = TargetPlatform.transform.localScale.x;

		while(Childs[0] != null){

			while(Paused) yield return null;

			Timer += Time.deltaTime;
			// Motion slows over 4.5 s, from full speed down to a floor of 10%. Example: Timer 2
			// gives 1 - 0.4 = 0.6.
			MeltMultiplier = Mathf.Clamp(1 - Timer * 0.2f, 0.1f, 1);

			if(Types[Index] == 3 || IsDeath){

				for(int i=0;i<Childs.Length;i++) if(Childs[i] != null){
		
					float Degrees = i * (360.0f/Childs.Length);
		
					Childs[i].transform.Translate(new Vector3(-Mathf.Sin(Mathf.Deg2Rad * Degrees),0,-Mathf.Cos(Mathf.Deg2Rad * Degrees)) * Time.deltaTime * 2 * Directions[i] * MeltMultiplier);
					Childs[i].transform.Rotate(new Vector3(0,Turnings[i] * Time.deltaTime * 20,0));
					// Each piece shrinks at its own random rate. Directions of 0.5 to 1 make a
					// piece vanish after 3.3 to 6.7 s.
					Childs[i].transform.localScale = Vector3.Lerp(Vector3.one,Vector3.zero,Timer * Directions[i] * 0.3f);
		
				}

				if(TargetPlatform != null) if(!IsDeath) {

					TargetPlatform.transform.Translate(new Vector3(2,0,0) * Time.deltaTime * MeltMultiplier, Space.World);
					TargetPlatform.transform.Translate(new Vector3(0,-2,0) * Time.deltaTime * MeltMultiplier, Space.World);

				}else{

					TargetPlatform.transform.Translate(new Vector3(0,-7,0) * Time.deltaTime * MeltMultiplier, Space.World);

				}

			}else{

				if(TargetPlatform != null){ 

					if(!IsDeath) {
						
						TargetPlatform.transform.Translate(new Vector3(2,0,0) * Time.deltaTime * MeltMultiplier, Space.World);
						TargetPlatform.transform.Translate(new Vector3(0,-2,0) * Time.deltaTime * MeltMultiplier, Space.World);

					}else{

						TargetPlatform.transform.Translate(new Vector3(0,-7,0) * Time.deltaTime * MeltMultiplier, Space.World);

					}

					// The whole floe reaches zero scale after about 3.3 s, since 1 / 0.3 = 3.33.
					TargetPlatform.transform.localScale = Vector3.Lerp(Vector3.one * Scale,Vector3.zero,Timer*1*0.3f);

				}

			}

			yield return null;
		}

	}

	public virtual IEnumerator ScaleOil(Transform Oil){
	
		float StartingScale = Oil.localScale.x;

		float SuperTimer = 0;

		while(SuperTimer < 1){

			while(Paused) yield return null;

			if(Oil == null){
				break;
			}

			float TheScale = Mathf.Lerp(StartingScale,0,SuperTimer);
			Oil.localScale = Vector3.one * TheScale;
			Oil.transform.Translate (new Vector3 (0, -0.1f*Time.deltaTime, 0));
			yield return null;
			SuperTimer += Time.deltaTime*1;
		}

		if(Oil != null) Oil.localScale = Vector3.zero;

	}

	/// <summary>
	/// Started by name, so each new Squish stops the previous one. It always ends by restoring the
	/// Y and Z scale to PlayerGameScale; X is never touched.
	/// </summary>
	public virtual IEnumerator Squish(bool StretchZ){

		// Whether this is the death variant is captured at start, so dying mid-squish does not
		// change its shape.
		bool IsDeath = IsDying;
		float PlayerMultiplier = PlayerGameScale;

		float PlayerSpeed = 3.1f;
		if(IsDeath) PlayerSpeed = 4;

		float Timer = 0;

		while(Timer < 1){

			while(Paused) yield return null;

			if(StretchZ){
	
				if(IsDeath){
					
					Player.localScale = new Vector3(
						Player.localScale.x,
						PlayerMultiplier * 1 + Mathf.Sin(Timer * 180 * Mathf.Deg2Rad) * 0.4f,
						PlayerMultiplier * 1 - Mathf.Sin(Timer * 180 * Mathf.Deg2Rad) * 0.3f);
					
				}else{
					
					Player.localScale = new Vector3(
						Player.localScale.x,
						PlayerMultiplier * 1 - Mathf.Sin(Timer * 180 * Mathf.Deg2Rad) * 0.7f,
						PlayerMultiplier * 1 + Mathf.Sin(Timer * 180 * Mathf.Deg2Rad) * 0.6f);
					
				}
	
			}else{
	
				Player.localScale = new Vector3(
					Player.localScale.x,
					PlayerMultiplier * 1 - Mathf.Sin(Timer * 180 * Mathf.Deg2Rad) * 0.5f,
					Player.localScale.z);
	
			}

			yield return null;
			Timer += Time.deltaTime * PlayerSpeed;
		}

		// Restores the resting scale, whatever the Squish variant.
		Player.localScale = new Vector3(
		Player.localScale.x,
		PlayerMultiplier,
		PlayerMultiplier);

	}

	public virtual float RandomOffset(){

		return Random.Range(-1f,1f);

	}

	public virtual void ShowPause(){

		Paused = true;

		InGameMenu.SetActive(false);
		PauseMenu.SetActive(true);
		PausePlay.SetActive(true);

		SnowParticles.Pause();

		for(int i=0;i<PauseCountdowns.Length;i++) PauseCountdowns[i].SetActive(false);

	}

	/// <summary>
	/// The game auto-pauses on backgrounding only during a run that has gone past the first floe
	/// and is not dying.
	/// </summary>
	public virtual void OnApplicationPause(bool pause){
		
		if(pause && !IsMenu && !IsDying && Score != 0) ShowPause();

	}

	public virtual void CheckMeshVisibility(){

	}

	/// <summary>
	/// Resets everything for a new run behind a white fade. It waits for the fade to cover the
	/// screen before regenerating the floes, so the rebuild is not seen.
	/// </summary>
	public virtual IEnumerator NewLife(){

		yield return StartCoroutine(Menu.FadeColor(0.5f,Color.white,1f));

		AssignColors ();

		Score = 0;
		
		GenerateLedges();

		JumpAngle = 0;

		DeathWiggle = Vector2.zero;

		Player.transform.eulerAngles = new Vector3(0,70,0);
		
		IsDying = false;
		
		CamReset = true;
		
		InGameScore.text = "0";

		InGamePause.SetActive(true);
		InGameMainMenu.SetActive(true);

		InGamePause.SetActive(false);
		InGameMenu.SetActive(true);
		
		MainTap.gameObject.SetActive(false);

		// Stops the Die coroutine, which is still running its 200-second loop.
		StopCoroutine("Die");

		GameOverFade.gameObject.SetActive(false);

		StartCoroutine(Menu.FadeColor(0,Color.white,1f));

		CurrencyThisGame = 0;

		GotReel = false;

		InGameReel.color = new Color(InGameReel.color.r, InGameReel.color.g, InGameReel.color.b,0.3f);

		CracksJumped = 0;
		TarsJumped = 0;

		CurrencyCollectedThisGame = 0;

		Saver.SetInt("GamesPlayed",Saver.GetInt("GamesPlayed")+1);
		Saver.Save();

	}

	/// <summary>
	/// Returns 1 (bobbing) 90% of the time. Otherwise it returns 0 to 3 uniformly, since the int
	/// Random.Range excludes its upper bound.
	/// </summary>
	public virtual int GenerateLedgeType(){

		if(Random.value > 0.9f){

			return Random.Range(0,4);

		}else{

			return 1;

		}

	}

	/// <summary>
	/// Rebuilds the whole course: destroys the old floes and every mesh created for them, then
	/// creates 150 new floes. Platforms, Types, Periods and InitialPositions are all indexed by
	/// floe number and must stay the same length.
	/// </summary>
	public virtual void GenerateLedges(){

		for(int i=0;i<Platforms.Count;i++){

			Destroy(Platforms[i].gameObject);

		}

		if(LedgeMeshes != null){

			// Meshes made with new Mesh() are not freed when their GameObjects are destroyed, so
			// they are tracked here and destroyed explicitly.
			for(int i=0;i<LedgeMeshes.Count;i++) Destroy(LedgeMeshes[i]);
			LedgeMeshes.Clear();

		}
	
		Platforms.Clear();

		Types.Clear();
		
		//vv Video

		bool HasVideo = false;
		bool IsVisible = false;

		// A film reel is offered only after 3 or more games, when a video is cached, when more
		// than TimeBetweenVideos seconds (480 by default) have passed since the last reel, and
		// then only on a coin flip. HasVideo limits each layout to at most one reel.
		if(Saver.GetInt("GamesPlayed") >= 3 && Menu.CachedVideo()){
			if(System.DateTime.Now.Subtract(Saver.GetDate("LastVideo")).TotalSeconds > Menus.Tune("TimeBetweenVideos") && Random.value < 0.5f) IsVisible = true;
		}

		LedgeMeshes = new List<Mesh>();

		//^^ Video

		for(int ii=0;ii<150;ii++){

			GameObject Ledge = new GameObject("Ledge");

			Mesh OwnMesh = new Mesh();

			LedgeMeshes.Add(OwnMesh);

			Ledge.AddComponent(typeof(MeshFilter));
			Ledge.AddComponent(typeof(MeshRenderer));

			Ledge.transform.SetParent(LedgeHolder.transform);

			if(ii == 0){

				Types.Add(0);

			}else{

				Types.Add(GenerateLedgeType());

				// Rerolls until no two type 1 floes are adjacent and the sequence 1, 3, 1 never
				// appears. Bobbing floes are therefore always separated by at least one other
				// kind.
				if(ii >= 1) while((Types[ii-1] == 1 && Types[ii] == 1) || (ii >= 2 && (Types[ii-2] == 1 && (Types[ii-1] == 3 && Types[ii] == 1)))){

					Types[ii] = GenerateLedgeType();

				}

				// Tar floes never carry a crystal or reel.
				if(ii != 0 && Types[ii] != 2){

					//video
					if(IsVisible && Random.value < 0.1f && !HasVideo){

						GameObject reelInstance = (GameObject)Instantiate(FilmReel);
						reelInstance.transform.SetParent(Ledge.transform);
						reelInstance.transform.localScale = Vector3.one * 0.15f;
						reelInstance.transform.localPosition = new Vector3(0,0.7f,0);
						reelInstance.transform.localRotation = Quaternion.identity;
						HasVideo = true;


					}else if(Random.value < 0.2f){

						GameObject crystalInstance = (GameObject)Instantiate(Crystal);
						crystalInstance.transform.SetParent(Ledge.transform);
						crystalInstance.transform.localScale = Vector3.one * 0.15f;
						crystalInstance.transform.localPosition = new Vector3(0,0.7f,0);
						crystalInstance.transform.localRotation = Quaternion.identity;

					}



				}

				// The first-time English tutorial overrides floes 1 and 2 after the reroll loop,
				// so the adjacency rule does not apply to them.
				if(Settings.Language == "English" && ii == 1 && Saver.GetBoolean("PlayedBefore") == false){

					Types[ii] = 0;

				}

				if(Settings.Language == "English" && ii == 2 && Saver.GetBoolean("PlayedBefore") == false){

					Types[ii] = 1;

				}

			}

			Vector3[] Vertices = new Vector3[6];

			Vertices[2] = new Vector3(-1 + RandomOffset() * 0.3f, 0, -1 + RandomOffset() * 0.6f);
			Vertices[1] = new Vector3(0 + RandomOffset() * 0.3f, 0, -1.2f + Mathf.Clamp(RandomOffset(),-1,0.5f) * 0.6f);
			Vertices[0] = new Vector3(1 + RandomOffset() * 0.3f, 0, -1 + RandomOffset() * 0.6f);

			Vertices[5] = new Vector3(1 + RandomOffset() * 0.3f, 0, 1 + RandomOffset() * 0.6f);
			Vertices[4] = new Vector3(0 + RandomOffset() * 0.3f, 0, 1.2f + Mathf.Clamp(RandomOffset(),-0.5f,1) * 0.6f);
			Vertices[3] = new Vector3(-1 + RandomOffset() * 0.3f, 0, 1 + RandomOffset() * 0.6f);

			// The starting floe gets far smaller corner jitter (0.1 instead of 0.3 or 0.6), so its
			// shape is close to regular.
			if(ii == 0){
				Vertices[2] = new Vector3(-1 + RandomOffset() * 0.1f, 0, -1 + RandomOffset() * 0.1f);
				Vertices[1] = new Vector3(0 + RandomOffset() * 0.1f, 0, -1.2f + Mathf.Clamp(RandomOffset(),-1,0.5f) * 0.1f);
				Vertices[0] = new Vector3(1 + RandomOffset() * 0.1f, 0, -1 + RandomOffset() * 0.1f);
				
				Vertices[5] = new Vector3(1 + RandomOffset() * 0.1f, 0, 1 + RandomOffset() * 0.1f);
				Vertices[4] = new Vector3(0 + RandomOffset() * 0.1f, 0, 1.2f + Mathf.Clamp(RandomOffset(),-0.5f,1) * 0.1f);
				Vertices[3] = new Vector3(-1 + RandomOffset() * 0.1f, 0, 1 + RandomOffset() * 0.1f);
			}

			// Only entries 0 to 17 are filled: a fan of six triangles from the centre to the six
			// outer corners.
			Vector3[] newVertices = new Vector3[Vertices.Length * 3 + Vertices.Length * 3 * 2];

			//center

			newVertices[0] = Vector3.zero;
			newVertices[1] = Vertices[0];
			newVertices[2] = Vertices[1];

			newVertices[3] = Vector3.zero;
			newVertices[4] = Vertices[1];
			newVertices[5] = Vertices[2];

			newVertices[6] = Vector3.zero;
			newVertices[7] = Vertices[2];
			newVertices[8] = Vertices[3];

			newVertices[9] = Vector3.zero;
			newVertices[10] = Vertices[3];
			newVertices[11] = Vertices[4];

			newVertices[12] = Vector3.zero;
			newVertices[13] = Vertices[4];
			newVertices[14] = Vertices[5];
			
			newVertices[15] = Vector3.zero;
			newVertices[16] = Vertices[5];
			newVertices[17] = Vertices[0];

			Ledge.transform.localScale = Vector3.one * 1.7f;

			Ledge.layer = 9;

			if(Types[ii] == 3){

				for(int i=0;i<18;i++){

					// On cracked floes, each triangle's centre corner is pulled 5 to 10% toward
					// its outer edge. This leaves gaps between the six pieces.
					if(i % 3 == 0) newVertices[i] = Vector3.Lerp(Vector3.zero, (newVertices[i + 1] + newVertices[i + 2])/2, Random.Range(0.05f,0.1f));

				}

			}

			float MoveAway = 0;

			if(ii >= 1){

				// The sideways offset is a random walk with occasional direction flips. It is
				// pushed back once it passes 3 or -1, which keeps the course near Z = 9.74.
				if(Random.value < 0.2f) LastDirection = -LastDirection;

				if(LastOffset > 3){
					
					LastDirection = -1;
					
				}else if(LastOffset < -1){
					
					LastDirection = 1;
					
				}

				MoveAway = LastOffset + Random.value*2*LastDirection;

			}

			LastOffset = MoveAway;

			// Floes are spaced 6.7 units apart along X, starting at 9.2.
			Ledge.transform.position = new Vector3(9.2f + ii*6.7f, 1, 9.74f + MoveAway);
			
			if(Random.value < 0.5f) Ledge.transform.eulerAngles = new Vector3(0,180,0);

			Platforms.Add (Ledge);

			for(int i=0;i<6;i++){

				// The numeric name is how MeltLedge and DriftLedge find and order the pieces.
				GameObject Piece = new GameObject(i.ToString());
				
				Mesh PieceMesh = new Mesh();
				
				LedgeMeshes.Add(PieceMesh);
				
				Piece.AddComponent(typeof(MeshFilter));
				Piece.AddComponent(typeof(MeshRenderer));
				
				// Each piece has 3 top vertices plus 3 side walls of 6 vertices (two triangles)
				// each, reaching down to local Y = -1: 3 + 18 = 21.
				Vector3[] newVertices2 = new Vector3[15 + 6];
				Vector3[] Corners = new Vector3[3];
				Corners[0] = newVertices[i*3 + 0];
				Corners[1] = newVertices[i*3 + 1];
				Corners[2] = newVertices[i*3 + 2];
				
				newVertices2[0] = Corners[0];
				newVertices2[1] = Corners[1];
				newVertices2[2] = Corners[2];
				
				int VertexIndex = 3;
				
				for(int ee=0;ee<3;ee++){
					
					newVertices2[VertexIndex] = Corners[ee];
					VertexIndex++;
					
					newVertices2[VertexIndex] = new Vector3(Corners[ee].x, -1, Corners[ee].z);
					VertexIndex++;
					
					newVertices2[VertexIndex] = new Vector3(Corners[(ee+1)%3].x, -1, Corners[(ee+1)%3].z);
					VertexIndex++;

					newVertices2[VertexIndex] = Corners[(ee+1)%3];
					VertexIndex++;

					newVertices2[VertexIndex] = Corners[ee];
					VertexIndex++;

					newVertices2[VertexIndex] = new Vector3(Corners[(ee+1)%3].x, -1, Corners[(ee+1)%3].z);
					VertexIndex++;

				}
				
				PieceMesh.vertices = newVertices2;
				
				int[] Triangles = new int[newVertices2.Length];
				Color[] Colors = new Color[newVertices2.Length];

				float Brightness = Random.Range(0.94f,1);
				
				for(int cc=0;cc<newVertices2.Length;cc++){
					
					if(cc < 3){
						
						Colors[cc] = new Color(Brightness*0.92f,Brightness,1);

					}else{
						
						Colors[cc] = new Color(0.8f,0.95f,1);
						
					}
					
					// Bottom-edge vertices are darkened halfway, which shades the walls.
					if(newVertices2[cc].y == -1) Colors[cc] = Color.Lerp(Colors[cc], Color.black, 0.5f);
					
					Triangles[cc] = cc;
					
				}
		
				PieceMesh.colors = Colors;
				PieceMesh.triangles = Triangles;
				PieceMesh.uv = new Vector2[PieceMesh.vertices.Length];
				PieceMesh.RecalculateNormals();
				
				((MeshFilter)Piece.GetComponent(typeof(MeshFilter))).mesh = PieceMesh;
				Piece.renderer.material = LedgeMaterial;
				Piece.layer = 9;
				Piece.transform.SetParent(Ledge.transform);
				Piece.transform.localPosition = Vector3.zero;
				Piece.transform.localRotation = Quaternion.identity;
				Piece.transform.localScale = Vector3.one;

			}

		}

		Periods = new Vector3[Platforms.Count];
		InitialPositions = new Vector3[Platforms.Count];
		for(int q=0;q<Periods.Length;q++){

			float BobFrequency;

			// Vertical bob frequencies alternate between fast (0.9 to 1) and slow (0.7 to 0.8) on
			// neighbouring floes.
			if(LastPeriod < 0.85f){

				BobFrequency = Random.Range(0.9f,1);

			}else{

				BobFrequency = Random.Range(0.7f,0.8f);

			}

			LastPeriod = BobFrequency;

			// The bob frequency also rises with floe number. With the defaults, 0.01*1 = 0.01 (cap
			// 0.5), so floe 50 bobs 1.5 times faster than its base.
			Periods[q] = new Vector3(Random.Range(0.5f,1.5f),BobFrequency * (1 + q * Mathf.Clamp(0.01f * Menus.Tune("TunePeriodIncrease"), 0, Menus.Tune("TunePeriodCap"))),Random.Range(0.5f,1.5f));

			InitialPositions[q] = new Vector3(Platforms[q].transform.position.x, 1.2f, Platforms[q].transform.position.z);
			if(q == 0) InitialPositions[q].y = 0.8f;

			Platforms[q].transform.position = new Vector3(Platforms[q].transform.position.x, InitialPositions[q].y, Platforms[q].transform.position.z);

			if(Types[q] == 2){

				GameObject Oilo = (GameObject)Instantiate(Oil);
				Oilo.transform.SetParent(Platforms[q].transform);
				Oilo.transform.localPosition = new Vector3(0,-0.02f,0);
				Oilo.transform.eulerAngles = new Vector3(0,Random.Range(0,360),0);
				Oilo.transform.localScale = Vector3.one * Random.Range(0.9f,0.95f);

			}

		}

		// Player is null during the first call from Start, before ChoosePlayer.
		if(Player != null){
			Platforms[0].transform.position = new Vector3(Platforms[0].transform.position.x, WaterHeightAtPosition(Player.position) + 0.4f,Platforms[0].transform.position.z);
		}

	}

	public virtual bool IsVisibleFrom(Bounds TheBounds, Plane[] VisiblePlanes){

		return GeometryUtility.TestPlanesAABB(VisiblePlanes,TheBounds);

	}

	/// <summary>
	/// Picks two water colours and blends them along each vertex's Z (Z*0.05), then applies the
	/// same pair to the backdrop quad. The backdrop needs at least 4 vertices.
	/// </summary>
	public virtual void AssignColors(){

		bool SoftColors = false;
		Color ColorA;

		float ColorNumber;
		if(SoftColors){
			ColorNumber = Random.value;
			ColorA = new Color(ColorNumber,1-ColorNumber,1);
		}else ColorA = new Color(0,1,Random.value);

		Color FirstColorPlease = Color.Lerp(new Color(0,0.5f,1),ColorA,Random.Range(0.5f,0.8f));

		SoftColors = true;

		if(SoftColors){
			ColorNumber = Random.value;
			ColorA = new Color(ColorNumber,1-ColorNumber,1);
		}else ColorA = new Color(0,1,Random.value);

		Color SecondColorPlease = Color.Lerp(new Color(0,0.5f,1),ColorA,Random.Range(0.5f,0.8f));

		if(Random.value > 0.5f){

			Color Swap = SecondColorPlease;
			SecondColorPlease = FirstColorPlease;
			FirstColorPlease = Swap;

		}

		for(int i=0;i<meshes.Length;i++){

			Color[] Colors = new Color[allBaseVertices[i].Length];

			for (int j = 0; j < Colors.Length; j++) Colors[j] = Color.Lerp(FirstColorPlease, SecondColorPlease, allBaseVertices[i][j].z * 0.05f);
			meshes[i].colors = Colors;

		}

		Mesh TheBackQuadsMesh = ((MeshFilter)GameObject.Find("BackQuad").GetComponent(typeof(MeshFilter))).mesh;
		Vector3[] TheBackQuadsVertices = TheBackQuadsMesh.vertices;
		Color[] TheBackQuadsColors = new Color[TheBackQuadsVertices.Length];

		TheBackQuadsColors[0] = FirstColorPlease;
		TheBackQuadsColors[1] = FirstColorPlease;
		TheBackQuadsColors[2] = SecondColorPlease;
		TheBackQuadsColors[3] = SecondColorPlease;

		TheBackQuadsMesh.colors = TheBackQuadsColors;

	}

	/// <summary>
	/// Animates every on-screen water tile. Each vertex keeps its X and Z and gets a new Y from a
	/// sine wave plus Perlin noise driven by ACount. The results are written back into
	/// allBaseVertices, so those arrays always hold the current heights, not the flat originals.
	/// </summary>
	public virtual void FixedUpdate(){

		if(Paused) return;

		Plane[] VisiblePlanes = GeometryUtility.CalculateFrustumPlanes(GetComponent<Camera>());
		
		float NewTime = Time.time;
		
		float WaveSpeed = speedMultiplier * baseWaveSpeed;
		float NoiseStrength = strengthMultiplier * baseNoiseStrength;
		
		// randomIndex is reset each step and counted up, but nothing shown reads it.
		randomIndex = 0;
		ACount += Time.deltaTime * 0.5f * 3;

		for(int i = 0; i < allBaseVertices.Count; i++){
			
			// LinkedObjectsBounds is filled once, at the end of Start, so culling tests the tiles'
			// starting bounds, not bounds that follow the waves.
			if (!IsVisibleFrom(LinkedObjectsBounds[i], VisiblePlanes)){
				continue;
			}
			
			Vector3[] baseVertices = allBaseVertices[i];
			
			for (int j = 0; j < baseVertices.Length; j++){
				
				var vertex = baseVertices[j];
				
				float waveSin = Mathf.Sin(1.25f * ((NewTime * WaveSpeed + vertex.z + vertex.y) * waveScale * 0.1f)) * NoiseStrength;
				
				randomIndex += 1;
				
				// The old Y is discarded, so the height depends only on X, Z and time. Noise
				// sampled at (x*1.56 + ACount*0.1) drifts the pattern diagonally over time.
				vertex.y = waveSin + Mathf.PerlinNoise((vertex.x*1.56f) + ACount * 0.1f, (vertex.z*1.56f) + ACount * 0.1f)*(0.2f*Mathf.Sin(ACount + vertex.x*1.56f + vertex.z*1.56f) + 1) * 0.4f;
				
				baseVertices[j] = vertex;
				
			}
			
			meshes[i].vertices = baseVertices;
			
			// Normals must be rebuilt after each vertex change or the lighting keeps the
			// flat-water shading.
			meshes[i].RecalculateNormals();
			
		}
		
	}

	/// <summary>
	/// Reads the water surface height under a world position from the animated base vertices, which
	/// FixedUpdate rewrites in place. The tile index comes from the Z row and X column of
	/// WaterGridSize-sized cells. Within a tile, the column is floor(x % 12) and the row is floor(z
	/// % 12). Each cell holds 6 unshared vertices, so for x = 25.3 and z = 5.9 the column is 1, the
	/// row is 5, and the vertex is 1*72 + 5*6 = 102, the first corner of that cell. Heights of
	/// tiles that FixedUpdate skipped as off-screen are the last values written to them.
	/// Each Z row spans 90 tiles, as Start builds them, so the tile index is column + 90 * row.
	/// </summary>
	public virtual float WaterHeightAtPosition(Vector3 Pos){

		int TileRow = (int)Mathf.Floor(Pos.z/WaterGridSize);
		int TileIndex = (int)(Mathf.Floor((Pos.x - Water.transform.position.x)/WaterGridSize) + 90 * TileRow);

		int ColumnIndex = (int)Mathf.Floor(Pos.x % WaterGridSize); //this one (left to right)
		int RowIndex = (int)Mathf.Floor(Pos.z % WaterGridSize); //while this one (down to up) 
		
		// Only one corner of the cell is sampled, with no blending between corners, so the result
		// steps from cell to cell.
		return allBaseVertices [TileIndex][ColumnIndex * 6 * WaterGridSize + RowIndex*6].y;

	}

	public virtual IEnumerator CompleteAchievement(int Index, string NewText){

		GameOverStrikethroughs[Index].color = new Color(GameOverStrikethroughs[Index].color.r,GameOverStrikethroughs[Index].color.g,GameOverStrikethroughs[Index].color.b, 0);
		GameOverStrikethroughs[Index].gameObject.SetActive(true);

		for(float i=0;i<4;i+=Time.deltaTime * 2){

			float Alpha = Mathf.Abs(Mathf.Cos(Mathf.Deg2Rad * i * 180));

			GameOverStrikethroughs[Index].color = new Color(GameOverStrikethroughs[Index].color.r,GameOverStrikethroughs[Index].color.g,GameOverStrikethroughs[Index].color.b, Alpha);

			GameOverGoals[Index].color = new Color(GameOverGoals[Index].color.r, GameOverGoals[Index].color.g, GameOverGoals[Index].color.b, Alpha);

			yield return null;

		}

		for(float i=0;i<1;i+=Time.deltaTime * 2){

			float Alpha = 1-i;

			GameOverStrikethroughs[Index].color = new Color(GameOverStrikethroughs[Index].color.r,GameOverStrikethroughs[Index].color.g,GameOverStrikethroughs[Index].color.b, Alpha);
			
			GameOverGoals[Index].color = new Color(GameOverGoals[Index].color.r, GameOverGoals[Index].color.g, GameOverGoals[Index].color.b, Alpha);
			
			yield return null;			
			
		}

		GameOverGoals[Index].text = NewText;

		for(float i=0;i<1;i+=Time.deltaTime * 2){
			
			float Alpha = i * 0.8f;
			
			GameOverGoals[Index].color = new Color(GameOverGoals[Index].color.r, GameOverGoals[Index].color.g, GameOverGoals[Index].color.b, Alpha);
			
			yield return null;			
			
		}

		GameOverStrikethroughs[Index].gameObject.SetActive(false);

	}

	public virtual IEnumerator ShowGameOver(){

		GameOverFade.gameObject.SetActive(true);

		if(Settings.Language == "English" && Saver.GetBoolean("SeenGameOver") == false){

			Saver.Set("SeenGameOver",true);
			Saver.Save();

			Menu.Popup("You landed in the sea. Try again!",1);

		}

		Menus.Score("crystals",CurrencyCollectedThisGame);

		for(float i=0;i<1;i+=Time.deltaTime){
		
			GameOverFade.color = new Color(GameOverFade.color.r,GameOverFade.color.g,GameOverFade.color.b,i * 0.67f);
			yield return null;
		
		}

		if(Settings.Language != "English") GameOverGoalsMenu.SetActive(false);

		// An interstitial is shown after RunsBetweenAds plus 0 to 3 extra runs, unless a purchase
		// has been made. The counter resets either way.
		if(RunsThisSession >= Menus.Tune("RunsBetweenAds") + Random.Range(0,4)){
			if(!Menus.MadePurchase){
				Saver.Set("LastBoost",System.DateTime.Now.ToString());
				Heyzap.HZInterstitialAd.show();
			}
			RunsThisSession = 0;
		}

		for(int i=0;i<GameOverStrikethroughs.Length;i++){
		
			GameOverStrikethroughs[i].gameObject.SetActive(false);
			
			GameOverStrikethroughs[i].color = new Color(GameOverStrikethroughs[i].color.r, GameOverStrikethroughs[i].color.g, GameOverStrikethroughs[i].color.b, 1);
			GameOverGoals[i].color = new Color(GameOverGoals[i].color.r, GameOverGoals[i].color.g, GameOverGoals[i].color.b, 0.8f);
			
		}

		if(Saver.GetInt("ScoreAchievement") == 5){

			GameOverStrikethroughs[0].gameObject.SetActive(true);

			GameOverGoals[0].color = new Color(GameOverGoals[0].color.r, GameOverGoals[0].color.g, GameOverGoals[0].color.b, 0.3f);
			GameOverStrikethroughs[0].color = new Color(GameOverStrikethroughs[0].color.r, GameOverStrikethroughs[0].color.g, GameOverStrikethroughs[0].color.b, 0.3f);

		}else{

			int ScoreGoal;

			// The score goal is 10 at level 0, then 20 per level: 20, 40, 60, 80. Level 5 counts
			// as all done.
			if(Saver.GetInt("ScoreAchievement") == 0) ScoreGoal = 10;
			else ScoreGoal = Saver.GetInt("ScoreAchievement") * 20;

			GameOverGoals[0].text = "Score " + ScoreGoal.ToString() + " in one game";

			if(Score >= ScoreGoal){

				Menu.Achievement("score" + Saver.GetInt("ScoreAchievement"),100);
				Saver.SetInt("ScoreAchievement",Saver.GetInt("ScoreAchievement")+1);
				Saver.Save();
				ScoreGoal = Saver.GetInt("ScoreAchievement") * 20;
				StartCoroutine(CompleteAchievement(0,"Score " + ScoreGoal.ToString() + " in one game"));

			}
		
		}

		if(Saver.GetInt("CrackAchievement") == 4 && Saver.GetInt("TarAchievement") == 4){
			
			GameOverStrikethroughs[1].gameObject.SetActive(true);
			
			GameOverGoals[1].color = new Color(GameOverGoals[1].color.r, GameOverGoals[1].color.g, GameOverGoals[1].color.b, 0.3f);
			GameOverStrikethroughs[1].color = new Color(GameOverStrikethroughs[1].color.r, GameOverStrikethroughs[1].color.g, GameOverStrikethroughs[1].color.b, 0.3f);
			
		}else{

			bool CrackYes = false;

			// Crack and tar goals take turns. Tar is offered while its level is not above crack's,
			// so tar comes first on ties. Goals are 2^(level+1): 2, 4, 8, 16. Both finish at level
			// 4.
			if(Saver.GetInt("TarAchievement") <= Saver.GetInt("CrackAchievement")){

				CrackYes = false;

			}else{

				CrackYes = true;

			}

			int GoalCrack = (int)Mathf.Pow(2,Saver.GetInt("CrackAchievement") + 1);
			int GoalTar = (int)Mathf.Pow(2,Saver.GetInt("TarAchievement") + 1);

			if(CrackYes){

				GameOverGoals[1].text = "Jump " + GoalCrack.ToString() + " cracked floes in one game";

				if(CracksJumped >= GoalCrack){

					Menu.Achievement("crack" + Saver.GetInt("CrackAchievement"),100);
					Saver.SetInt("CrackAchievement",Saver.GetInt("CrackAchievement")+1);

					// After a crack goal is met, the next goal shown is the tar one, matching the
					// alternation above.
					StartCoroutine(CompleteAchievement(1,"Jump " + GoalTar.ToString() + " tar floes in one game"));

				}

			}else{

				GameOverGoals[1].text = "Jump " + GoalTar.ToString() + " tar floes in one game";

				if(TarsJumped >= GoalTar){

					Menu.Achievement("tar" + Saver.GetInt("TarAchievement"),100);
					Saver.SetInt("TarAchievement",Saver.GetInt("TarAchievement")+1);

					StartCoroutine(CompleteAchievement(1,"Jump " + GoalCrack.ToString() + " cracked floes in one game"));

				}

			}
		}

		if(Saver.GetInt("PlayerAchievement") == 16){
			
			GameOverStrikethroughs[2].gameObject.SetActive(true);
			
			GameOverGoals[2].color = new Color(GameOverGoals[2].color.r, GameOverGoals[2].color.g, GameOverGoals[2].color.b, 0.3f);
			GameOverStrikethroughs[2].color = new Color(GameOverStrikethroughs[2].color.r, GameOverStrikethroughs[2].color.g, GameOverStrikethroughs[2].color.b, 0.3f);
			
		}else{

			int PlayerNum = Saver.GetInt("PlayerAchievement");

			// PlayerNames must hold at least PlayerAchievement + 2 entries: after a goal is met,
			// the following name is read.
			GameOverGoals[2].text = "Play with the " + PlayerNames[PlayerNum];

			if(Saver.GetInt("ChosenPlayer") == PlayerNum){

				Menu.Achievement("character" + Saver.GetInt("PlayerAchievement"),100);
				Saver.SetInt("PlayerAchievement",Saver.GetInt("PlayerAchievement")+1);
				PlayerNum = Saver.GetInt("PlayerAchievement");

				StartCoroutine(CompleteAchievement(2,"Play with the " + PlayerNames[PlayerNum]));

			}

		}

		GameOverMenu.SetActive(true);
		InGameMenu.SetActive(false);

		if(Menus.Tune("TuneWorldRecord") != 0){

			GameOverWorldRecordText.text = Mathf.Round(Menus.Tune("TuneWorldRecord")).ToString();

			if(Settings.Language == "English") GameOverWorldRecordName.text = "by: " + Menus.NUnEscapeURL(Menus.TuneString("TuneWorldRecordName"));
				else GameOverWorldRecordName.text = Menus.NUnEscapeURL(Menus.TuneString("TuneWorldRecordName"));

			// A new world record is submitted only if it beats the rounded tuned record. The
			// request is started and its response is not read here.
			if(Score > Mathf.Round(Menus.Tune("TuneWorldRecord"))){

				WWWForm form = new WWWForm();

				form.AddField("DeviceID", Settings.DeviceID);
				form.AddField("Score", Score.ToString());
				form.AddField("PlayerName", Menus.NEscapeURL(Menus.PlayerName));

				form.AddField("scra",Menus.Hash(Menus.Hash("SALT_1" + Settings.DeviceID + "SALT_2") + "SALT_3" + Menus.Hash(Menus.NEscapeURL(Menus.PlayerName) + "SALT_4" + (Score*6).ToString())));

				WWW www = new WWW("http://studio.example/System/Polybear/GameOver.php", form);

				//record new record on leaderboards

			}

		}else{

			GameOverWorldRecordText.text = "-";

			if(Settings.Language == "English") GameOverWorldRecordName.text = "by: " + Menus.PlayerName;
				else GameOverWorldRecordName.text = Menus.PlayerName;

		}

		// If the local best is at least the tuned record, it is shown as the world record under
		// the local name.
		if(Saver.GetInt("highScore") >= Menus.Tune("TuneWorldRecord")) if(Menus.Tune("TuneWorldRecord") != 0){

			GameOverWorldRecordText.text = Saver.GetInt("highScore").ToString();
			GameOverWorldRecordName.text = Menus.PlayerName;

		}

		GameOverScoreText.text = Score.ToString();
		GameOverBestText.text = Saver.GetInt("highScore").ToString();

		GameOverRate.gameObject.SetActive(false);
		GameOverVideo.gameObject.SetActive(false);

		if(GotReel){

			GameOverMenuCamera.SetActive(true);
			GameOverVideo.gameObject.SetActive(true);

			if(Saver.GetBoolean("SeenVideoPopup") == false){

				if(Settings.Language == "English") Menu.Popup("You found a film reel! View it to receive a special prize!",1);
					else Menu.Popup(Loc.L("VideoPopupMessage"),1);
				Saver.Set("SeenVideoPopup",true);
				Saver.Save();
			}

		}else{

			if(Saver.GetBoolean("HasShared") == false && Saver.GetInt("GamesPlayed") >= 3) GameOverRate.gameObject.SetActive(true);

		}
	
	}

	public virtual void RatedApp(){

		AddCurrency(10);

	}

	/// <summary>
	/// Crystals are stored clamped to 0 to 999999. The labels are refreshed from the saved value.
	/// </summary>
	public virtual void AddCurrency(int Amount){

		int NewAmount = (int)Mathf.Round(Mathf.Clamp(Saver.GetInt("Currency") + Amount, 0, 999999));
		
		Saver.Set("Currency",NewAmount);
		Saver.Save();

		TickerCurrency.text = Saver.GetInt("Currency").ToString();
		MainCurrencyAmount.text = TickerCurrency.text;
		
	}

	/// <summary>
	/// On success, the cost is deducted immediately. On failure, the player is offered the store.
	/// </summary>
	public virtual bool EnoughGold(int Requirement){

		if(Saver.GetInt("Currency") >= Requirement){

			AddCurrency(-Requirement);
			return true;

		}else{
			
			if(Settings.Language == "English") Menu.Popup("You do not have enough crystals. Would you like to get more now?", EnoughGoldPopup );
			else Menu.Popup(Loc.L("NotEnough") + ". " + Loc.L("GetMoreNow"),EnoughGoldPopup);

			return false;

		}

	}

	public virtual void EnoughGoldPopup(bool Which){

		if(Which){

			ExitPlayerMenu();
			ShowStore();

		}

	}

	/// <summary>
	/// Unknown messages add 0. The doubler only sets a flag; CollectCrystal then awards 2 per
	/// crystal.
	/// </summary>
	public virtual void CompletePurchase(string message){

		int Amount = 0;
		
		if(message == "crystals0") Amount = (int)Mathf.Ceil(Menus.Tune("TuneIAPAmount0"));
		else if(message == "crystals1") Amount = (int)Mathf.Ceil(Menus.Tune("TuneIAPAmount1"));
		else if(message == "crystals2") Amount = (int)Mathf.Ceil(Menus.Tune("TuneIAPAmount2"));
		else if(message == "doubler") Saver.Set("Doubler",true);
		
		AddCurrency(Amount);

		ShowStore();

	}

	public virtual void InitializeTune(){

		Menus.TuneAdd("TuneWorldRecord", 0);
		Menus.TuneAdd("TuneWorldRecordName", "");

		Menus.TuneAdd("PlayerCostScalar", 30);
		Menus.TuneAdd("PlayerCostPower", 2);

		Menus.TuneAdd("TuneIAPAmount0", 1500);
		Menus.TuneAdd("TuneIAPAmount1", 5000);
		Menus.TuneAdd("TuneIAPAmount2", 50000);

		Menus.TuneAdd("RunsBetweenAds",10);
		Menus.TuneAdd("TimeBetweenVideos",480);

		Menus.TuneAdd("TuneSinkRateIncrease",20);
		Menus.TuneAdd("TuneSinkRateCap",90);
		Menus.TuneAdd("TunePeriodIncrease",1);
		Menus.TuneAdd("TunePeriodCap",0.5f);
		Menus.TuneAdd("TuneNewSinkRateIncrease",20);
		Menus.TuneAdd("TuneNewSinkRateCap",90);

	}

	/// <summary>
	/// The payout is 10 to 29 crystals. The count-up display runs at 10 per second and is only
	/// cosmetic: currency is saved once, at the end.
	/// </summary>
	public virtual IEnumerator CompletedRewardedVideo(int Amount){

		int AmountEarned = Random.Range(10,30);

		GameOverFade.gameObject.SetActive(false);
		GameOverMenu.SetActive(false);
		VideoCompleteMenu.SetActive(true);

		IncrementerAudio.Play();

		int OrigCurrency = Saver.GetInt("Currency");

		for(float c=0;c<AmountEarned;c+=Time.deltaTime*10){

			VideoCompleteText.text = "+" + (Mathf.Floor(c)+1).ToString();

			VideoCompleteCrystal.transform.localScale = Vector3.one * (Mathf.Abs(Mathf.Cos(Mathf.Deg2Rad * c * 180)) * 0.5f + 0.5f);

			TickerCurrency.text = (OrigCurrency + Mathf.Floor(c)+1).ToString();

			yield return null;

		}

		IncrementerAudio.Stop();

		BingAudio.Play();

		VideoCompleteText.text = "+" + AmountEarned.ToString();

		AddCurrency(AmountEarned);

	}

	public virtual void ShowPlayerSelect(){

		MainMenu.SetActive(false);
		PlayerMenu.SetActive(true);
		TickerMenu.SetActive(true);

		PlayerCam.gameObject.SetActive(true);
		PlayerSelection = true;

		for(int i=0;i<Players.Count;i++){

			Players[i].gameObject.SetActive(true);
			Players[i].transform.position = new Vector3(0,100,i*PlayerSpacing);
			Players[i].transform.eulerAngles = new Vector3(14,70,0);

		}

		Platforms[0].SetActive(false);

		float PlayerNum = Saver.GetInt("ChosenPlayer") * PlayerSpacing;
		PlayerCam.transform.position = new Vector3(PlayerCam.transform.position.x, PlayerCam.transform.position.y, PlayerNum);

		// Started by name so ExitPlayerMenu and PlayerPlay can stop it.
		StartCoroutine("PlayerSelect");

	}

	public virtual IEnumerator ButtonWasPressed(string Name){

		if(Menu.Begins("Main")){

			if(Name == "MainPlayer"){

				ShowPlayerSelect();

			}else if (Name == "MainAwards"){

				Menu.ShowAchievements();

			}else if (Name == "MainBoards"){

				Menu.ShowLeaderboards();

			}else if(Name == "MainMore"){

				MainMenu.SetActive(false);
				MoreMenu.SetActive(true);
				if(Settings.Language != "English") MoreMenuTitle.SetActive(false);

			}else if (Name == "MainSettings"){

				MainMenu.SetActive(false);
				SettingsMenu.SetActive(true);

			}else if (Name == "MainStore"){

				ShowStore();

			}

		}else if(Menu.Begins("Player")){

			if(Name == "PlayerBack"){

				ExitPlayerMenu();

			}else if(Name == "PlayerPlay"){

				Platforms[0].SetActive(true);
				
				ChoosePlayer(PlayerVisible);
				StopCoroutine("PlayerSelect");
				ReturnToMain();

			}else if(Name == "PlayerUnlock"){

				if(EnoughGold(PlayerCost(PlayerVisible))){
					
					Saver.Set("PlayerUnlocked" + PlayerVisible.ToString(),true);
					
					StopCoroutine("PlayerSelect");
					StartCoroutine("PlayerSelect");
					
				}

			}

		}else if(Menu.Begins("Store")){

			if(Name == "StoreBack") ReturnToMain();

			else if(Name == "Store0") Menu.Purchase("crystals0");
			else if(Name == "Store1") Menu.Purchase("crystals1");
			else if(Name == "Store2") Menu.Purchase("crystals2");
			else if(Name == "StoreD") Menu.Purchase("doubler");

		}else if(Menu.Begins("Settings")){

			if(Name == "SettingsRemoveAds"){

				SettingsMenu.SetActive(false);
				ShowStore();
				
			}else if(Name == "SettingsMusic"){
				
				Saver.Set("MuteIt",!Saver.GetBoolean("MuteIt"));
				
				if(Saver.GetBoolean("MuteIt")){ AudioListener.volume = 0;}else{AudioListener.volume = 1;}
				
				Saver.Save();
				
			}else if(Name == "SettingsHelp") Application.OpenURL("http://studio.example/" + App.EvbebexURL + "/support/");
			else if(Name == "SettingsRestore") Menu.Restore ();
			else if(Name == "SettingsBack") ReturnToMain();

		}else if(Menu.Begins("InGame")){

			if(Name == "InGameMainMenu"){

				yield return StartCoroutine(NewLife());
				ReturnToMain();

			}else if(Name == "InGamePause"){

				ShowPause();

			}

		}else if(Menu.Begins("Pause")){

			if(Name == "PauseMainMenu"){

				yield return StartCoroutine(NewLife());
				ReturnToMain();
				Paused = false;

			}else if(Name == "PausePlay"){

				PausePlay.SetActive(false);

				// Shows each countdown object for one second, then unpauses.
				for(int i=0;i<PauseCountdowns.Length;i++){

					for(int a=0;a<PauseCountdowns.Length;a++) PauseCountdowns[a].SetActive(false);

					PauseCountdowns[i].SetActive(true);
					yield return new WaitForSeconds(1);

				}

				PauseMenu.SetActive(false);
				InGameMenu.SetActive(true);
				
				SnowParticles.Play();

				Paused = false;
				
			}

		}else if(Menu.Begins("GameOver")){

			if(Name == "GameOverPlay"){

				GameOverMenu.SetActive(false);
				GameOverMenuCamera.SetActive(false);
				StartCoroutine(NewLife());
				// Only restarts from the main menu are counted in Update, so direct replays are
				// counted here.
				RunsThisSession += 1; //runs between ads

			}else if(Name == "GameOverPlayer"){

				GameOverMenu.SetActive(false);
				GameOverMenuCamera.SetActive(false);
				yield return StartCoroutine(NewLife());
				ReturnToMain();
				ShowPlayerSelect();

			}else if(Name == "GameOverMainMenu"){

				GameOverMenu.SetActive(false);
				GameOverMenuCamera.SetActive(false);
				yield return StartCoroutine(NewLife());
				ReturnToMain();

			}else if(Name == "GameOverVideo"){

				GameOverMenuCamera.SetActive(false);
				GameOverVideo.gameObject.SetActive(false);

				StartCoroutine(Menu.RunVideo());

			}else if(Name == "GameOverRate"){

				GameOverRate.gameObject.SetActive(false);

				Saver.Set("HasShared",true);
				Saver.Save();

				Menu.Rate();

			}

		}else if(Name == "VideoCompleteExit"){

			GameOverFade.gameObject.SetActive(true);
			GameOverMenu.SetActive(true);
			VideoCompleteMenu.SetActive(false);

		}else if(Menu.Begins("More")){

			if(Name == "MoreBack") ReturnToMain();
			else Menu.MoreLink(Name);

		}

	}

	public virtual void ExitPlayerMenu(){

		for(int i=0;i<Players.Count;i++) Players[i].transform.localScale = Vector3.one * PlayerGameScale;
		Platforms[0].SetActive(true);

		ChoosePlayer(Saver.GetInt("ChosenPlayer"));
		StopCoroutine("PlayerSelect");
		ReturnToMain();

	}

	public virtual void ReturnToMain(){

		PlayerCam.gameObject.SetActive(false);
		MainMenu.SetActive(true);
		GameOverMenu.SetActive(false);
		GameOverMenuCamera.SetActive(false);
		PauseMenu.SetActive(false);
		PlayerMenu.SetActive(false);
		TickerMenu.SetActive(false);
		InGameMenu.SetActive(false);
		SettingsMenu.SetActive(false);
		StoreMenu.SetActive(false);
		StoreMenuCamera.SetActive(false);

		IsMenu = true;
		PlayerSelection = false;
		VideoCompleteMenu.SetActive(false);
		MoreMenu.SetActive(false);

		//show best
		if(Saver.GetInt("highScore") == 0){

			MainBest.gameObject.SetActive(false);

		}else{

			MainBest.gameObject.SetActive(true);
			MainBest.text = Loc.L("Best").ToUpper() + ": " + Saver.GetInt("highScore").ToString();

		}

	}

	public virtual IEnumerator TapIndicator(){
		
		yield return new WaitForSeconds(3);
		
		MainTap.gameObject.SetActive(true);
		
		for(float i=0;i<1;i+=Time.deltaTime){

			MainTap.color = new Color(MainTap.color.r, MainTap.color.g, MainTap.color.b, i*0.81f);
			yield return null;

		}

	}

	public virtual void ShowStore(){
	
		StoreMenu.SetActive(true);
		StoreMenuCamera.SetActive(true);
		PlayerMenu.SetActive(false);
		MainMenu.SetActive(false);
		TickerMenu.SetActive(true);

		for(int i=0;i<StoreItems.Length;i++){

			StoreItems[i].rotation = StoreItemRotations[i];

		}

		for(int i=0;i<StoreTotals.Length;i++){
		
			StoreTotals[i].text = "+" + Mathf.Round(Menus.Tune("TuneIAPAmount" + i)).ToString();

		}

		if(Saver.GetBoolean("Doubler")){

			StoreDoubler.interactable = false;
			StoreCostDoubler.color = new Color(StoreCostDoubler.color.r, StoreCostDoubler.color.g, StoreCostDoubler.color.b, 0.3f);
			StoreDoublerText.color = new Color(StoreDoublerText.color.r, StoreDoublerText.color.g, StoreDoublerText.color.b, 0.3f);

		}

		StoreCost0.text = Menu.PurchasableItemCost("crystals0");
		StoreCost1.text = Menu.PurchasableItemCost("crystals1");
		StoreCost2.text = Menu.PurchasableItemCost("crystals2");
		StoreCostDoubler.text = Menu.PurchasableItemCost("doubler");

	}

	/// <summary>
	/// The cost is Index^power * scalar. With the defaults of 2 and 30, character 3 costs 9*30 =
	/// 270, and character 0 is free.
	/// </summary>
	public virtual int PlayerCost(int Index){

		return (int)(Mathf.Pow(Index,Menus.Tune("PlayerCostPower")) * Menus.Tune("PlayerCostScalar"));

	}

	/// <summary>
	/// Runs until stopped by name. The character nearest the camera is enlarged and pulled forward.
	/// Labels, buttons and the deformed mesh switch only when that character changes.
	/// </summary>
	public virtual IEnumerator PlayerSelect(){

		LastPlayerVisible = -1;

		while(true){

			for(int i=0;i<Players.Count;i++){

				if(Mathf.Round(PlayerCam.position.z/PlayerSpacing) == i){
					Players[i].transform.localScale = Vector3.Lerp(Players[i].transform.localScale, Vector3.one * 3.5f, Time.deltaTime*10);
					Players[i].transform.position = Vector3.Lerp(Players[i].transform.position, new Vector3(20,100,i*PlayerSpacing), Time.deltaTime*10);
					PlayerVisible = i;

				}else{
					
					Players[i].transform.localScale = Vector3.Lerp(Players[i].transform.localScale, Vector3.one * 1.3f, Time.deltaTime*10);
					Players[i].transform.position = Vector3.Lerp(Players[i].transform.position, new Vector3(0,100,i*PlayerSpacing), Time.deltaTime*10);

				}

			}

			if(LastPlayerVisible != PlayerVisible){

				TapAudio.Play();

				PlayerName.text = PlayerNames[PlayerVisible];

				// Character 0 is always unlocked.
				if(PlayerVisible == 0 || Saver.GetBoolean("PlayerUnlocked" + PlayerVisible.ToString()) == true){

					PlayerPlay.gameObject.SetActive(true);
					PlayerUnlock.gameObject.SetActive(false);

				}else{

					PlayerPlay.gameObject.SetActive(false);
					PlayerUnlock.gameObject.SetActive(true);
					PlayerUnlockCost.text = PlayerCost(PlayerVisible).ToString();

				}

				// Points Player at the previewed character so Update's mesh wiggle animates it.
				// ChoosePlayer or ExitPlayerMenu sets the real choice back.
				Player = Players[PlayerVisible];

				foreach(Transform child in Player.transform){
					
					if(child.gameObject.layer == 12){
						PlayerMesh = ((MeshFilter)child.gameObject.renderer.GetComponent(typeof(MeshFilter))).mesh; 
						break;
					}	
				}

				OrigVerts = OrigVertsArray[PlayerVisible];

			}

			LastPlayerVisible = PlayerVisible;

			yield return null;
		}

	}


}
