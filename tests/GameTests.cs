using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// The game's jobs, played through the Player's scene with clicks and keys.
/// </summary>
public class GameTests
{
    [Fact]
    public void FirstStartShowsTheInformationsOnceAndListsTheModules()
    {
        // Keeps open the informations popup that the first start shows; after a restart it does
        // not come back.
        var game = new Harness(closeInformations: false);
        Assert.Contains("The language is English.", game.Screen);
        Assert.Contains("Initializing store with products: full.castle", game.Log.ToString());
        game.Click("OK");
        foreach (var row in new[] { "The Dark Forest", "The Long Castle", "The Tower" })
        {
            Assert.Contains(row, game.Screen);
        }
        game = game.Restart();
        Assert.DoesNotContain("The language is English.", game.Screen);
        Assert.Contains("The Dark Forest", game.Screen);
    }

    [Fact]
    public void MachineLanguageIsTakenWhenNoneIsSaved()
    {
        var culture = CultureInfo.CurrentUICulture;
        // The stub maps the two-letter UI language to SystemLanguage, so pl-PL gives Polish; the
        // culture is restored because it stays set on this thread for later tests.
        CultureInfo.CurrentUICulture = new CultureInfo("pl-PL");
        try
        {
            Assert.Contains("Moduł RPG Lite", new Harness().Screen);
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
        }
    }

    [Fact]
    public void InformationPopupOpensItsLinks()
    {
        var game = new Harness();
        game.Clicks("Informations", "Discord channel", "Informations", "Write an e-mail", "Informations", "Download the full version");
        var log = game.Log.ToString();
        Assert.Contains("OpenURL: https://discord.gg/EXAMPLE", log);
        // The subject and body are URL-escaped: a space as %20, a comma as %2C.
        Assert.Contains("OpenURL: mailto:author@mail.example?subject=RPG%20module&body=Hello%2C", log);
        Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=com.example.rpgModuleFull", log);
        game.Click("Informations");
        Assert.Contains("This is the demo: paid adventures end after 5 answers.", game.Screen);
    }

    [Fact]
    public void ChangingTheLanguageRebuildsTheListAndIsSaved()
    {
        var game = new Harness();
        game.Clicks("Informations", "Zmień na język Polski.");
        Assert.Contains("Wybrany język: Polski.", game.Screen);
        game.Click("OK");
        Assert.Contains("Mroczny Las", game.Screen);
        Assert.Contains("Wieża", game.Screen);
        // The castle module is not listed in Polish.
        Assert.DoesNotContain("Długi Zamek", game.Screen);
        game = game.Restart();
        Assert.Contains("Moduł RPG Lite", game.Screen);
        Assert.DoesNotContain("Wybrany język", game.Screen);
    }

    [Fact]
    public void SettingsAreToggledSavedAndShownAgain()
    {
        var game = new Harness();
        game.Click("Settings");
        Assert.Contains("Music on", game.Screen);
        Assert.Contains("Hints on", game.Screen);
        Assert.Contains("Orientation portrait", game.Screen);
        // The first Turn off is for music, the second for hints; Change flips the orientation to
        // landscape.
        game.Clicks("Turn off", "Turn off", "Change");
        Assert.False(Game.Me.GetComponent<AudioSource>().enabled);
        Assert.Equal(ScreenOrientation.LandscapeLeft, UnityEngine.Screen.orientation);
        game = game.Restart();
        game.Click("Settings");
        Assert.Contains("Music off", game.Screen);
        Assert.Contains("Hints off", game.Screen);
        Assert.Contains("Orientation horizontal", game.Screen);
        game.Click("Change");
        Assert.Equal(ScreenOrientation.Portrait, UnityEngine.Screen.orientation);
    }

