using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the jobs rest on: loading, translations, progress and the helpers.
/// </summary>
public class RulesTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh dummy game and empty
    /// prefs.
    /// </summary>
    public RulesTests()
    {
        Harness.DummyGame();
        PlayerPrefs.DeleteAll();
    }

    private static XmlNodeList Nodes(string xml, string tag)
    {
        var doc = new XmlDocument();
        doc.LoadXml(xml);
        return doc.GetElementsByTagName(tag);
    }

    /// <summary>
    /// The module and its story, loaded as PanelPlayBuyButtons.StartModule loads them.
    /// </summary>
    private static Story LoadStory(string id)
    {
        var module = XmlLoader.LoadModules(Nodes(Resources.Load<TextAsset>("modules").text, "module")).First(m => m.Id == id);
        var doc = new XmlDocument();
        doc.LoadXml(Resources.Load<TextAsset>(id + "/model").text);
        // Non-greedy and Singleline: comments spanning lines are removed, and any text between two
        // comments stays.
        doc.InnerXml = Regex.Replace(doc.InnerXml, @"(<!--.*?-->)", string.Empty, RegexOptions.Singleline);
        Game.Me.T9Game = new T9(id + "/translations", Language.En);
        var preset = XmlLoader.LoadPreset(doc.GetElementsByTagName("preset")[0]);
        var encountersXml = doc.GetElementsByTagName("encounters")[0].ChildNodes;
        var encounters = XmlLoader.LoadChildrenOfEncounter(id, encountersXml, preset, XmlLoader.LoadOnlyEncounters(encountersXml));
        // The story starts at the first child of encounters.
        return new Story(id, preset, encounters, encounters[encountersXml[0].Attributes["id"].Value], module);
    }

    private static Story LoadEncounters(string encounters, string parameters = "")
    {
        var doc = new XmlDocument();
        // Only a minimal model is wrapped around the encounters, with the given parameters inside
        // a fixed preset with id 't'.
        doc.LoadXml("<model><preset id='t' text='t' img='i' sound='s'>" + parameters + "</preset><encounters>" + encounters + "</encounters></model>");
        var preset = XmlLoader.LoadPreset(doc.GetElementsByTagName("preset")[0]);
        var encountersXml = doc.GetElementsByTagName("encounters")[0].ChildNodes;
        var loaded = XmlLoader.LoadChildrenOfEncounter("t", encountersXml, preset, XmlLoader.LoadOnlyEncounters(encountersXml));
        return new Story("t", preset, loaded, loaded.Values.First(), null);
    }

    [Fact]
    public void ModuleListRefusesAttributesItDoesNotSupport()
    {
        var e = Assert.Throws<XmlLoaderException>(() => XmlLoader.LoadModules(Nodes(
            "<modules><module id='m' name='n' whatInside='w' languages='en;pl' version='short' authors='a' translation-pl='t'/></modules>", "module")));
        Assert.Equal("In m there is an attribute that is not supported: translation-pl", e.Message);
        // An override is given with an empty module list to override.
        Assert.Throws<XmlLoaderException>(() => XmlLoader.OverrideModules(new List<Module>(), Nodes("<modules><module id='m' version='full'/></modules>", "module")));
    }

    /// <summary>
    /// Apart from its one mistake, each case is a story that would otherwise load, with a second
    /// encounter or an ending, so only the named rule can fail.
    /// </summary>
    [Theory]
    [InlineData("<encounter id='a' text='a'><req what='param' id='p' sign='more' value='1'><answer text='x'/></req></encounter><encounter id='b' text='b'><answer text='y'><change what='endGame' id='e' text='e'/></answer></encounter>",
        "All answers have conditions")]
    [InlineData("<encounter id='a' text='a'><answer text='x'><req what='param' id='p' value='1'><change text='c'/></req></answer></encounter><encounter id='b' text='b'><answer text='y' targetEncounter='a'/></encounter>",
        "they must be more than one")]
    [InlineData("<encounter id='a' text='a'><answer text='x'><change what='param' id='w' value='1' text='w'/></answer></encounter><encounter id='b' text='b'><answer text='y' targetEncounter='a'/></encounter>",
        "Change for permanent parameter must have changeId")]
    [InlineData("<encounter id='a' text='a'><answer text='x'><change what='endGame' id='e' text='e'/></answer><answer text='z'><change what='endGame' id='e' text='f'/></answer></encounter>",
        "There already is an endGame change with id: e")]
    [InlineData("<encounter id='a' text='a'><answer id='12' text='x'/></encounter><encounter id='b' text='b'><answer text='y' targetEncounter='a'/></encounter>",
        "Id 12 can not be numeric")]
    [InlineData("<encounter id='a' text='a'><answer text='x'/></encounter>",
        "doesn't have always aplicable encounter change and there are no more encounters")]
    [InlineData("<encounter id='a' text='a'><answer text='x'><change what='param' id='p' value='0' text='z'/></answer></encounter><encounter id='b' text='b'><answer text='y' targetEncounter='a'/></encounter>",
        "Value change can not be zero")]
    public void StoryMistakesAreRefusedWithTheirPlace(string encounters, string message)
    {
        // p is an ordinary parameter and w is a permanent one; the cases pick whichever their rule
        // needs.
        var parameters = "<param id='p' text='p' desc='d' zmniejsza='z' img='i'/><param id='w' text='w' desc='d' zmniejsza='z' img='i' permanent='true'/>";
        var e = Assert.Throws<XmlLoaderException>(() => LoadEncounters(encounters, parameters));
        Assert.Contains(message, e.Message);
        // Every message names the place of the mistake, starting with the encounter.
        Assert.StartsWith("In encounter ", e.Message);
    }

    [Fact]
    public void PresetRefusesDeathTextWithoutZeroIsDeathAndMaxValueOnPermanent()
    {
        // Empty encounters, so only the preset is checked: deathText without zeroIsDeath, maxValue
        // on a permanent parameter, and a parameter without desc.
        Assert.Throws<XmlLoaderException>(() => LoadEncounters("", "<param id='p' text='p' desc='d' zmniejsza='z' img='i' deathText='x'/>"));
        Assert.Throws<XmlLoaderException>(() => LoadEncounters("", "<param id='p' text='p' desc='d' zmniejsza='z' img='i' permanent='true' maxValue='3'/>"));
        Assert.Throws<XmlLoaderException>(() => LoadEncounters("", "<param id='p' text='p' zmniejsza='z' img='i'/>"));
    }

    [Fact]
    public void TranslationsFallBackToTheDefaultLanguageAndToTheKey()
    {
        // Italian lacks this key and falls back to English; an unknown key comes back as itself,
        // and null gives null.
        var italian = new T9("guiTranslations", Language.It);
        Assert.Equal("Play", italian.T("menu.play"));
        Assert.Equal("no.such.key", italian.T("no.such.key"));
        Assert.Equal("\nPopularność: ", new T9("guiTranslations", Language.Pl).T("menu.popularity-name"));
        Assert.Null(italian.T(null));
    }

    [Fact]
    public void ProgressKeepsTheRulesOfAnswersAndChanges()
    {
        var story = LoadStory("forest");
        var progress = new StoryProgress(story);
        var path = story.Encounters["path"];
        var goLeft = path.Requirements.Select(r => r.BaseElement).OfType<Answer>().First(a => a.Text == "Go left.");
        var wisdomChange = goLeft.ReqsWithChanges.Select(r => r.BaseElement).OfType<ParamChange>().Single();
        // A permanent change applies once; the second try is refused and the value stays 1.
        Assert.Same(ActionTaken.Applied, progress.Parameters["wisdom"].ApplyChange(wisdomChange));
        Assert.Same(ActionTaken.NotAppliedPermanent, progress.Parameters["wisdom"].ApplyChange(wisdomChange));
        Assert.Equal(1, progress.Parameters["wisdom"].Value);

        // The record of applied permanent changes survives a serialize round trip.
        var restored = StoryProgress.Deserialize(progress.Serialize(), story);
        Assert.True(restored.Parameters["wisdom"].AlreadyApplied(wisdomChange));

        var swim = story.Encounters["river"].Requirements.Select(r => r.BaseElement).OfType<Answer>().First(a => a.Text == "Swim across.");
        Assert.False(swim.WillBeEndGame(progress));
        // Swimming ends the game only after health has dropped by 1.
        progress.Parameters["health"].ApplyChange(new ParamChangeChange(story.Preset.Parameters["health"], -1, "cold", null));
        Assert.True(swim.WillBeEndGame(progress));
        progress.AddAnswer(swim);
        Assert.True(progress.IsDead());
        Assert.Equal("end.drowned", progress.GetEndGameChange().Id);
    }

    [Fact]
    public void CostLargerThanTheValueBlocksAnAnswer()
    {
        // The cost is 3 against a start of 2, which blocks the answer; after +1 the value is 3 and
        // the answer opens, so a cost equal to the value is allowed.
        var story = LoadEncounters("<encounter id='a' text='a'><answer text='x'><change what='param' id='p' value='-3' text='pay'/></answer><answer text='y'/></encounter><encounter id='b' text='b'><answer text='z' targetEncounter='a'/></encounter>",
            "<param id='p' text='p' desc='d' zmniejsza='z' img='i' startValue='2'/>");
        var pay = (Answer)story.Encounters["a"].Requirements[0].BaseElement;
        var progress = new StoryProgress(story);
        Assert.False(pay.IsApplicable(progress));
        progress.Parameters["p"].ApplyChange(new ParamChangeChange(story.Preset.Parameters["p"], 1, "more", null));
        Assert.True(pay.IsApplicable(progress));
    }

    [Fact]
    public void DemoEndsOnlyPastTheLimitOfANotBoughtModule()
    {
        var castle = LoadStory("castle");
        var progress = new StoryProgress(castle);
        var walkOn = (Answer)castle.FirstEncounter.Requirements[0].BaseElement;
        // Exactly DemoAnswerLimit answers still allow going on; the next one ends the demo, and
        // buying the module lifts the end.
        for (int i = 0; i < Config.DemoAnswerLimit; i++)
        {
            progress.AddAnswer(walkOn);
        }
        Assert.True(progress.CanContinue());
        progress.AddAnswer(walkOn);
        Assert.True(progress.HasDemoEnded());
        castle.Module.SetIsBought();
        Assert.False(progress.HasDemoEnded());
    }

    [Fact]
    public void DifficultyComesFromTheRarestEnding()
    {
        // The rarest ending's shares of all endings are 3/6 = 50%, 200/2200 ≈ 9%, 10/200 = 5% and
        // 1/1000 = 0.1%.
        Assert.Equal("menu.difficulty.easy", new ModuleStatistics("m", 9, 9, new Dictionary<string, int> { { "a", 3 }, { "b", 3 } }).DifficultyToWord());
        Assert.Equal("menu.difficulty.moderate", new ModuleStatistics("m", 9, 9, new Dictionary<string, int> { { "a", 200 }, { "b", 2000 } }).DifficultyToWord());
        Assert.Equal("menu.difficulty.hard", new ModuleStatistics("m", 9, 9, new Dictionary<string, int> { { "a", 10 }, { "b", 190 } }).DifficultyToWord());
        Assert.Equal("menu.difficulty.super-hard", new ModuleStatistics("m", 9, 9, new Dictionary<string, int> { { "a", 1 }, { "b", 999 } }).DifficultyToWord());
        // With no endings the difficulty is the middle one.
        Assert.Equal("menu.difficulty.moderate", new ModuleStatistics("m", 1, 0, new Dictionary<string, int>()).DifficultyToWord());
    }

    [Fact]
    public void TimespanPicksTheLargestUnit()
    {
        var t9 = new DummyT9();
        // 100 days gives 3 months and 45 days gives 1 month, so units round down; 30 hours stays
        // in hours.
        Assert.Equal("1 time.year", TimeUtils.Timespan(TimeSpan.FromDays(400), t9));
        Assert.Equal("2 time.years", TimeUtils.Timespan(TimeSpan.FromDays(800), t9));
        Assert.Equal("3 time.months", TimeUtils.Timespan(TimeSpan.FromDays(100), t9));
        Assert.Equal("1 time.month", TimeUtils.Timespan(TimeSpan.FromDays(45), t9));
        Assert.Equal("5 time.days", TimeUtils.Timespan(TimeSpan.FromDays(5), t9));
        Assert.Equal("30 time.hours", TimeUtils.Timespan(TimeSpan.FromHours(30), t9));
        Assert.Equal("30 time.minutes", TimeUtils.Timespan(TimeSpan.FromMinutes(30), t9));
        Assert.Equal("1 time.second", TimeUtils.Timespan(TimeSpan.FromSeconds(1), t9));
        Assert.Equal("59 time.seconds", TimeUtils.Timespan(TimeSpan.FromSeconds(59), t9));
    }

    [Fact]
    public void DifficultyWordsCoverZeroToEighteen()
    {
        Assert.Equal("difficultyText.veryEasy", 0.ToDifficulty());
        Assert.Equal("difficultyText.average", 3.ToDifficulty());
        Assert.Equal("difficultyText.legendary", 18.ToDifficulty());
        // Assert.Throws needs exactly Exception, not a subclass, for values outside 0..18.
        Assert.Throws<Exception>(() => 19.ToDifficulty());
        Assert.Throws<Exception>(() => (-1).ToDifficulty());
    }

    [Fact]
    public void SmallHelpers()
    {
        // Min is met when the values are equal; Max refuses 6 against 5.
        Assert.True(MinMax.Min.Aplicable(5, 5));
        Assert.False(MinMax.Max.Aplicable(6, 5));
        Assert.Equal("<", MinMax.Max.Sign());
        Assert.Equal("<color=red>x</color>", "x".SetColor("red"));
        Assert.Equal("x", "x".SetColor(null));
        Assert.Equal("Łódź", "łódź".FirstToUpper());
        // Spaces and commas become percent escapes with uppercase hex.
        Assert.Equal("a%20b%2Cc", "a b,c".EscapeString());
        // A null action is not run; false is returned.
        Assert.False(((Action)null).SafeInvoke());
        Assert.Equal(Config.Colors.Normal, Config.GetPositiveNegativeNeutralColors(0));
        Assert.Equal(Config.Colors.NegativeEffect, Config.GetPositiveNegativeNeutralColors(-1));
        var scroll = new GameObject("Scroll").AddComponent<UnityEngine.UI.ScrollRect>();
        // In Unity, a vertical normalized position of 1 is the top.
        scroll.ScrollToTop();
        Assert.Equal(1, scroll.verticalNormalizedPosition);
    }
}
