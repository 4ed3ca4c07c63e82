/*
 * Holds a selectable player type: a translated name, its parameters keyed by string, main and
 * back-panel sprites, an ambient clip and a default select sound.
 */
using System.Collections.Generic;
using UnityEngine;

public class Preset
{
    public readonly string Text;

    public readonly Dictionary<string, Param> Parameters;

    public readonly Sprite MainSprite;

    public readonly Sprite BackPanelSprite;

    public readonly AudioClip Ambient;

    public readonly AudioClip DefaultSelect;

    public readonly string EncounterStartText;

    /// <summary>
    /// Preset - a user type, with several parameters.
    /// </summary>
    public Preset(string text, Dictionary<string, Param> parameters, Sprite mainSprite, Sprite backPanelSprite, AudioClip ambient, AudioClip defaultSelect)
    {
        IT9 t9 = Game.Me.T9Game;
        Text = t9.T(text);
        Parameters = parameters;

        MainSprite = mainSprite;
        BackPanelSprite = backPanelSprite;

        Ambient = ambient;
        DefaultSelect = defaultSelect;
    }
}