    [Fact]
    public void ModuleInformationsTellVersionAuthorsMusicAndTranslators()
    {
        var game = new Harness();
        // Index 2 picks the Informations button of The Long Castle row, index 1 that of The Dark
        // Forest.
        game.Click("Informations", 2);
        var castle = game.Screen;
        Assert.Contains("The demo of this adventure ends after 5 answers.", castle);
        Assert.Contains("Download the full version", castle);
        Assert.Contains("Authors of this adventure: Jan Example", castle);
        Assert.Contains("Music by Piotr Example", castle);
        Assert.Contains("Licence: http://licence.example/cc-by", castle);
        game.Click("Music: http://music.example/castle");
        Assert.Contains("OpenURL: http://music.example/castle", game.Log.ToString());
        game.Click("Informations", 1);
        Assert.Contains("A short adventure, free to play to its end.", game.Screen);
        Assert.Contains("Translation to english: Ewa Example", game.Screen);
        Assert.Contains("Special thanks: the testers of the forest", game.Screen);
    }

    [Fact]
    public void PlayingTheFreeModuleReachesAnEndingAndSavesIt()
    {
        var game = new Harness();
        game.Click("Play short adventure.");
        Assert.Contains("A traveller with a lantern.", game.Screen);
        game.Click("Continue");
        Assert.Contains("Health, you have 3 - zero is death. How much more you can take.", game.Screen);
        Assert.Contains("Mood, you have calm. How you feel.", game.Screen);
        game.Click("Continue");
        Assert.Contains("You stand at the edge of a dark forest.\nBirds are singing.", game.Screen);
        // An answer not yet taken is drawn in the normal color; once taken it is drawn in the seen
        // color.
        Assert.Contains("<color=" + Config.Colors.Normal + ">Look around.", Harness.RichText("Look around."));
        game.Clicks("Look around.");
        Assert.Contains("Mood => happy\nThe sunlight cheers you up.", game.Screen);
        game.Clicks("OK");
        Assert.Contains("<color=" + Config.Colors.Seen + ">Enter the forest.", Harness.RichText("Enter the forest."));
        game.Clicks("Enter the forest.");
        Assert.Contains("Having looked around, you notice footprints going left.", game.Screen);
        Assert.Contains("[Mood = happy]: Sing a happy song.", game.Screen);
        game.Clicks("Go left.", "OK");
        Assert.Contains("Health -1\nThe icy spray chills you.", game.Screen);
        game.Clicks("OK");
        Assert.Contains("At least you came here unharmed.", game.Screen);
        Assert.Contains("[easy test for health] Swim across.", game.Screen);
        game.Clicks("Build a raft.", "OK");
        Assert.Contains("Your raft drifts away behind you.", game.Screen);
        game.Clicks("Rest in the hut.", "OK");
        // The forest has three endings; reaching the first is announced as new and counted once in
        // the story's save.
        Assert.Contains("New ending! You have found 1 of 3 endings.\n\nRested, you find your way home.", game.Screen);
        game.Clicks("OK");
        Assert.Contains("You finished your first adventure!", game.Screen);
        game.Clicks("OK");
        Assert.Contains("Endings found: 1 of 3", game.Screen);
        Assert.Equal(1, Saver.Story.GetInstance("forest").EndingsIds["end.home"]);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ZeroIsDeathParameterEndsTheRun()
    {
        var game = new Harness();
        game.StartForest();
        game.Clicks("Enter the forest.", "Go right, through the thorns.");
        Assert.Contains("Health -1", game.Screen);
        game.Clicks("OK");
        Assert.Contains("Health\n2", game.Screen);
        game.Clicks("Push through.", "OK");
        Assert.Contains("Your Health fell to zero.\n\nThe forest keeps you forever.", game.Screen);
        Assert.Contains("The end.", game.Screen);
    }

    [Fact]
    public void UnavailableAnswerIsGreyedAndExplained()
    {
        var game = new Harness();
        game.StartForest();
        game.Click("Enter the forest.");
        // The answer text is hidden as ??? because it needs the happy mood and has not been seen.
        Assert.Contains("[Mood = happy]:  [unavailable] ???", game.Screen);
        game.Click("[unavailable]");
        Assert.Contains("Your parameters do not allow this answer.\n\nYou have not seen this answer yet.", game.Screen);
    }

    [Fact]
    public void HintsShowTheEffectsOfUsedAnswers()
    {
        var game = new Harness();
        game.PlayForestHome();
        game.Clicks("OK", "Play short adventure.", "Continue", "Continue");
        Assert.Contains("Look around. [Mood happy]", game.Screen);
        game.Scene.Command("esc");
        game.Clicks("Settings", "Turn off", "Turn off", "OK", "Play short adventure.", "Start from fresh", "Continue", "Continue");
        Assert.DoesNotContain("[Mood happy]", game.Screen);
    }

    [Fact]
    public void DemoEndsAfterTheAnswerLimitWithTheFullGameSuggestion()
    {
        var game = new Harness();
        game.Clicks("Play demo.", "Continue", "Continue");
        // The limit's answers lead up to hall 6; the one after it ends the demo.
        for (int i = 1; i <= Config.DemoAnswerLimit; i++)
        {
            game.Click("Walk on.");
        }
        Assert.Contains("Hall number 6", game.Screen);
        game.Click("Walk on.");
        Assert.Contains("This is the end of the demo. Get the full version to play on.", game.Screen);
        game.Click("Download the full version");
        Assert.Contains("OpenURL: " + Config.RpgModuleFullUrl, game.Log.ToString());
    }

    [Fact]
    public void EscapeSavesTheRunAndPlayAgainOffersToContinue()
    {
        var game = new Harness();
        game.StartForest();
        game.Clicks("Look around.", "OK", "Enter the forest.");
        game.Scene.Command("esc");
        Assert.Contains("The Dark Forest", game.Screen);
        game.Click("Play short adventure.");
        // Escape saved the run after two encounters, ending at the fork.
        Assert.Contains("You have a saved game, 2 encounters deep: The path forks.", game.Screen);
        game.Click("Continue");
        Assert.Contains("The path forks.", game.Screen);
        Assert.Contains("Mood\nhappy", game.Screen);
        game = game.Restart();
        game.Click("Play short adventure.");
        game.Click("Start from fresh");
        game.Click("Continue");
        Assert.Contains("Mood, you have calm.", game.Screen);
    }

    [Fact]
    public void PermanentParameterCarriesOverAndCanBeReset()
    {
        var game = new Harness();
        game.PlayForestHome();
        game.Clicks("OK", "Play short adventure.", "Continue");
        Assert.Contains("Wisdom, you have 1 - permanent.", game.Screen);
        game.Click("(i)");
        Assert.Contains("This parameter is permanent: it carries over to your next adventures.\n\nYou start with 0 of wisdom; now you have 1, at most 1.", game.Screen);
        game.Clicks("OK", "(?)");
        Assert.Contains("Reset brings the permanent parameters back to their start values.", game.Screen);
        game.Clicks("Back", "Continue");
        Assert.Contains("Your old wisdom whispers: the left path is safe.", game.Screen);
        game.Clicks("Enter the forest.", "Go left.");
        // Wisdom is already at its maximum of 1, so the second gain only reports itself.
        Assert.Contains("Wisdom + 1\n(already gained once)", game.Screen);
        game.Scene.Command("esc");
        game.Clicks("Play short adventure.", "Start from fresh", "Continue", "Reset");
        Assert.Contains("Wisdom, you have 0 - permanent.", game.Screen);
    }

    [Fact]
    public void EndingsOverviewListsFoundAndMissingEndings()
    {
        var game = new Harness();
        game.PlayForestHome();
        game.Clicks("OK", "Play short adventure.");
        game.Click("Endings found: 1 of 3 (33%)");
        // One of three is shown as 33%; the found ending is number 2 in the list.
        Assert.Contains("You found 1 of 3 endings (33%) in The Dark Forest.\n1. not found yet\n\n2. found\nRested, you find your way home.\n3. not found yet", game.Screen);
    }

    [Fact]
    public void SwipesMoveThroughThePopupAndActivate()
    {
        var game = new Harness();
        game.Click("Settings");
        game.Scene.Command("swipe down");
        game.Scene.Command("swipe down");
        // Only one answer carries the > selection mark, even after two moves down.
        Assert.Single(Regex.Matches(game.Screen, "^> ", RegexOptions.Multiline));
        game.Scene.Command("swipe up");
        game.Scene.Command("swipe down");
        game.Scene.Command("swipe right");
        Assert.Contains("Music off", game.Screen);
        game.Scene.Command("swipe left");
        Assert.DoesNotContain("Music off", game.Screen);
        game.StartForest();
        game.Click("Enter the forest.");
        game.Click("Go left.");
        game.Scene.Command("swipe left");
        Assert.Contains("The icy spray chills you.", game.Screen);
        game.Scene.Command("swipe left");
        Assert.Contains("At least you came here unharmed.", game.Screen);
        Assert.DoesNotContain("OK", game.Screen);
    }

    [Fact]
    public void StoreRestoresNothingSoThePaidModuleStaysDemo()
    {
        var game = new Harness();
        Assert.Contains("Play demo.", game.Screen);
        // Restoring purchases at start is marked done, yet the store restored nothing, so buying
        // without a receipt leaves the demo.
        Assert.Equal(1, PlayerPrefs.GetInt("restoredPurchases"));
        Game.Me.Purchaser.Buy(Game.Me.Modules.First(m => m.Id == "castle"));
        Assert.Contains("Play demo.", game.Scene.Screen());
    }

    [Fact]
    public void RestoredReceiptUnlocksTheModuleForGood()
    {
        // The first harness is quit and all preferences wiped, so the next start has no saved
        // purchase and takes it from the receipt.
        new Harness().Scene.Quit();
        PlayerPrefs.DeleteAll();
        TestStore.Receipts.Add("full.castle");
        var game = new Harness(newDevice: false);
        game.Click("OK");
        Assert.Contains("Play full version.", game.Screen);
        Assert.Equal(1, PlayerPrefs.GetInt("bought.castle"));
        TestStore.Receipts.Clear();
        // With the receipts gone the restart still shows the full version, taken from the saved
        // bought.castle flag.
        game = game.Restart();
        Assert.Contains("Play full version.", game.Screen);
        Assert.DoesNotContain("Play demo.", game.Screen);
    }

    [Fact]
    public void ReportedPurchaseUnlocksTheModule()
    {
        var game = new Harness();
        TestStore.ReportPurchase("full.castle");
        game.Scene.Settle();
        Assert.Contains("The adventure The Long Castle is unlocked. Enjoy!", game.Screen);
        Assert.Contains("Play full version.", game.Screen);
        Assert.Contains("Analytics event: purchase full.castle=NonConsumable", game.Log.ToString());
    }

    [Fact]
    public void StatisticsCountRunsAndShowInTheRowsAtTheNextStart()
    {
        var game = new Harness();
        game.PlayForestHome();
        // The database key spells the dot in end.home as _dot_.
        var forest = (Dictionary<string, object>)((Dictionary<string, object>)Harness.Database["adventures"])["forest"];
        Assert.Equal(1L, forest["started"]);
        Assert.Equal(1L, forest["finished"]);
        Assert.Equal(1L, ((Dictionary<string, object>)forest["endings"])["end_dot_home"]);
        Assert.Contains("Analytics event: forest New=end.home", game.Log.ToString());
        // Two more runs end by swimming, so after the restart the row shows 2 of 3 endings.
        game.Clicks("OK", "Play short adventure.", "Continue", "Continue", "Enter the forest.", "Go left.", "OK", "OK", "Swim across.", "OK");
        game.Clicks("Play short adventure.", "Continue", "Continue", "Enter the forest.", "Go left.", "OK", "OK", "Swim across.", "OK");
        game = game.Restart();
        var row = "The Dark Forest\nInside: a forest, a river and three endings.\nEndings found: 2 of 3\nThe most popular adventure!\nDifficulty: easy";
        // The statistics come on another thread, as the database's answers do.
        for (int i = 0; i < 100 && !game.Screen.Contains(row); i++)
        {
            game.Scene.Settle();
        }
        Assert.Contains(row, game.Screen);
    }

    [Fact]
    public void DeveloperSequenceUnlocksTheLockedRow()
    {
        var game = new Harness();
        Assert.Contains("( Play short adventure. )", game.Screen);
        // The developer sequence is typed in two parts; it unlocks the tower row without showing
        // the premiere text.
        game.Scene.Command("type 1.0");
        game.Scene.Command("type 7");
        Assert.DoesNotContain("Premiere on", game.Screen);
        // Index 1 is the second Play short adventure. button, the one in the tower row.
        game.Click("Play short adventure.", 1);
        Assert.Contains("A climber at the foot of a tower.", game.Screen);
    }

    [Fact]
    public void ClicksAmbientAndEncounterSoundsPlay()
    {
        var game = new Harness();
        game.Scene.Buttons().First().onClick.Invoke();
        Assert.Contains(Engine.Scene, t => t.name.StartsWith("Sound paper") && t.GetComponent<AudioSource>().isPlaying);
        game.Scene.Settle();
        Assert.DoesNotContain(Engine.Scene, t => t.name.StartsWith("Sound paper"));
        game.Clicks("OK", "Play short adventure.");
        var music = Game.Me.GetComponent<AudioSource>();
        Assert.Equal("silence", music.clip.name);
        var volume = music.volume;
        // About two seconds of frames: the music fades up to 0.7 and the fading component removes
        // itself.
        for (int i = 0; i < 130; i++)
        {
            Engine.Frame();
        }
        Assert.True(music.volume > volume && Math.Abs(music.volume - 0.7f) < 0.01f);
        Assert.Null(Game.Me.GetComponent<SlowlyMuteAudioSource>());
        game.Clicks("Continue", "Continue");
        Assert.True(Game.Me.PanelDialogue.GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void EscapeOnTheModuleListQuits()
    {
        var game = new Harness();
        game.Scene.Command("esc");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void PlayerPlaysAModuleToItsEndFromPipedInput()
    {
        new Harness(closeInformations: false).Scene.Quit();
        PlayerPrefs.DeleteAll();
        // Clears the cached progress instance so Main reads the wiped preferences afresh.
        Harness.SetStatic(typeof(Saver.GameProgress), "Instance", null);
        var output = new System.IO.StringWriter();
        // Each line is a menu choice number read by the player from standard input, one per step
        // to the home ending.
        Console.SetIn(new System.IO.StringReader("6\n4\n1\n3\n2\n1\n1\n1\n2\n1\n1\n1\n1\n1\n"));
        Console.SetOut(output);
        Player.Program.Main();
        Assert.Contains("New ending! You have found 1 of 3 endings.\n\nRested, you find your way home.", output.ToString());
    }
}

/// <summary>
/// The premiere lock against the time service replacement.
/// </summary>
public class PremiereTests
{
    private static string LockText(DateTime? serverTime)
    {
        var web = Harness.Offline;
        if (serverTime.HasValue)
        {
            // Port 0 lets the system pick a free port; the game's web requests reach the time
            // server through it as a proxy.
            var server = TimeServer.Program.Start(0, () => serverTime.Value);
            web = new WebProxy("http://" + server.LocalEndpoint);
        }
        var game = new Harness(web: web);
        return game.Screen;
    }

    [Fact]
    public void CountdownWithTheTimeServer()
    {
        // Three and a half days before the premiere show as 3 days, so the count drops the part
        // day.
        Assert.Contains("] Premiere on 1.01.2099 12:00:00, in 3 days.", LockText(new DateTime(2098, 12, 29)));
    }

    [Fact]
    public void NoInternetTextWithoutAnAnswer()
    {
        Assert.Contains("] Premiere on 1.01.2099 12:00:00. No internet connection, so the time left is unknown.", LockText(null));
    }

    [Fact]
    public void LockHidesAfterThePremiereAndRemembersIt()
    {
        var screen = LockText(new DateTime(2099, 2, 1));
        Assert.DoesNotContain("Premiere on", screen);
        // Once past the premiere, the game keeps the flag in preferences.
        Assert.Equal(1, PlayerPrefs.GetInt("tower.isAfterPremiere"));
    }
}
