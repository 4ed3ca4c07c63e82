using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One answer on the screen.
/// Actually - a box with text and image.
/// </summary>
public class PanelAnswer : MonoBehaviour {
    public Text Text;
    // What needs to be applied to storyProgress, when user
    // chooses this answer
    public PanelAnswers PanelAnswers;
    RequirementWithEl Ra;
    StoryProgress StoryProgress;

    private Action<Encounter, Encounter> clickedCallback;

    // Returns whether the answer is available to be chosen
    internal bool Prepare(RequirementWithEl ra, StoryProgress storyProgress, Action<Encounter, Encounter> clickedCallback) {
        this.clickedCallback = clickedCallback;
        StoryProgress = storyProgress;
        Ra = ra;
        Text.text = "";
        var answer = Ra.BaseElement as Answer;
        bool applicable = ra.IsApplicableReqAndEl(storyProgress);

        // This reads the saved per-story record, which persists across sessions, unlike the
        // in-memory WasSeen flag.
        bool seenThisAnswer = Saver.Story.GetInstance(StoryProgress.Story.Id)
            .SeenAnswerIds.Contains(answer.Id);
        bool usedThisAnswer = Saver.Story.GetInstance(StoryProgress.Story.Id)
            .UsedAnswerIds.Contains(answer.Id);

        if (applicable) {
            GetComponent<Button>().onClick.AddListener(() => Clicked());
            // No point in showing requirements, because it is known that they are
            // applicable when the panel exists
            Text.text += ra.GetText(true);
            var answerColor = answer.WasSeen ? Config.Colors.Seen : Config.Colors.Normal;
            answer.WasSeen = true;
            // Next colors won't be persisted
            Text.text += answer.GetText(StoryProgress, usedThisAnswer).SetColor(answerColor);
        } else if(!applicable) {
            // But if you haven't reached the requirements, you
            // won't see the answer.
            if (answer.IsApplicable(storyProgress)) {
                // Requirement text is shown only when the answer itself is applicable, that is,
                // when only the requirement blocks it.
                Text.text += ra.GetText(false);
            }
            Text.text += " " + Game.Me.T9Gui.T("unavailableAnswer")
                + ((seenThisAnswer)? answer.GetText() : Game.Me.T9Gui.T("unknownAnswer"));
            Text.text = Text.text.SetColor(Config.Colors.NotAvailable);
            // An unavailable answer still gets a listener, so clicking it explains why it cannot
            // be chosen.
            GetComponent<Button>().onClick.AddListener(() => {
                var description = "\n\n" + Game.Me.T9Gui.T("unknownAnswer.description");
                var popup = Game.Me.CreatePopup();
                popup.Init(new List<Element>() {
                    new Element.Text(Game.Me.T9Gui.T("unknownAnswer.tooLowAttribute")
                        + (seenThisAnswer? "" : description))
                },
                    new Popup.Attributes { DefaultButton = Element.Button.Toggle});
            });
        }
        return applicable;
    }

    public void Clicked() {
        var answer = Ra.BaseElement as Answer;

        // The next encounter is computed before AddAnswer changes the progress, so it reflects the
        // state at click time.
        var nextEncounter = answer.GetEncounter(StoryProgress);
        var oldEncounter = StoryProgress.GetActualEncounter();

        PlaySingleSound.SpawnSound(answer.Sound != null? answer.Sound : StoryProgress.Story.Preset.DefaultSelect, 0.3f);

        // The clone keeps the pre-click state, so the changes popup can compare old and new
        // values.
        var storyProgressBeforeClicked = StoryProgress.CloneMe();

        var changes = StoryProgress.AddAnswer(answer);

        if (changes.Any(kvp => kvp.Value.ShowForUser(kvp.Key, storyProgressBeforeClicked))) { 
            InitPopup.InitShowChanges(changes, storyProgressBeforeClicked, !(nextEncounter == oldEncounter), 
                () => { clickedCallback?.Invoke(oldEncounter, nextEncounter); });
        } else {
            clickedCallback?.Invoke(oldEncounter, nextEncounter);
        }
    }
}

public class PanelAnswers : MonoBehaviour {

    public GameObject PanelAnswer;
    public List<GameObject> OldPanels = new List<GameObject>();

