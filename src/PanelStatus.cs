/*
 * Displays one parameter in the status bar with its coloured name and sprite, and keeps its value
 * text in step with the parameter.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelStatus : MonoBehaviour
{

    public GameObject Text;
    public GameObject Image;
    public Text TextName;
    public ParameterProgress ParameterProgress;

    internal void Prepare(ParameterProgress progress)
    {
        TextName.text = progress.Param.Text.SetColor(progress.Param.TextColor);
        ParameterProgress = progress;
        Image.GetComponent<Image>().sprite = progress.Param.Sprite;
    }

    void Update()
    {
        // Polls every frame and writes only when the value changes; a null value is shown as empty
        // text. Prepare must run first, or ParameterProgress is null.
        if (Text.GetComponent<Text>().text != (ParameterProgress.StringValue ?? "")) {
            Text.GetComponent<Text>().text = (ParameterProgress.StringValue ?? "");
        }
    }
}
