/*
 * Each test opens its own Launch on a fresh data folder and disposes it, so errors are checked and
 * the folder is removed. The tests write layouts, scores and saved values straight into Game,
 * Saver and Launch's reflection helpers. They then advance time with "wait" commands and read the
 * outcome back from Game, Saver, Social and Menus. Score is read through the static Game.Score.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules, branches and error paths that the jobs rest on.
/// </summary>
public class RuleTests{

	[Fact]
	public void FloeLayoutsKeepTheirRules(){

		using Launch Play = new Launch();

		// A first game in English opens with a still floe, then a bobbing one.
		Assert.Equal(0, Play.Types[1]);
		Assert.Equal(1, Play.Types[2]);

		// Marks the save as played, so the ten layouts below are checked as later games rather
		// than as the first one.
		Saver.Set("PlayedBefore", true);
		for(int Layout=0;Layout<10;Layout++){

			Play.Game.GenerateLedges();
			List<int> Types = Play.Types;
			Assert.Equal(0, Types[0]);

			for(int i=1;i<Types.Count;i++){
				// Two bobbing floes (type 1) never follow each other, even with a cracked floe
				// (type 3) between them.
				Assert.False(Types[i-1] == 1 && Types[i] == 1);
				Assert.False(i >= 2 && Types[i-2] == 1 && Types[i-1] == 3 && Types[i] == 1);
				// A type 2 floe always carries oil (layer 10) and never a crystal (layer 11).
				if(Types[i] == 2) Assert.True(Launch.HasChildOnLayer(Play.Floes[i], 10) && !Launch.HasChildOnLayer(Play.Floes[i], 11));
			}

		}

	}

	[Fact]
	public void ATarFloeTakesAHopBeforeTheJump(){

		using Launch Play = new Launch();
		Play.StartRun();
		// Floe 1 becomes tar, so the first tap after landing gives only a hop and the score stays
		// 1.
		Play.Hop(2);

		Play.Do("tap", "wait 0.5");
		Assert.Equal(1, Game.Score);

		// A tap during the hop jumps on.
		Play.Do("tap", "tap", "wait 0.5");
		Assert.Equal(2, Game.Score);

	}

	[Fact]
	public void ACrackedFloeDriftsApartAndSinksFast(){

		using Launch Play = new Launch();
		Play.StartRun();
		// Hop() sets only Types[1], so floe 2 is made cracked first and the next tap lands on it.
		Play.Types[2] = 3;
		Play.Hop();
		Play.Do("tap", "wait 0.4");
		Assert.Equal(2, Game.Score);

		Play.Do("wait 0.3");
		Transform Piece = null;
		// The piece named "0" must have left its local origin, which shows the floe is drifting
		// apart. If no such child exists, Piece stays null and the assert throws.
		foreach(Transform Child in Play.Floes[2].transform) if(Child.name == "0") Piece = Child;
		Assert.NotEqual(Vector3.zero, Piece.localPosition);

		// A still floe at this score keeps the player up for about two seconds; a cracked one not one.
		Play.Until(() => Play.Get<bool>("IsDying"), 0.6f);

	}

	[Fact]
	public void FloesSinkFasterAsTheScoreGrows(){

		using Launch Play = new Launch();
		Play.StartRun();
		Play.Types[2] = 0;
		Play.Types[3] = 0;

		// Measures the shrink rate of the floe under the player in scale units per second over 0.2
		// s. For example, a drop of 0.03 gives 0.15.
		Func<float> Shrink = () => {
			float Before = Play.Floes[Game.Score].transform.localScale.x;
			Play.Do("wait 0.2");
			return (Before - Play.Floes[Game.Score].transform.localScale.x) / 0.2f;
		};

		Play.Do("tap", "wait 0.4");
		// At score 1 the still floe does not shrink. At score 2 it shrinks at 0.15 a second, and
		// at score 3 at 0.2.
		Assert.Equal(0, Shrink(), 3);
		Play.Do("tap", "wait 0.4");
		Assert.Equal(0.05f * 3, Shrink(), 2);
		Play.Do("tap", "wait 0.4");
		Assert.Equal(0.05f * 4, Shrink(), 2);

	}

	[Fact]
	public void OnlyAFloeBelowTheWaterEndsTheRun(){

		using Launch Play = new Launch();
		Game Game = Play.Game;

		// The water is read from the tile under the position, in every row of tiles.
		Vector3 Place = new Vector3(Game.Players[0].position.x, 0, 13);
		float Water = Game.WaterHeightAtPosition(Place);
		Play.Do("wait 0.5");
		Assert.NotEqual(0, Water);
		Assert.NotEqual(Water, Game.WaterHeightAtPosition(Place));

		Play.StartRun();
		Transform Start = Play.Floes[0].transform;
		// Sinking the start floe at score 0 does not end the run.
		Start.position = new Vector3(Start.position.x, -5, Start.position.z);
		Play.Do("wait 0.1");
		Assert.False(Play.Get<bool>("IsDying"));

		Play.Hop();
		Play.Do("wait 2");
		// A still floe at score 1 keeps the player up for 2 s. Drowning then keeps a high score of
		// 1.
		Assert.False(Play.Get<bool>("IsDying"));
		Play.Drown();
		Assert.Equal(1, Saver.GetInt("highScore"));

	}

	[Fact]
	public void GoalsAreMetReportedStruckThroughAndDone(){

		using Launch Play = new Launch();
		Game Game = Play.Game;
		Game.ChoosePlayer(1);
		Play.StartRun();
		Play.Hop();
		// Score 10, two tars and player 1 take the score, tar and character goals to full
		// progress.
		Game.Score = 10;
		Play.Set("TarsJumped", 2);
		Play.Drown();

		Assert.Equal(100, Social.Progress["score0"]);
		Assert.Equal(100, Social.Progress["tar0"]);
		Assert.Equal(100, Social.Progress["character1"]);
		Assert.True(Game.GameOverStrikethroughs[0].gameObject.activeInHierarchy);
		// After 3.5 s the goals show their next tiers and the first strike-through is hidden.
		Play.Do("wait 3.5");
		Assert.Equal("Score 20 in one game", Game.GameOverGoals[0].text);
		Assert.Equal("Jump 2 cracked floes in one game", Game.GameOverGoals[1].text);
		Assert.Equal("Play with the SEAL", Game.GameOverGoals[2].text);
		Assert.False(Game.GameOverStrikethroughs[0].gameObject.activeInHierarchy);

		// Every goal done: all three stay struck through.
		Saver.SetInt("ScoreAchievement", 5);
		Saver.SetInt("CrackAchievement", 4);
		Saver.SetInt("TarAchievement", 4);
		Saver.SetInt("PlayerAchievement", 16);
		Play.Do("press GameOverPlay", "wait 1.2");
		Play.Hop();
		Play.Drown();
		foreach(UnityEngine.UI.Image Strike in Game.GameOverStrikethroughs) Assert.True(Strike.gameObject.activeInHierarchy);
		Assert.Equal(3, Social.Progress.Count);

	}

	[Fact]
	public void CrystalsStayWithinZeroAnd999999(){

		using Launch Play = new Launch();

		// Currency is clamped at both ends: below zero gives 0, and above the cap gives 999999.
		Play.Game.AddCurrency(-5);
		Assert.Equal(0, Saver.GetInt("Currency"));
		Play.Game.AddCurrency(2000000);
		Assert.Equal(999999, Saver.GetInt("Currency"));
		Assert.Equal("999999", Play.Game.MainCurrencyAmount.text);

	}

	[Fact]
	public void EnoughGoldDeductsOrOffersTheStore(){

		using Launch Play = new Launch();
		Play.Game.AddCurrency(100);

		Assert.True(Play.Game.EnoughGold(30));
		Assert.Equal(70, Saver.GetInt("Currency"));

		// Too little gold deducts nothing and opens the popup; PopupNo closes it without opening
		// the store.
		Assert.False(Play.Game.EnoughGold(500));
		Assert.Equal(70, Saver.GetInt("Currency"));
		Assert.True(Play.Host.Scene.Menus.PopupYes.gameObject.activeInHierarchy);
		Play.Do("press PopupNo");
		Assert.False(Play.Host.Scene.Menus.PopupMenu.activeInHierarchy);
		Assert.False(Play.Game.StoreMenu.activeInHierarchy);

	}

	[Fact]
	public void ACharacterCostsItsIndexSquaredTimesThirty(){

		using Launch Play = new Launch();

		Assert.Equal(0, Play.Game.PlayerCost(0));
		// The cost is 30 × index²: 30 × 9 = 270 and 30 × 256 = 7680.
		Assert.Equal(270, Play.Game.PlayerCost(3));
		Assert.Equal(7680, Play.Game.PlayerCost(16));

	}

	[Fact]
	public void PurchasesAddTheirAmountsAndTheDoublerDoublesPickups(){

		using Launch Play = new Launch();
		Game Game = Play.Game;

		Game.CompletePurchase("crystals0");
		Assert.Equal(1500, Saver.GetInt("Currency"));
		// crystals0 adds 1500 and crystals2 adds 50000, while an unknown id adds nothing.
		Game.CompletePurchase("crystals2");
		Assert.Equal(51500, Saver.GetInt("Currency"));
		Game.CompletePurchase("something else");
		Assert.Equal(51500, Saver.GetInt("Currency"));

		// The doubler adds no crystals but disables its store button. One collected crystal then
		// adds 2.
		Game.CompletePurchase("doubler");
		Assert.Equal(51500, Saver.GetInt("Currency"));
		Assert.False(Game.StoreDoubler.interactable);
		Game.StartCoroutine(Game.CollectCrystal((GameObject)UnityEngine.Object.Instantiate(Game.Crystal)));
		Play.Do("wait 0.5");
		Assert.Equal(51502, Saver.GetInt("Currency"));

	}

	[Fact]
	public void APurchaseGoesThroughOnlyWhenPaidAndRestoresWhatLasts(){

		using Launch First = new Launch();
		// The store does not pay by default, so buying fails and the popup says so.
		First.Do("press MainStore", "press StoreD");
		Assert.False(Menus.MadePurchase);
		Assert.False(Saver.GetBoolean("Doubler"));
		Assert.Equal("The purchase did not go through.", First.Host.Scene.Menus.PopupText.text);

		Billing.Store.Pays = true;
		try{
			First.Do("press PopupOK", "press StoreD", "press Store0");
		}finally{
			Billing.Store.Pays = false;
		}
		Assert.True(Saver.GetBoolean("MadePurchase"));

		using Launch Second = new Launch();
		Second.Do("press MainSettings", "press SettingsRestore");
		Assert.True(Saver.GetBoolean("Doubler"));
		Assert.Equal(0, Saver.GetInt("Currency"));
		Assert.True(Menus.MadePurchase && Saver.GetBoolean("MadePurchase"));

	}

	[Fact]
	public void TheServersTunesReplaceTheDefaults(){

		using Launch Play = new Launch();

		// The server's values replace the defaults, and unknown names give 0 or "".
		Assert.Equal(5, Menus.Tune("RunsBetweenAds"));
		Assert.Equal("Frosty%20Fox", Menus.TuneString("TuneWorldRecordName"));
		Assert.Equal(1500, Menus.Tune("TuneIAPAmount0"));
		Assert.Equal(0, Menus.Tune("NoSuchTune"));
		Assert.Equal("", Menus.TuneString("NoSuchTune"));

		// Where the server cannot be reached, the defaults stay.
		WWW.Handler = null;
		Play.Game.InitializeTune();
		Play.Host.Scene.Menus.StartCoroutine(Play.Host.Scene.Menus.DownloadTunes());
		Play.Do("wait 0.1");
		Assert.Equal(10, Menus.Tune("RunsBetweenAds"));

	}

	[Fact]
	public void TheHighScoreIsKeptOnlyWhenHigher(){

		using Launch Play = new Launch();

		Menus.HighScore("highScore", 5);
		// A lower score does not replace the kept 5, locally or in Social.
		Menus.HighScore("highScore", 3);
		Assert.Equal(5, Saver.GetInt("highScore"));
		Assert.Equal(5, Social.Scores["highScore"]);

	}

	[Fact]
	public void OnlyAScoreAboveTheWorldRecordIsSentAndKept(){

		using Launch First = new Launch();
		List<string> Sent = new List<string>();
		Func<string, WWWForm, string> Server = WWW.Handler;
		// Records each requested URL while the previous handler still answers.
		WWW.Handler = (Url, Form) => { Sent.Add(Url); return Server(Url, Form); };

		First.StartRun();
		First.Hop();
		First.Drown();
		// A score of 1 is not above the record, so nothing is sent.
		Assert.Empty(Sent);

		First.Do("press GameOverPlay", "wait 1.2");
		First.Hop();
		Game.Score = 30;
		First.Drown();
		// Score 30 sends exactly one GameOver.php request.
		Assert.Single(Sent, Url => Url.EndsWith("/GameOver.php"));
		Assert.Equal("30", First.Game.GameOverWorldRecordText.text);

		using Launch Second = First.Again();
		Assert.Equal(30, Menus.Tune("TuneWorldRecord"));
		Assert.Equal(Environment.UserName, Menus.NUnEscapeURL(Menus.TuneString("TuneWorldRecordName")));

	}

}