    /// <summary>
    /// Shows the panels for answers
    /// </summary>
    /// <param name="reqsWithAnswers">affected requirements 
    /// (if there is no requirement except 'Answer', then pass
    /// all elements from story!). 
    /// This method filters them anyway, so
    /// passing all elements is perfectly valid, but in case of a fat story 
    /// it may cause panel answers to be not sorted at all times.</param>
    /// <param name="storyProgress">Indicates, what parameters and statuses
    /// are applicable to the hero and hence what answers should be shown</param>
    /// <param name="story">Only for skin</param>
    internal void Prepare(IEnumerable<RequirementWithEl> reqsWithAnswers, StoryProgress storyProgress, 
        Story story, Action<Encounter, Encounter> clickedCallback)
    {
        // First - clear old answers
        foreach (var pa in OldPanels) {
            // Old panels are destroyed first, so answers never pile up between encounters.
            GameObject.Destroy(pa);
        }
        OldPanels.Clear();

        var lastApplicableAnswersIds = new List<string>();
        var panelsApplicable = 0;

        foreach (var ra in reqsWithAnswers) {
            var answer = (ra.BaseElement as Answer);
            // Answers already taken in this progress are never shown again.
            if(storyProgress.AnswersIds.Any(t => t == answer.Id))
                continue;

            // Always-applicable answers are left out of the seen set; only conditional ones count
            // for answer memory.
            if (!ra.AlwaysAplicable() && ra.IsApplicableReqAndEl(storyProgress)) {
                // Last applicable answers is needed for 'answer memory', explained
                // in SeenAnswers comments
                lastApplicableAnswersIds.Add(answer.Id);
            }
            // Add a ready panel answer
            GameObject panelAnswer = GameObject.Instantiate(this.PanelAnswer);
            panelAnswer.transform.SetParent(gameObject.transform);
            // Reparenting can change the scale, so it is reset to 1.
            panelAnswer.transform.localScale = new Vector3(1, 1, 1);

            // And prepare it with an answer
            if(panelAnswer.GetComponent<PanelAnswer>().Prepare(ra, storyProgress, clickedCallback))
                panelsApplicable++;
            panelAnswer.SetActive(true);
            OldPanels.Add(panelAnswer);
        }

        // An encounter with no choosable answer would trap the player, so it is treated as a fatal
        // story error.
        if (panelsApplicable == 0)
            throw new Exception("There are 0 answers available in situation. Story progress: "
                                + storyProgress.ToString());

        // now, when you log the fact of seeing answers AFTER showing
        // them, an answer that is added may be only one stack level above.
        // In order to fix this, you need to memorize the new answers
        // after showing them
        storyProgress.SeenAnswers.UnionWith(lastApplicableAnswersIds);

        // The template panel is hidden so it does not show as an extra answer.
        PanelAnswer.SetActive(false);
    }
}

public class PanelAttribute : MonoBehaviour {
    public GameObject Image;
    public Text TextFluff;
    public Text Name;

    internal string Prepare(RequirementWithEl rc) {
        Image.SetActive(true);

        Name.text = "";
        if (rc is ParamRequirement) {
            Name.text += rc.GetText(true) + " ";
        }
        // The image stays visible only for visible parameter changes, set just below.
        Image.SetActive(false);

        if(rc.BaseElement is ParamChange && (rc.BaseElement as ParamChange).Param.IsVisible) {
            Image.SetActive(true);
            var sc = rc.BaseElement as ParamChange;
            Name.text += sc.GetTextWithValue(true);

            // If it's a parameter/attribute, show an image!
            Image.GetComponent<Image>().sprite = sc.Param.Sprite;
        }
        if (TextFluff != null && rc.BaseElement.Text != null) {
            TextFluff.GetComponent<Text>().text = rc.BaseElement.Text.Replace("\\n", "\n");
        }
        // This dereferences TextFluff without the null check used above, so a panel without
        // TextFluff throws here.
        return Name.text + " " + TextFluff.GetComponent<Text>().text;
    }

