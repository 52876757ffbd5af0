/*
 * Plays the game end to end through a Launch helper, which starts it and replays player commands
 * such as taps, button presses, swipes, waits and backgrounding. Each test then checks menus,
 * texts, saved values and what the engine stubs recorded, such as opened addresses, printed
 * leaderboards and reported scores. Every test owns its Launch in a using declaration, so it is
 * disposed when the test ends. The last test starts a second launch from the first to show that
 * saved state carries over. Static state that a test changes, Billing.Store.Pays and Console.Out,
 * is put back in finally blocks.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// One test for each job the game sets out to do, run from the start as a player would.
/// </summary>
public class JobTests{

	[Fact]
	public void LaunchShowsTheMainMenuAndBuildsTheWaterAndFloes(){

		using Launch Play = new Launch();
		Game Game = Play.Game;

		// A fresh launch is expected to show the main menu with no best score and zero crystals,
		// 360 pieces of water, 150 floes and only the first character visible.
		Assert.True(Game.MainMenu.activeInHierarchy);
		Assert.False(Game.MainBest.gameObject.activeInHierarchy);
		Assert.Equal("0", Game.MainCurrencyAmount.text);
		Assert.Equal(360, GameObject.Find("Water").transform.childCount);
		Assert.Equal(150, Play.Floes.Count);
		Assert.True(Game.Players[0].gameObject.activeInHierarchy);
		Assert.False(Game.Players[1].gameObject.activeInHierarchy);

		// The tap prompt is expected to appear only after a delay, and 1.5 seconds of waiting is
		// enough for it.
		Assert.False(Game.MainTap.gameObject.activeInHierarchy);
		Play.Do("wait 1.5");
		Assert.True(Game.MainTap.gameObject.activeInHierarchy);

	}

	[Fact]
	public void ARunSignsInStartsJumpsCollectsAndEndsInTheSea(){

		using Launch Play = new Launch();
		Game Game = Play.Game;

		// The first tap signs in, and the name equals the machine's user name because the stub
		// LocalUser signs in as that user. The main menu stays, and only the second tap starts the
		// run.
		Play.Do("tap");
		Assert.Equal(Environment.UserName, Menus.PlayerName);
		Assert.True(Game.MainMenu.activeInHierarchy);

		Play.Do("tap");
		Assert.True(Game.InGameMenu.activeInHierarchy);
		Assert.False(Game.MainMenu.activeInHierarchy);

		// The crystal copy is parented to floe 1, the one the first hop lands on. Afterwards the
		// test expects score 1 and one saved crystal.
		GameObject Crystal = (GameObject)UnityEngine.Object.Instantiate(Game.Crystal);
		Crystal.transform.SetParent(Play.Floes[1].transform);
		Play.Hop();
		Assert.Equal(1, Game.Score);
		Assert.Equal("1", Game.InGameScore.text);
		Assert.Equal(1, Saver.GetInt("Currency"));

		// A bobbing floe sooner or later goes under.
		Play.Hop(1);
		// Until keeps running frames until the game-over menu appears, and by then two hops have
		// been scored.
		Play.Until(() => Game.GameOverMenu.activeInHierarchy);
		Assert.Equal("2", Game.GameOverScoreText.text);

	}

	[Fact]
	public void GameOverShowsScoresAndGoalsAndLeadsOn(){

		using Launch Play = new Launch();
		Game Game = Play.Game;

		Play.StartRun();
		Play.Hop();
		Play.Drown();
		// After one hop and a drowning, both the run and the best read 1. The world record text
		// and its holder are the values this launch is expected to show.
		Assert.Equal("You landed in the sea. Try again!", Play.Host.Scene.Menus.PopupText.text);
		Assert.Equal("1", Game.GameOverScoreText.text);
		Assert.Equal("1", Game.GameOverBestText.text);
		Assert.Equal("25", Game.GameOverWorldRecordText.text);
		Assert.Equal("by: Frosty Fox", Game.GameOverWorldRecordName.text);
		Assert.Equal("Score 10 in one game", Game.GameOverGoals[0].text);
		Assert.Equal("Play with the PENGUIN", Game.GameOverGoals[2].text);

		// The popup has to be dismissed first, and the 1.2-second wait covers the switch into the
		// in-game menu.
		Play.Do("press PopupOK", "press GameOverPlay", "wait 1.2");
		Assert.True(Game.InGameMenu.activeInHierarchy);
		Play.Hop();
		Assert.Equal(1, Game.Score);

		Play.Drown();
		Play.Do("press GameOverPlayer", "wait 1.2");
		Assert.True(Game.PlayerMenu.activeInHierarchy);

	}

	[Fact]
	public void PauseCountsDownToResumeAndLeadsToTheMainMenu(){

		using Launch Play = new Launch();
		Game Game = Play.Game;

		Play.StartRun();
		Play.Hop();
		Play.Do("press InGamePause");
		Assert.True(Game.PauseMenu.activeInHierarchy);
		Assert.False(Game.InGameMenu.activeInHierarchy);

		Play.Do("press PausePlay");
		// The countdown's first step shows at once and its second after 1.1 seconds. The in-game
		// menu returns 2 seconds later, 3.1 seconds after Play was pressed.
		Assert.True(Game.PauseCountdowns[0].activeInHierarchy);
		Play.Do("wait 1.1");
		Assert.True(Game.PauseCountdowns[1].activeInHierarchy);
		Play.Do("wait 2");
		Assert.True(Game.InGameMenu.activeInHierarchy);
		Assert.False(Game.PauseMenu.activeInHierarchy);

		// Going to the background during a run is expected to open the pause menu.
		Play.Do("background");
		Assert.True(Game.PauseMenu.activeInHierarchy);
		Play.Do("foreground", "press PauseMainMenu", "wait 1.2");
		Assert.True(Game.MainMenu.activeInHierarchy);

	}

	[Fact]
	public void CharactersAreBrowsedUnlockedAndChosen(){

		using Launch Play = new Launch();
		Game Game = Play.Game;

		Play.Do("press MainPlayer", "wait 0.5");
		Assert.Equal("BEAR", Game.PlayerName.text);
		Assert.True(Game.PlayerPlay.gameObject.activeInHierarchy);

		// Which character the swipe lands on is read from PlayerVisible rather than assumed, and
		// it is only required not to be the first (index 0).
		Play.Do("swipe -200", "wait 1.5");
		int Shown = Play.Get<int>("PlayerVisible");
		Assert.NotEqual(0, Shown);
		Assert.Equal(Game.PlayerNames[Shown], Game.PlayerName.text);
		Assert.Equal(Game.PlayerCost(Shown).ToString(), Game.PlayerUnlockCost.text);

		// With no crystals, agreeing to the unlock is expected to lead to the store.
		Play.Do("press PlayerUnlock", "press PopupYes", "wait 0.1");
		Assert.True(Game.StoreMenu.activeInHierarchy);

		Game.AddCurrency(1000);
		// With 1000 crystals, the unlock goes through with no popup answer, and exactly
		// PlayerCost(Shown) is taken.
		Play.Do("press StoreBack", "press MainPlayer", "swipe -200", "wait 1.5", "press PlayerUnlock", "wait 0.1");
		Assert.Equal(1000 - Game.PlayerCost(Shown), Saver.GetInt("Currency"));
		Play.Do("press PlayerPlay");
		Assert.Equal(Shown, Saver.GetInt("ChosenPlayer"));
		Assert.True(Game.MainMenu.activeInHierarchy);

	}

	[Fact]
	public void TheStoreShowsPricesAndSellsOnlyWhenPaid(){

		using Launch Play = new Launch();
		Game Game = Play.Game;

		Play.Do("press MainStore");
		Assert.Equal("+1500", Game.StoreTotals[0].text);
		Assert.Equal("$0.99", Game.StoreCost0.text);

		Play.Do("press Store1");
		Assert.Equal(0, Saver.GetInt("Currency"));
		Assert.True(Play.Host.Scene.Menus.PopupMenu.activeInHierarchy);

		// Pays is static, so finally resets it even when Do throws, so that other tests stay
		// unpaid.
		Billing.Store.Pays = true;
		try{
			Play.Do("press PopupOK", "press Store1", "press StoreD");
		}finally{
			Billing.Store.Pays = false;
		}
		// Store1 and StoreD have both been bought, and together they are expected to give 5000
		// crystals and disable the doubler.
		Assert.Equal(5000, Saver.GetInt("Currency"));
		Assert.False(Game.StoreDoubler.interactable);

	}

	[Fact]
	public void SettingsToggleSoundOpenHelpAndTheStore(){

		using Launch Play = new Launch();
		Game Game = Play.Game;

		// Muting sets the listener volume to 0 and saves MuteIt, and a second press restores a
		// volume of 1.
		Play.Do("press MainSettings", "press SettingsMusic");
		Assert.Equal(0, AudioListener.volume);
		Assert.True(Saver.GetBoolean("MuteIt"));
		Play.Do("press SettingsMusic");
		Assert.Equal(1, AudioListener.volume);

		Play.Do("press SettingsHelp");
		// Index 0 assumes that no address was opened earlier in this launch.
		Assert.Equal("http://studio.example/" + App.EvbebexURL + "/support/", Application.OpenedURLs[0]);

		Play.Do("press SettingsRemoveAds");
		Assert.True(Game.StoreMenu.activeInHierarchy);
		Play.Do("press StoreBack", "press MainSettings", "press SettingsBack");
		Assert.True(Game.MainMenu.activeInHierarchy);

	}

	[Fact]
	public void MoreOpensTheStudiosPages(){

		using Launch Play = new Launch();

		Play.Do("press MainMore", "press MoreGames");
		Assert.Equal("http://studio.example/" + App.EvbebexURL + "/games/", Application.OpenedURLs[0]);
		Play.Do("press MoreBack");
		Assert.True(Play.Game.MainMenu.activeInHierarchy);

	}

	[Fact]
	public void AFilmReelOffersAVideoThatPaysCrystals(){

		using Launch Play = new Launch();
		Game Game = Play.Game;

		// After three games, with a video ready, a reel may lie on a floe.
		Saver.SetInt("GamesPlayed", 3);
		// Unlike the engine, a seed here repeats this stub's own sequence from System.Random, not
		// the engine's numbers for that seed.
		UnityEngine.Random.InitState(5);
		Func<bool> ReelOnFirstFloe = () => Launch.HasChildOnLayer(Play.Floes[1], 13);
		// The loop regenerates the floes up to 400 times until floe 1 has a child on layer 13.
		for(int i=0;i<400 && !ReelOnFirstFloe();i++) Game.GenerateLedges();
		Assert.True(ReelOnFirstFloe());

		Play.StartRun();
		Play.Hop();
		Play.Drown();
		Assert.True(Game.GameOverVideo.gameObject.activeInHierarchy);

		Play.Do("press GameOverVideo");
		Assert.True(Game.VideoCompleteMenu.activeInHierarchy);
		Play.Do("wait 3.5");
		int Paid = Saver.GetInt("Currency");
		// The payment is random, so only its range is checked, along with the text showing exactly
		// that amount.
		Assert.InRange(Paid, 10, 29);
		Assert.Equal("+" + Paid, Game.VideoCompleteText.text);

		Play.Do("press VideoCompleteExit");
		Assert.True(Game.GameOverMenu.activeInHierarchy);

	}

	[Fact]
	public void RatingTheAppPaysTenCrystalsOnce(){

		using Launch Play = new Launch();
		Game Game = Play.Game;

		Saver.SetInt("GamesPlayed", 3);
		Play.StartRun();
		Play.Hop();
		Play.Drown();
		Play.Do("press GameOverRate");
		Assert.StartsWith("market://", Application.OpenedURLs[0]);
		Assert.Equal(10, Saver.GetInt("Currency"));

		Play.Do("press GameOverPlay", "wait 1.2");
		Play.Hop();
		Play.Drown();
		Assert.False(Game.GameOverRate.gameObject.activeInHierarchy);

	}

	[Fact]
	public void AwardsAndBoardsShowWhatWasReported(){

		using Launch Play = new Launch();

		Play.StartRun();
		Play.Hop();
		Play.Drown();
		Play.Do("press GameOverMainMenu", "wait 1.2");

		// Console.Out is swapped so that the lines the stub Social prints for boards and awards
		// can be read, and finally restores it for later tests.
		TextWriter Before = Console.Out;
		StringWriter Printed = new StringWriter();
		Console.SetOut(Printed);
		try{
			Play.Do("press MainBoards", "press MainAwards");
		}finally{
			Console.SetOut(Before);
		}
		Assert.Contains("highScore: 1", Printed.ToString());
		Assert.Contains("playerscore0: 1", Printed.ToString());
		Assert.Contains("achievements", Printed.ToString());

	}

	[Fact]
	public void AnInterstitialComesEverySoManyRunsUnlessSomethingWasBought(){

		using Launch Play = new Launch();
		// The counter is static and may carry over from earlier tests, so counts are compared with
		// its value at the start.
		int Shown = Heyzap.HZInterstitialAd.Shown;

		Play.StartRun();
		Play.Hop();
		// Setting RunsThisSession to 8 just before drowning makes this game over show an
		// interstitial, after which the count is back to 0.
		Play.Set("RunsThisSession", 8);
		Play.Drown();
		Assert.Equal(Shown + 1, Heyzap.HZInterstitialAd.Shown);
		Assert.Equal(0, Play.Get<int>("RunsThisSession"));

		// Once a purchase is flagged, the same setup shows no further interstitial.
		Menus.MadePurchase = true;
		Play.Do("press GameOverPlay", "wait 1.2");
		Play.Hop();
		Play.Set("RunsThisSession", 8);
		Play.Drown();
		Assert.Equal(Shown + 1, Heyzap.HZInterstitialAd.Shown);

	}

	[Fact]
	public void WhatIsSavedIsThereAtTheNextLaunch(){

		using Launch First = new Launch();
		First.Game.ChoosePlayer(1);
		First.StartRun();
		First.Hop();
		First.Drown();
		First.Game.AddCurrency(500);
		string Crystals = First.Game.MainCurrencyAmount.text;
		Saver.Set("PlayerUnlocked1", true);
		First.Do("press GameOverMainMenu", "wait 1.2", "press MainSettings", "press SettingsMusic");

		using Launch Second = First.Again();
		Assert.Equal(Environment.UserName, Menus.PlayerName);
		Assert.Equal("BEST: 1", Second.Game.MainBest.text);
		Assert.Equal(Crystals, Second.Game.MainCurrencyAmount.text);
		Assert.True(Second.Game.Players[1].gameObject.activeInHierarchy);
		Assert.True(Saver.GetBoolean("PlayerUnlocked1"));
		Assert.Equal(0, AudioListener.volume);
		Assert.Equal(2, Saver.GetInt("PlayerAchievement"));

	}

}
