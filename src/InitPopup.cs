/*
 * Builds each game popup as a list of Element items plus Popup.Attributes, and opens it on a fresh
 * popup from Game.Me.CreatePopup through the private Init helper. Texts come from the
 * Game.Me.T9Gui translator, and button actions are lambdas run when the element is clicked. The
 * attributes choose the default bottom button, background and show/hide animations. Several
 * screens read or write saved state through Saver, and the end-game screen also switches the
 * visible panels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InitPopup
{
    /// <summary>
    /// Lists every ending of the story in order after a header with the totals, marking those
    /// recorded in the save as found (with their text) and the rest as not found.
    /// </summary>
    internal static void Init(Story story)
    {
        var all = story.GetAllEndings();
        var endingsCount = all.Count;
        var endingsFound = Saver.Story.GetInstance(story.Id).EndingsIds.Count;
        // The float cast avoids integer division, and the int cast truncates: 3 of 8 endings gives
        // 3 / 8 * 100 = 37.5, shown as 37.
        var text = string.Format(Game.Me.T9Gui.T("game.youFound.endings"), endingsFound, endingsCount, ((int)(((float)endingsFound) / endingsCount * 100)).ToString(), Game.Me.T9Modules.T(story.Module.Name));
        var counter = 1;
        foreach (var ending in all)
        {
            var found = Saver.Story.GetInstance(story.Id).EndingsIds.ContainsKey(ending.Id);
            text += string.Format(Game.Me.T9Gui.T("game.youFound.endingNumber"), counter++, found ? $"<color=green>{Game.Me.T9Gui.T("game.youFound.found")}</color>\n" + ending.Text : $"<color=grey>{Game.Me.T9Gui.T("game.youFound.notFound")}</color>\n");
        }
        var elements = new List<Element> { new Element.Text(text) };
        InitPopup.Init(elements, new Popup.Attributes { DefaultButton = Element.Button.Toggle });
    }

    private static void Init(List<Element> elements, Popup.Attributes attributes)
    {
        Game.Me.CreatePopup().Init(elements, attributes);
    }

    /// <summary>
    /// Offers to resume a saved run: the text shows the progress depth and the current encounter's
    /// text, then a continue button and a start-over button, each calling the caller's action with
    /// the popup.
    /// </summary>
    public static void InitLoadStoryProgress(StoryProgress sp, Action<Popup> onContinue, Action<Popup> onFromScratch)
    {

        List<Element> elements = new List<Element>();
        elements.Add(new Element.Text(Game.Me.T9Gui.T("lastGame.loadText").Replace("{0}", sp.GetProgressDepth().ToString()) + sp.GetActualEncounter().GetText(sp, false)));
        elements.Add(new Element.Button(Game.Me.T9Gui.T("i.continue"), onContinue));
        elements.Add(new Element.Button(Game.Me.T9Gui.T("i.startFromFresh"), onFromScratch));

        Init(elements, new Popup.Attributes());
    }

    /// <summary>
    /// Shows the outcome of the player's choice as one or more elements per change, plus a default
    /// button that runs onClick. Only applied changes can set the background or the encounter the
    /// story moves to.
    /// </summary>
    internal static void InitShowChanges(Dictionary<RequirementWithEl, ActionTaken> changes, StoryProgress storyProgress, bool showFromRight, Action onClick)
    {
        var elements = new List<Element>();

        UnityEngine.Sprite customBg = null;
        var actualEnc = storyProgress.GetActualEncounter();
        Encounter nextEncounter = null;
        foreach (var change in changes)
        {
            if (change.Value.IsApplied)
            {
                if (change.Key.BaseElement.CustomBg != null)
                {
                    // A later applied change with a background overwrites an earlier one, so the
                    // last one wins.
                    customBg = change.Key.BaseElement.CustomBg;
                }

                if (change.Key.BaseElement is EncounterChange)
                {
                    // The first applied encounter change is taken, and any later one that is not
                    // always applicable replaces it; always-applicable changes never replace an
                    // earlier pick.
                    if (nextEncounter == null || !change.Key.AlwaysAplicable())
                    {
                        nextEncounter = (change.Key.BaseElement as EncounterChange).Encounter;
                    }
                }
            }

            elements.AddRange(Element.Create(change, storyProgress));
        }

        var defaultButton = new Element.Button(Element.Button.Toggle._Text, (pi) => { onClick(); });

        // With no applied encounter change the story stays on the current encounter.
        if (nextEncounter == null)
        {
            nextEncounter = actualEnc;
        }

        // Staying on the same encounter hides the popup upward; moving to another encounter, or
        // any popup shown from the right, hides it to the left.
        var type = actualEnc == nextEncounter ? Popup.AnimationTypeOnHide.ToTop : Popup.AnimationTypeOnHide.ToLeft;
        if (showFromRight)
        {
            type = Popup.AnimationTypeOnHide.ToLeft;
        }

        InitPopup.Init(elements, new Popup.Attributes
        {
            DefaultButton = defaultButton,
            CustomBg = customBg,
            animationOnHide = type,
            animationOnShow = showFromRight ? Popup.AnimationTypeOnShow.FromRight : Popup.AnimationTypeOnShow.FromTop
        });
    }

    /// <summary>
    /// Welcome popup: the chosen language with a button for each other language, version info,
    /// external links and a prepared email.
    /// </summary>
    internal static void InitStartingInformation()
    {
        var elements = new List<Element>();
        elements.Add(new Element.Image(Game.Me.Images.Understanding));

        string translation = Game.Me.T9Gui.T("languageChosen").Replace("{0}", Game.Me.Language.Name) + " ";
        elements.Add(new Element.Text(translation));
        foreach (var lang in Language.AllLangs.Where(t => t != Game.Me.Language))
        {
            elements.Add(new Element.Button(lang.ChangeToSentence, (pi) => { Game.Me.ChangeGameLanguageTo(lang); }));
        }

        elements.Add(new Element.Image(Game.Me.Images.Arrow));

        if (Game.Me.FullVersion)
        {
            var translationFull = Game.Me.T9Gui.T("full.version.info");
            translation += translationFull + " ";
            elements.Add(new Element.Text(translationFull));
        }
        else
        {
            // The demo text gets the demo answer limit in place of {0}, followed by a button that
            // opens the full-version page.
            var translationDemo = Game.Me.T9Gui.T("demo.version.info").Replace("{0}", Config.DemoAnswerLimit.ToString());
            translation += translationDemo + " ";
            elements.Add(new Element.Text(translationDemo));
            elements.Add(new Element.Button(Game.Me.T9Gui.T("downloadApp.text"), (pi) =>
            {
                Application.OpenURL(Config.RpgModuleFullUrl);
            }));
        }

        elements.Add(new Element.Button(Game.Me.T9Gui.T("discord.channel"), (pi) =>
        {
            Application.OpenURL(Config.DiscordChannel);
        }));

        var translationGame = Game.Me.T9Gui.T("email.informations");
        translation += translationGame + " ";
        elements.Add(new Element.Text(translationGame));
        elements.Add(new Element.Button(Game.Me.T9Gui.T("email.prepare.button"), (pi) =>
        {

            // Subject and body pass through EscapeString before going into the mailto query
            // string.
            Application.OpenURL(string.Format("mailto:{0}?subject={1}&body={2}", Config.Email, Game.Me.T9Gui.T("email.subject").EscapeString(), Game.Me.T9Gui.T("email.body").EscapeString()));
        }));

        elements.Add(new Element.Text(Game.Me.T9Gui.T("version.info.additional")));
        Init(elements, new Popup.Attributes { DefaultButton = Element.Button.Toggle });
    }


    /// <summary>
    /// Ends a finished run: builds the summary message, shows it, then switches from the dialogue
    /// view back to module selection.
    /// </summary>
    internal static void InitEndGame(StoryProgress storyProgress)
    {
        var message = "";
        // The new-ending line is added only when WrapUp returns true; it shows how many saved
        // endings have a value above zero, out of all endings of the story.
        if (storyProgress.WrapUp())
        {
            message += string.Format($"<color=green>{Game.Me.T9Gui.T("endOfGame.newEndingText")}</color>", Saver.Story.GetInstance(storyProgress.Story.Id).EndingsIds.Where(kvp => kvp.Value > 0).Count(), storyProgress.Story.GetAllEndings().Count);
        }

        if (storyProgress.WhyDeadText() != "")
        {
            message += "\n\n" + storyProgress.WhyDeadText();
        }

        var demoEnded = storyProgress.HasDemoEnded();
        if (demoEnded)
        {
            message += "\n\n" + Game.Me.T9Gui.T("endOfDemo.fullGameSuggestion");
        }
        else
        {
            message += "\n\n" + Game.Me.T9Gui.T("endOfGame.finalText");
        }

        List<Element> elements = new List<Element>();

        elements.Add(new Element.Text(message));
        if (demoEnded)
        {
            elements.Add(new Element.Button(Game.Me.T9Gui.T("downloadApp.text"), (pi) =>
            {
                Application.OpenURL(Config.RpgModuleFullUrl);
            }));
        }

        // After this popup is dismissed, a second prompt popup opens only when the saved progress
        // counts exactly one finished game.
        var defaultButton = new Element.Button(Element.Button.Toggle._Text, (pi) =>
         {
             if (Saver.GameProgress.GetInstance().HowManyTimesFinished() == 1)
             {
                 var popup = Game.Me.CreatePopup();

                 List<Element> promptElements = new List<Element>();
                 promptElements.Add(new Element.Text(Game.Me.T9Gui.T("endGame.promptDescription")));

                 popup.Init(promptElements, new Popup.Attributes { DefaultButton = Element.Button.Toggle });
             }
         });
        Game.Me.CreatePopup().Init(elements, new Popup.Attributes { DefaultButton = defaultButton });

        Game.Me.SetBackPanelSprite(null);
        Game.Me.PanelSelectModule.gameObject.SetActive(true);
        Game.Me.PanelSelectModule.Prepare();
        Game.Me.PanelDialogue.SetActive(false);
    }

    /// <summary>
    /// Reads the three saved settings once and shows each as a status text followed by a button.
    /// </summary>
    public static void InitSettings()
    {
        bool isMusicEnabled = Saver.IsMusicEnabled();
        bool areHintsEnabled = Saver.AreHintsEnabled();
        bool isHorizontal = Saver.IsHorizontal();

        var elements = new List<Element>();
        elements.Add(new Element.Text(Game.Me.T9Gui.T("settings").FirstToUpper()));
        elements.Add(new Element.Text(Game.Me.T9Gui.T("music").FirstToUpper() + " " + Game.Me.T9Gui.T(isMusicEnabled ? "enabled.girl" : "disabled.girl" )));
        elements.Add(new Element.Button(Game.Me.T9Gui.T(isMusicEnabled ? "turn.off" : "turn.on").FirstToUpper(), (pi) =>
        {
            Game.Me.ToggleMusic();
            // Each button opens InitSettings again after changing its setting, so the new popup's
            // labels come from the updated saved values.
            InitSettings();
        }));

        elements.Add(new Element.Text(Game.Me.T9Gui.T("hints").FirstToUpper() + " " + Game.Me.T9Gui.T(areHintsEnabled ?  "enabled.girls" : "disabled.girls")));
        elements.Add(new Element.Button(Game.Me.T9Gui.T(areHintsEnabled ? "turn.off" : "turn.on").FirstCharToUpper(), (pi) =>
        {
            // areHintsEnabled is the value captured when this popup was built, so the button saves
            // its opposite.
            Saver.SaveHintsEnabled(!areHintsEnabled);
            InitSettings();
        }));
        
        elements.Add(new Element.Text(Game.Me.T9Gui.T("orientation.name").FirstToUpper() + " " + Game.Me.T9Gui.T(isHorizontal? "orientation.horizontal" : "orientation.portrait")));
        elements.Add(new Element.Button(Game.Me.T9Gui.T("change").FirstToUpper(), (pi) =>
        {
            Game.Me.TogglePosition();
            InitSettings();
        }));

        Init(elements, new Popup.Attributes { DefaultButton = Element.Button.Toggle });
    }
}
