/*
 * Shows a story's parameters before play, with one cloned row per visible parameter and a reset
 * button when saved parameter attributes exist. Continue leads into the dialogue, and Escape
 * returns to module selection. Prepare must receive the story and progress first, because
 * ResetProgress and ButtonNextClicked reuse the stored fields.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Text = UnityEngine.UI.Text;

public class PanelParameters : MonoBehaviour
{

    readonly List<GameObject> OldPanels = new List<GameObject>();
    public GameObject PanelOneParam, PanelDialogue;
    public Text Title, ContinueButtonText;
    Story Story;
    public PanelSelectModule PanelSelectModule;
    StoryProgress StoryProgress;

    internal void Prepare(Story story, StoryProgress storyProgress)
    {
        Story = story;
        StoryProgress = storyProgress;
        // Progress that has already begun skips straight to the dialogue. The rest of Prepare
        // still runs on this now inactive panel.
        if (storyProgress.HasStarted())
        {
            ButtonNextClicked();
        }

        gameObject.GetElementByName<Text>("TextTitle").text = Game.Me.T9Gui.T("panel.parameters.title");
        ContinueButtonText.text = Game.Me.T9Gui.T("button.continue");
        gameObject.GetElementByName<Text>("ButtonResetText").text = Game.Me.T9Gui.T("button.resetParams.text");

        // Destroys the rows built by the previous Prepare before new ones are created.
        foreach (var m in OldPanels)
        {
            Destroy(m);
        }
        gameObject.GetElementByName("ButtonReset").SetActive(Saver.StorySavedAttributes.IsAnythingSaved(story));

        var position = 0;
        // The template row is active while it is cloned and is hidden again afterwards, so only
        // the clones remain visible.
        PanelOneParam.SetActive(true);
        foreach (var paramProgress in StoryProgress.Parameters.Values.Where(t => t.Param.IsVisible))
        {
            var panelStatus = Object.Instantiate(PanelOneParam);
            panelStatus.GetComponent<PanelOneParam>().Prepare(paramProgress);
            panelStatus.transform.SetParent(PanelOneParam.transform.parent);
            // SetParent keeps world scale by default, so the local scale is reset to 1 to fit the
            // layout.
            panelStatus.transform.localScale = new Vector3(1f, 1f, 1f);
            panelStatus.SetActive(true);
            OldPanels.Add(panelStatus);
            position++;
        }
        PanelOneParam.SetActive(false);
    }

    public void ResetProgress()
    {
        // Drops the saved attributes, replaces the progress with a fresh one, and rebuilds the
        // panel from it.
        Saver.StorySavedAttributes.Remove(Story);
        StoryProgress = new StoryProgress(Story);
        Prepare(Story, StoryProgress);
    }

    public void ResetInformationsClicked()
    {
        var popupScript = Game.Me.CreatePopup();
        var elements = new System.Collections.Generic.List<Element>();
        elements.Add(new Element.Text(Game.Me.T9Gui.T("button.resetParams.information")));
        popupScript.Init(elements, new Popup.Attributes()
            {DefaultButton = new Element.Button(Game.Me.T9Gui.T("button.back"), Element.Button.Toggle._OnClick)});
    }

    public void ButtonNextClicked()
    {
        SoundManager.Play(SoundManager.Type.Click);
        PanelDialogue.SetActive(true);
        PanelDialogue.GetComponent<PanelDialogue>().Prepare(Story, StoryProgress);
        gameObject.SetActive(false);
    }

    void Update()
    {
        // Escape leaves this panel and rebuilds the module list.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            PanelSelectModule.gameObject.SetActive(true);
            PanelSelectModule.Prepare();
            gameObject.SetActive(false);
        }
    }

}
