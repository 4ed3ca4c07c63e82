/*
 * Wires a module's play button and, on click, loads that module's story from its XML model inside
 * a coroutine. Loading reads the model from Resources, strips comments, checks the preset id
 * against the module id, builds the encounters and the Story, and then either resumes saved
 * progress after asking the player or starts fresh with saved parameter overrides. LoadStory then
 * starts the ambient audio and switches from module selection to the start screen.
 */
using System.Collections;
using System.Text.RegularExpressions;
using System.Xml;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class PanelPlayBuyButtons : WindowElement
{

    [FormerlySerializedAs("ButtonPlayOrBuy")]
    public Button ButtonPlay;
    [FormerlySerializedAs("PlayOrBuyText")]
    public Text PlayText;

    internal void Prepare(Module module)
    {
        // The label is the translated play word followed by the module's version name.
        PlayText.text = Game.Me.T9Gui.T("menu.play") + " " + module.Version.Name + ".";
        ButtonPlay.onClick.RemoveAllListeners();
        ButtonPlay.onClick.AddListener(() => { OnModuleClicked(module); });
    }

    void OnModuleClicked(Module module)
    {
        SoundManager.Play(SoundManager.Type.Click);
        Game.Me.PanelSelectModule.OnModuleSelected(module);
        // Running the coroutine on the game object keeps it going even when this panel is
        // deactivated, as happens in LoadStory.
        Game.Me.StartCoroutine(StartModule(module));
    }

    IEnumerator StartModule(Module module)
    {
        // A short wait gives frames time to render the loading state set by OnModuleSelected
        // before the blocking XML work begins.
        yield return new WaitForSeconds(0.05f);
        var doc = new XmlDocument();
        var name = module.Path + "/model";
        var modelFile = Resources.Load<TextAsset>(name);
        // A missing model asset aborts loading with an exception.
        if (modelFile == null)
        {
            throw new System.Exception("There is no text asset in dir: " + name);
        }

        doc.LoadXml(modelFile.text);

        // Remove comments
        var pattern = @"(<!--.*?-->)";
        // Assigning InnerXml reparses the document without comment nodes, so no comment appears
        // among the ChildNodes read below, including the node that picks the first encounter.
        doc.InnerXml = Regex.Replace(doc.InnerXml, pattern, string.Empty, RegexOptions.Singleline);

        // Create story
        Story story = null;
        Game.Me.T9Game = new T9(module.Path + "/translations", Game.Me.Language);
        // Only the first preset element is read, and its id must equal the module id or loading
        // stops.
        var presetId = doc.GetElementsByTagName("preset")[0].Attributes["id"].Value;
        if (module.Id != presetId) {
            throw new System.Exception("Module id (" + module.Id + ") in modules.xml and module id (" + presetId + ") in model.xml don't match.");
        }
        var preset = XmlLoader.LoadPreset(doc.GetElementsByTagName("preset")[0]);

        // Encounters load in two passes: first the bare encounters, then their children, built
        // with the result of the first pass.
        var encounters = XmlLoader.LoadOnlyEncounters(doc.GetElementsByTagName("encounters")[0].ChildNodes);
        encounters = XmlLoader.LoadChildrenOfEncounter(module.Path, doc.GetElementsByTagName("encounters")[0].ChildNodes, preset, encounters);
        // The story starts at the first child of the encounters element, looked up by its id
        // attribute.
        var firstEncounter = encounters[doc.GetElementsByTagName("encounters")[0].ChildNodes[0].Attributes["id"].Value];

        story = new Story(presetId, preset, encounters, firstEncounter, module);

        Game.Me.ActualAnalytics.LogScreen(story.GetIdForAnalytics());

        StoryProgress loaded = null;
        try {
            loaded = Saver.LoadStoryProgress(story);
        } catch (System.Exception) {
            Saver.RemoveStoryProgress(story.Id);
        }
        if (loaded != null) {
            // A save with an end-game change set is not offered for resuming; a fresh progress
            // with saved parameter overrides starts instead.
            if (loaded.GetEndGameChange() != null) {
                var sp = new StoryProgress(story);
                Saver.StorySavedAttributes.OverrideParametersIfSaved(sp);
                LoadStory(sp, true);
            } else {
                // Otherwise the player chooses: the first callback resumes the save, and the
                // second discards it and starts fresh.
                InitPopup.InitLoadStoryProgress(loaded, pi => {
                    LoadStory(loaded, false);
                }, pi => {
                    Saver.RemoveStoryProgress(story.Id); //If loaded is overriden, on crash, there should be no saved changed
                    var sp = new StoryProgress(story);
                    Saver.StorySavedAttributes.OverrideParametersIfSaved(sp);
                    LoadStory(sp, true);
                });
            }
        } else {
            var sp = new StoryProgress(story);
            Saver.StorySavedAttributes.OverrideParametersIfSaved(sp);
            LoadStory(sp, true);
        }
        yield return null;
    }

    void LoadStory(StoryProgress sp, bool startingFromFresh)
    {
        // Only fresh starts are reported as a started adventure.
        if (startingFromFresh) {
            Game.Me.ActualAnalytics.StartedAdventure(sp.Story.Module);
        }
        Game.Me.GetComponent<AudioSource>().clip = sp.Story.Preset.Ambient;
        Game.Me.gameObject.AddComponent<SlowlyMuteAudioSource>().Prepare(true, 0.7f);
        Game.Me.GetComponent<AudioSource>().Play();
        Game.Me.PanelSelectModule.gameObject.SetActive(false);
        Game.Me.PanelStartScreen.SetActive(true);
        Game.Me.PanelStartScreen.GetComponent<PanelStartScreen>().Prepare(sp);
        gameObject.SetActive(false);
    }

}