    internal void Prepare(string text) {
        Image.SetActive(false);

        Name.text = "";
        TextFluff.GetComponent<Text>().text = text;
        if (GetComponentInChildren<Button>() != null) {
            GetComponentInChildren<Button>().gameObject.SetActive(false);
        }
    }
}

/// <summary>
/// An object that lets one make smooth transition between dialogue lines
/// </summary>
public class PanelDialogue : MonoBehaviour {
    StoryProgress StoryProgress;
    Story Story;

    public GameObject PanelStatuses;
    public GameObject Text;
    public GameObject PanelAnswers;
    public GameObject Image;
    public PanelSelectModule PanelSelectModule;
    
    public RectTransform ShadowBottom;
    public ScrollRect ScrollRect;

    private Encounter currentEncounter;
    private Encounter encounterAfterAnswerClicked;
 
    internal void Prepare(Story story, StoryProgress storyProgress) {
        Story = story;
        StoryProgress = storyProgress;

        PanelStatuses.GetComponent<PanelStatuses>().Prepare(storyProgress.Parameters.Values.Where(t => t.Param.IsVisible));
        // Passing null as the previous encounter makes the first encounter count as new, so it
        // animates in.
        PreEncounter(null, storyProgress.GetActualEncounter());

        // Force any scrolling rectangle to instantly snap to correct position
        // No precognition needed
        OnScrollRectChanged(new Vector2(0, ScrollRect.verticalNormalizedPosition));
    }

    IEnumerator ScrollToTop()
    {
        // Here we need to wait for frame, since new answers may not
        // be rendered yet - they are added in the same frame.
        yield return new WaitForEndOfFrame();
        Canvas.ForceUpdateCanvases();
        ScrollRect.ScrollToTop();
        Canvas.ForceUpdateCanvases();
    }


    void OnEnable() {
        Game.Me.BackPanel.SetActive(false);
        Debug.Log("on enable scrolling to top.");
    }

    void OnDisable() {
        Game.Me.BackPanel.SetActive(true);
    }

    /// <summary>
    /// Prepares an encounter and announces an animation of new
    /// encounter apprearing next to the old one. All encounters logic is
    /// applied here, including reactions etc.
    /// </summary>
    /// <param name="previousEncounter">The old encounter. Only for animations</param>
    /// <param name="encounter">The new encounter. It will be shown</param>
    internal void PreEncounter(Encounter previousEncounter, Encounter encounter) {
        GetComponent<AudioSource>().clip = encounter.Sound;
        GetComponent<AudioSource>().Play();

        // Pre-encounter changes are applied before the encounter is shown, so its text and answers
        // see the updated attributes.
        var changes = StoryProgress.ApplyPreEncounterChanges(encounter);


        encounterAfterAnswerClicked = encounter;

        // animation will be an interruption - it should be 'for the first time only'
        bool interruption = encounter != previousEncounter;

        if (changes.Any(kvp => kvp.Value.ShowForUser(kvp.Key, StoryProgress))) {
            InitPopup.InitShowChanges(changes, StoryProgress, interruption, () => ContinueProgress(previousEncounter, encounter));
        } else {
            ContinueProgress(previousEncounter, encounter);
        }
    }

    private void ContinueProgress(Encounter previousEncounter, Encounter encounter) {
        // The end of the game is checked only after the pre-encounter changes have been applied,
        // so those changes can end it.
        if (StoryProgress.CanContinue()) {
            if (encounter != previousEncounter) {
                GetComponent<Animator>().SetTrigger("ShowFromRight");
            } 
            ShowEncounter(encounter);
        }
        else {
            HideEncounter();
            InitPopup.InitEndGame(StoryProgress);
        }
    }


    public void ShowFromRightAnimationFinished() {
        Debug.Log("Show from right animation finished, will open encounter " + encounterAfterAnswerClicked.Id);
        // Show encounter after showing the statistic changes and before animation
        // And not any LESS delayed
        StartCoroutine(ScrollToTop());
    }
    private void HideEncounter() {
        // Animation, don't do any logic
        GetComponent<Animator>().SetTrigger("Dissolve");
    }
    
