/*
 * A story node with translated text, an image, a sound and a category, plus requirement-guarded
 * answers and additional texts attached after construction. GetText assembles the displayed text
 * and records what the player has seen.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// Encounter can't have text reference! It can break the game, because of uniqness of encounters.
/// </summary>
public class Encounter
{
    public readonly string Id;
    private readonly string Text;
    public readonly Sprite Image;
    public readonly AudioClip Sound;
    public List<RequirementWithEl> Requirements;
    public readonly string Category;
    public bool WasSeen;
    public Encounter(string id, string text, Sprite image, AudioClip sound, string category)
    {
        Id = id;
        Text = Game.Me.T9Game.T(text);
        Image = image;
        Sound = sound;
        Category = category;
    }

    /// <summary>
    /// Requirements can be set only once; a second call throws. It must be called before GetText,
    /// which iterates the list.
    /// </summary>
    public void AddAnswersWithReqs(List<RequirementWithEl> answerWithAdditionalTextReq)
    {
        if (Requirements != null)
        {
            throw new System.Exception("Answer Requirements already set and trying to re-...set?");
        }
        Requirements = answerWithAdditionalTextReq;
    }

    public string GetTextInner()
    {
        return Text;
    }

    internal string GetText(StoryProgress StoryProgress, bool isInGame = true)
    {

        string textWithHints = Text;

        // The text turns the seen colour only from the second in-game display on, because the flag
        // is set after this check.
        if (WasSeen)
        {
            textWithHints = textWithHints.SetColor(Config.Colors.Seen);
        }

        // Previews with isInGame false leave the seen flags untouched.
        if (isInGame)
        {
            WasSeen = true;
        }

        foreach (var recuirement in Requirements)
        {
            if (recuirement.BaseElement is AdditionalText
                && recuirement.IsApplicableReqAndEl(StoryProgress))
            {

                AdditionalText additionalText = (AdditionalText)recuirement.BaseElement;

                // Each applicable additional text goes on a new line and is coloured by its own
                // seen flag. When a ParamRequirement guards it, the param condition comes first.
                textWithHints = textWithHints + ("\n" + (recuirement is ParamRequirement ? " " + recuirement.GetText() : ""))
                    + additionalText.Text.SetColor(additionalText.WasSeen ? Config.Colors.Seen : Config.Colors.Normal);
                if (isInGame)
                {
                    recuirement.BaseElement.WasSeen = true;
                }
            }
        }
        return textWithHints.Replace("\\n", "\n");
    }
}
