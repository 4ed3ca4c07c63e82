/*
 * Shows a story's start screen with its intro text, optional main image and back panel sprite.
 * Once the story has been finished at least once, it also shows how many endings were found, plus
 * a button that opens the story's information popup. Continue passes the same progress to the
 * parameters panel, and Escape closes any popup and returns to module selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelStartScreen : MonoBehaviour
{

    StoryProgress StoryProgress;
    public GameObject Image;
    public GameObject Text;
    public GameObject Button;
    public PanelSelectModule PanelSelectModule;
    public GameObject PanelParameters;
    public Text ContinueButtonText;

    internal void Prepare(StoryProgress storyProgress)
    {
        StoryProgress = storyProgress;
        // Progress that has already begun jumps straight to the parameters panel, which may in
        // turn jump to the dialogue. This screen is still filled in afterwards.
        if (storyProgress.HasStarted()) {
            ButtonNextClicked();
        }

        var isVisited = Saver.Story.GetInstance(storyProgress.Story.Id).FinishedCount > 0;
        gameObject.GetElementByName("Informations").SetActive(isVisited);
        var count = storyProgress.Story.GetAllEndings().Count;
        var found = Saver.Story.GetInstance(storyProgress.Story.Id).EndingsIds.Count;
        // The int cast truncates the percentage: 3 of 8 endings gives 37.5, shown as 37.
        var text = string.Format(Game.Me.T9Gui.T("game.youFound.endings.short"), found, count,
            ((int) ((float) found / (float) count * 100f)).ToString());
        gameObject.GetElementByName("Informations").GetElementByName<Text>("FinishedText").text = text;
        // Listeners are cleared first so that repeated Prepare calls keep a single handler.
        gameObject.GetElementByName<Button>("Informations").onClick.RemoveAllListeners();
        gameObject.GetElementByName<Button>("Informations").onClick.AddListener(() => {
            InitPopup.Init(storyProgress.Story);
        });
        ContinueButtonText.text = Game.Me.T9Gui.T("button.continue");
        Text.GetComponent<Text>().text = storyProgress.Story.Preset.Text;
        // The image is hidden when the preset has no main sprite.
        Image.SetActive(storyProgress.Story.Preset.MainSprite != null);
        if (storyProgress.Story.Preset.MainSprite != null) {
            Image.GetComponent<Image>().sprite = storyProgress.Story.Preset.MainSprite;
        }

        var backPanelSprite = storyProgress.Story.Preset.BackPanelSprite;
        Game.Me.SetBackPanelSprite(backPanelSprite);
    }

    public void ButtonNextClicked()
    {
        SoundManager.Play(SoundManager.Type.Click);
        PanelParameters.SetActive(true);
        PanelParameters.GetComponent<PanelParameters>().Prepare(StoryProgress.Story, StoryProgress);
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Game.Me.ClosePopup(true);
            PanelSelectModule.gameObject.SetActive(true);
            PanelSelectModule.Prepare();
            gameObject.SetActive(false);
        }
    }

}