    /// <summary>
    /// You should call PreEncounter before, because hiding old stuff
    /// and computing the story like cheating the curse are separate things 
    /// </summary>
    /// <param name="p">The new encounter to show</param>
    private void ShowEncounter(Encounter p) {
        Image.SetActive(p.Image != null);
        if(p.Image != null) {
            Image.GetComponent<Image>().sprite = p.Image;
        }

        Text.GetComponent<Text>().text = p.GetText(StoryProgress, true);

        var answers = new List<RequirementWithEl>();
        foreach (var re in p.Requirements) {
            if (re.BaseElement is Answer) {
                answers.Add(re);
            }
        }

        // Ordering is new answers first (0), then seen ones (1), then unavailable ones last (2).
        PanelAnswers.GetComponent<PanelAnswers>().Prepare(answers.OrderBy(t => {
            return (!t.IsApplicableReqAndEl(StoryProgress) 
                || !(t.BaseElement as Answer).IsApplicable(StoryProgress))
                ? 2 : (!t.BaseElement.WasSeen) ? 0 : 1;
        }), StoryProgress, Story, AnswerAndChangeClicked);
        
        // Match!
        StoryProgress.AddEncounter(p.Id);
    }

    void Update() {

        if(Input.GetKeyDown(KeyCode.Escape)) {
           OnBackClick();
        }
    }


    public void OnBackClick()
    {
        // Progress is saved before the menu is prepared, so the menu reads the current saved
        // state.
        SaveGameState();
        PanelSelectModule.gameObject.SetActive(true);
        PanelSelectModule.Prepare();
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // A closed dialogue has already saved its run or wrapped it up; wrapping up again would
        // count the ending twice.
        if (gameObject.activeSelf)
        {
            SaveGameState();
        }
    }
    void OnApplicationPause(bool paused) {
        Debug.Log("on application pause. " + paused.ToString());
        if (paused) {
            SaveGameState();
        }
    }

    private void SaveGameState()
    {
        // Any open popup is closed first, so a pending change popup cannot run its callback after
        // saving.
        Game.Me.ClosePopup(true);
        if (StoryProgress.IsDead()) {   // The user wants to die :(
            // The user cannot simply stop the game while a popup with status
            // change is open. I should handle this situation somehow (forbid to stop
            // the game when popup is shown?)
            StoryProgress.WrapUp();
        } else {
            // Else - save the state for the next time
            Saver.StorySavedAttributes.Save(Story, StoryProgress.Parameters);
            Saver.SaveStoryProgress(StoryProgress);
        }
    }

    // Scrolls down
    public void OnScrollRectChanged(Vector2 value) {
        // Don't look at me, I don't understand Automatic Layout enough to fix the constant 
        // multiplcations and additions.

        // 1. Compensate for höyerit pull-down height
        if (value.y > 1f) {
            // Overscroll above 1 is halved, then capped at 1.5 below, so at most 420 * 1.5 = 630
            // units of shadow.
            value.y = 1f + (value.y - 1f) / 2;
        }
        if (value.y > 1.5f) {
            value.y = 1.5f;
        }
        
        // 2. Change shadow accordingly
        var toNewH = 420f * value.y;
        // Negative scroll values from bounce would give a negative height, so the height is
        // floored at 0.
        if(toNewH < 0) {
            toNewH = 0;
        }
        ShadowBottom.SetHeight(toNewH);
    }

    private void AnswerAndChangeClicked(Encounter oldEncounter, Encounter nextEncounter) {
        currentEncounter = oldEncounter;
        encounterAfterAnswerClicked = nextEncounter;
        // Add a nice animation of hiding!
        if (oldEncounter != nextEncounter) {
            // The next step continues in HideToLeftAnimationFinished, called when this animation
            // ends.
            Game.Me.PanelDialogue.GetComponent<Animator>().SetTrigger("HideToLeft");
        } else {
            // In case of updaing background.
            HideToLeftAnimationFinished();
        }
    }

    void ShowChangesPopupClosed(Encounter oldEncounter, Encounter nextEncounter) {
        if (StoryProgress.CanContinue()) {
            Game.Me.PanelDialogue.GetComponent<PanelDialogue>().PreEncounter(oldEncounter, nextEncounter);
        } else {
            InitPopup.InitEndGame(StoryProgress);
        }
    }


