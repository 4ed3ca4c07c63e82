/*
 * Fills one parameter row with a sentence built from the parameter's name, current value and
 * description, plus its sprite. It also sets up an information button, shown only for permanent
 * parameters, that opens a popup describing the start, current and maximum values.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelOneParam : MonoBehaviour
{

    public GameObject Text, Image;

    internal void Prepare(ParameterProgress paramProgress)
    {
        var t9 = Game.Me.T9Gui;
        var param = paramProgress.Param;
        var text = param.Text + ", " + t9.T("youHave") + " " + paramProgress.StringValueGeritive +
                   param.ShowAdditionalText() + ". " + param.Desc;

        Text.GetComponent<Text>().text = text;
        Image.GetComponent<Image>().sprite = param.Sprite;
        // The information button is visible only when the parameter is permanent.
        gameObject.GetElementByName("Informations").SetActive(param.IsPermanent);
        var informationsButton = gameObject.GetElementByName<Button>("Informations");
        // Clearing first keeps a single handler if Prepare runs more than once on the same row.
        informationsButton.onClick.RemoveAllListeners();
        informationsButton.onClick.AddListener(() => {
            var popup = Game.Me.CreatePopup();
            var elements = new System.Collections.Generic.List<Element>();
            // The placeholders in the translated template are replaced with the parameter's
            // genitive name and its start, current and maximum values.
            elements.Add(new Element.Text(Game.Me.T9Gui.T("parameter.permanent.info") + "\n\n" +
                                       Game.Me.T9Gui.T("button.permanent.biggerValue").Replace("{geritive}", param.Geritive)
                                           .Replace("{startValue}", param.StartValue.ToString())
                                           .Replace("{actualValue}", paramProgress.StringValue)
                                           .Replace("{maxValue}", param.MaxValue.ToString())));
            popup.Init(elements, new Popup.Attributes() {DefaultButton = Element.Button.Toggle});
        });
    }

}
