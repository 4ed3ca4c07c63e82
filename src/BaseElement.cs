/*
 * Common base for story elements that carry translated text and an optional background. The
 * constructor translates the text key through the game's translator and turns escaped '\n'
 * sequences into real line breaks. It rejects a translated result that is the empty string, but
 * lets a null result through.
 */
using System;
using UnityEngine;

public abstract class BaseElement
{
    /// <summary>
    /// Text can not be ''.
    /// </summary>
    protected readonly string _Text;

    public readonly Sprite CustomBg;
    /// <summary>
    /// Encounter.GetText sets this when the element is shown in game, and uses it to pick the seen
    /// colour.
    /// </summary>
    public bool WasSeen;

    public abstract bool IsApplicable(StoryProgress storyProgress);

    public abstract bool IsAlwaysAplicable();

    public abstract bool AnythingToSayAfterClicked();


    public BaseElement(string text, Sprite customBg = null)
    {

        _Text = Game.Me.T9Game.T(text);
        if (_Text != null)
        {
            _Text = _Text.Replace("\\n", "\n");
        }

        if (_Text == "")
        {
            throw new Exception("Text can not be ''.");
        }


        CustomBg = customBg;

    }

    public string Text
    {
        get
        {
            return _Text;
        }
    }

    public override string ToString()
    {
        return GetType().Name + ", text: " + Text;
    }


}