    public void HideToLeftAnimationFinished() {
        ShowChangesPopupClosed(currentEncounter, encounterAfterAnswerClicked);
    }
}

/// <summary>
/// This panel is a controller for single module on the menu;
/// a one item in the list of modules.
/// 
/// Also, it contains the buttons,
/// which allow to run adventure latest saved state (or click it to run it from start).
/// </summary>
public class PanelModule : WindowElement {
    #region prefab variables
    public PanelPlayBuyButtons PanelPlayBuyButtons;
    public Module Model;
    public Text TextModuleName;
    public Text TextAdventureInfo;
    public Text TextVersion;
    public PanelModuleLocked LockedPanel;
    public Button InfoButton;
    #endregion


    internal void Init(Module module, ModuleStatistics stats) {
        Model = module;
        TextModuleName.text = Game.Me.T9Modules.T(module.Name);

        LockedPanel.Init(module);

        PanelPlayBuyButtons.Prepare(module);

        var storyIstance = Saver.Story.GetInstance(module.Id);

        int numberEndgins = storyIstance.EndingsIds.Count;
        int allEndings = storyIstance.AllEndings;
        // allEndings > 0 keeps a story with no known endings from showing as fully explored with 0
        // of 0.
        bool allEndingsFound = numberEndgins == allEndings && allEndings > 0;

        // What's inside:
        var t = Game.Me.T9Gui.T("menu.whatInAdv")
            + Game.Me.T9Modules.T(module.WhatInside) + ".";
        // Endings found:
        t += "\n" + Game.Me.T9Gui.T("found.endings");
        if (allEndingsFound) {
            t += Game.Me.T9Gui.T("endings.all") + allEndings;
        } else {
            var all = (storyIstance.AllEndings > 0 
                ? Game.Me.T9Gui.T("of") + storyIstance.AllEndings : "");
            t += storyIstance.EndingsIds.Count + all;
        }

        // Popularity
        if (stats == null) {
            t += Game.Me.T9Gui.T("menu.popularity-is-loading");
        } else {
            if (stats.IsMostPopular) {
                t += "\n" + Game.Me.T9Gui.T("menu.most-popular-adventure");
            } else if (stats.Popularity > 0.3) {
                t += Game.Me.T9Gui.T("menu.popularity-name") + stats.Popularity.ToString("P0") + "\n";
            }
            
            // Near-zero difficulty, which includes the no-data case, is not shown.
            if (stats.Difficulty > 0.01) {
                t += Game.Me.T9Gui.T("menu.popularity-difficulty") + stats.DifficultyToWord();
            }
        }

        TextAdventureInfo.text = t;
        
        // Version
        TextVersion.text = Game.Me.T9Gui.T("informations");

        // Init runs again on every stats update, so old listeners are removed to avoid opening
        // duplicate popups.
        InfoButton.onClick.RemoveAllListeners();
        InfoButton.onClick.AddListener(OnInfoClicked);
    }

    internal void SetLoading() {
        TextModuleName.text = Game.Me.T9Gui.T("loading");
        PanelPlayBuyButtons.gameObject.SetActive(false);
        InfoButton.gameObject.SetActive(false);
    }


    private void OnInfoClicked() {
        var message = new List<Element>();
        message.Add(new Element.Text(Model.Version.Explanation));
        if (Model.Version == Module._Version.FullNotBought) {
            message.Add(new Element.Button("downloadApp.text", pi => Application.OpenURL(Config.RpgModuleFullUrl)));
        }
        message.Add(new Element.Text("\n" + Game.Me.T9Gui.T("authors.ofThisGame") + Model.Authors));
        if(Model.MusicAuthor != null)
            message.Add(new Element.Text("\n" + Game.Me.T9Gui.T("music.author").Replace("{name}", Model.MusicAuthor)));
        if (Model.MusicLink != null)
            message.Add(new Element.Button(Game.Me.T9Gui.T("music.link").Replace("{link}", Model.MusicLink),
                (Popup parent) => Application.OpenURL(Model.MusicLink)));
        if (Model.MusicLicence != null)
            message.Add(new Element.Button(Game.Me.T9Gui.T("music.licence").Replace("{licence}", Model.MusicLicence), 
                (Popup parent) => Application.OpenURL(Model.MusicLicence)));
        foreach (var l in Model.Languages) {
            if (!string.IsNullOrEmpty(l.Value)) {
                message.Add(new Element.Text("\n" + Game.Me.T9Gui.T("translation.to") + " "
                            + l.Key.Name.ToLower() + ": " + l.Value));
            }
        }
        if(Model.SpecialThanks != null)
            message.Add(new Element.Text("\n" + Game.Me.T9Gui.T("specialThanks") + Model.SpecialThanks));
        Game.Me.CreatePopup().Init(message,
            new Popup.Attributes { DefaultButton = Element.Button.Toggle });
    }

