using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game the way the Player does, on a new device or as a restart of the last one, and
/// clicks as a player would.
/// </summary>
public class Harness
{
    public static readonly string Folder = Path.Combine(Path.GetTempPath(), "rpg-module-tests-" + Environment.ProcessId);
    public readonly Player.Scene Scene = new Player.Scene();
    public readonly StringWriter Log = new StringWriter();
    /// <summary>
    /// A closed port on this machine: the game's web requests get no answer.
    /// </summary>
    public static readonly IWebProxy Offline = new WebProxy("http://127.0.0.1:9");

    static Harness()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Folder, "prefs.json"));
    }

    /// <summary>
    /// The game's web requests go through the web proxy; by default they get no answer.
    /// </summary>
    public Harness(bool newDevice = true, bool closeInformations = true, IWebProxy web = null)
    {
        Engine.Shutdown();
        HttpClient.DefaultProxy = web ?? Offline;
        if (newDevice)
        {
            PlayerPrefs.DeleteAll();
            File.Delete(Path.Combine(Folder, "database.json"));
            TestStore.Receipts.Clear();
        }
        // What a new process starts without.
        SetStatic(typeof(Saver.GameProgress), "Instance", null);
        SetStatic(typeof(Saver.Story), "Instances", new Dictionary<string, Saver.Story>());
        Console.SetError(Log);
        Engine.Errors.Clear();
        Scene.Start();
        if (newDevice && closeInformations)
        {
            Click("OK");
        }
    }

    public string Screen { get { return Scene.Screen(); } }

    /// <summary>
    /// The text of the shown Text component that contains the label, with its colour tags.
    /// </summary>
    public static string RichText(string label)
    {
        return Engine.Scene.SelectMany(Player.Scene.Descendants).Where(g => g.activeInHierarchy)
            .Select(g => g.GetComponent<UnityEngine.UI.Text>()).First(t => t != null && t.text.Contains(label)).text;
    }

    public static Dictionary<string, object> Database
    {
        get { return (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(Folder, "database.json"))); }
    }

    public Harness Restart()
    {
        Scene.Quit();
        return new Harness(false);
    }

    /// <summary>
    /// Clicks the nth clickable button whose label contains the text.
    /// </summary>
    public void Click(string label, int nth = 0)
    {
        var numbers = Regex.Matches(Screen, @"^(?:> )?\[(\d+)\] (.*)$", RegexOptions.Multiline)
            .Where(m => m.Groups[2].Value.Contains(label)).Select(m => m.Groups[1].Value).ToList();
        Assert.True(numbers.Count > nth, "No button '" + label + "' on the screen:\n" + Screen);
        Scene.Command(numbers[nth]);
    }

    public void Clicks(params string[] labels)
    {
        foreach (var label in labels)
        {
            Click(label);
        }
    }

    /// <summary>
    /// From the module list into the first encounter of the free module.
    /// </summary>
    public void StartForest()
    {
        Clicks("Play short adventure.", "Continue", "Continue");
    }

    /// <summary>
    /// The free module from the list to its "home" ending; the end-game popup is closed.
    /// </summary>
    public void PlayForestHome()
    {
        StartForest();
        Clicks("Look around.", "OK", "Enter the forest.", "Go left.", "OK", "OK", "Build a raft.", "OK", "Rest in the hut.", "OK", "OK");
    }

    public static void SetStatic(Type type, string field, object value)
    {
        type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
    }

    public static void Set(object target, string field, object value)
    {
        var type = target.GetType();
        while (type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) == null)
        {
            type = type.BaseType;
        }
        type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    /// <summary>
    /// A Game that is not started, whose translations give back their keys, for the rules that
    /// read Game.Me.
    /// </summary>
    public static Game DummyGame()
    {
        Engine.Shutdown();
        var gameObject = new GameObject("Game");
        gameObject.SetActive(false);
        Game.Me = gameObject.AddComponent<Game>();
        Game.Me.T9Gui = Game.Me.T9Modules = Game.Me.T9Game = new DummyT9();
        return Game.Me;
    }
}