    public void UpdateStats(ModuleStatistics stats) {
        this.Init(Model, stats);
    }

}

/// <summary>
/// This is for locked modules (not yet available for Patronite/Google)
/// </summary>
public class PanelModuleLocked : MonoBehaviour {

    private Module Module;
    internal void Init(Module module)
    {
        this.Module = module;
        // The panel is hidden at once when no premiere date exists or the premiere was already
        // recorded as passed.
        var isLocked = IsPossiblyLocked();
        gameObject.SetActive(isLocked);
        if (isLocked) {
            Refresh();
            GetComponent<Button>().onClick.RemoveAllListeners();
            GetComponent<Button>().onClick.AddListener(() => {
                SoundManager.Play(SoundManager.Type.Click);
                if (Module.DemoPremiereDate.HasValue) {
                    ShowDelayedPremiereDemo();
                }
                Refresh();
            });
        }
    }

    private void ShowDelayedPremiereDemo() {
        List<Element> elements = new List<Element>();
        elements.Add(new Element.Text(Game.Me.T9Gui.T("delayedPremiereExplain")));
        elements.Add(new Element.Button(Game.Me.T9Gui.T("downloadApp.demo.text"), 
            pi => Application.OpenURL(Config.RpgModuleDemoUrl)));
        var popup = Game.Me.CreatePopup();
        popup.Init(elements, new Popup.Attributes { DefaultButton = Element.Button.Toggle });
    }

    bool IsPossiblyLocked() {
        return Module.PremiereDate != null && PlayerPrefs.GetInt(Module.Id + ".isAfterPremiere", 0) == 0;
    }

    private void Refresh()
    {
        GetComponentInChildren<Text>().text = Game.Me.T9Gui.T("loading");
        // The date comes through a callback, so the text shows "loading" until it arrives; a null
        // date means it could not be obtained.
        Game.GetDate(dt =>
        {
            var newText = this.GetLockedText(dt);
            // A null text means the premiere has passed, so the lock panel hides itself.
            gameObject.SetActive(newText != null); 
            GetComponentInChildren<Text>().text = newText;
        });
    }

    private string GetLockedText(DateTime? now) {
        string text = null;
        var tn9 = Game.Me.T9Gui;
        if (!IsAfterPremiere(now)) {
            if (now == null) {
                text = tn9.T("lockedBeforePremiere.noInternet").Replace("{date}",
                    Module.PremiereDate.Value.ToString(new System.Globalization.CultureInfo("pl-PL")));
            } else {
                var ttl = Module.PremiereDate.Value.Subtract(now.Value);
                // Before the premiere date has passed, the countdown is shown; at zero or less no
                // text is set, so the panel hides.
                if(ttl.TotalSeconds > 0) {
                    var timespan = TimeUtils.Timespan(ttl, tn9);
                    text = tn9.T("premiereText").Replace("{date}", 
                        Module.PremiereDate.Value.ToString(new System.Globalization.CultureInfo("pl-PL"))).Replace("{timespan}", timespan);
                    if (Module.DemoPremiereDate.HasValue) {
                        text += "\n\n" + tn9.T("touchToGetMoreInfo");
                    }
                }
            }
        }
        return text;
    }

    // Hack version
    bool IsAfterPremiere(DateTime? now) {
        if (now != null && Module.PremiereDate != null) {
            if (this.Module.PremiereDate.Value.Subtract(now.Value).TotalSeconds <= 0)
                PlayerPrefs.SetInt(Module.Id + ".isAfterPremiere", 1);
        }
        return !IsPossiblyLocked();
    }
}
