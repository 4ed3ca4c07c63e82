/*
 * Turns a requirement threshold into a translated difficulty word, which Answer uses for its tags.
 */
using System;

public static class DifficultyWords
{
    public static string ToDifficulty(this int v)
    {

        // Bands: 0 very easy, 1–2 easy, 3 average, 4–5 hard, 6–7 very hard, 8–9 heroic, 10–18
        // legendary.
        switch (v)
        {
            case 0:
                return Game.Me.T9Gui.T("difficultyText.veryEasy");
            case 1:
            case 2:
                return Game.Me.T9Gui.T("difficultyText.easy");
            case 3:
                return Game.Me.T9Gui.T("difficultyText.average");
            case 4:
            case 5:
                return Game.Me.T9Gui.T("difficultyText.hard");
            case 6:
            case 7:
                return Game.Me.T9Gui.T("difficultyText.veryHard");
            case 8:
            case 9:
                return Game.Me.T9Gui.T("difficultyText.heroic");
            case 10:
            case 11:
            case 12:
            case 13:
            case 14:
            case 15:
            case 16:
            case 17:
            case 18:
                return Game.Me.T9Gui.T("difficultyText.legendary");

        }
        // Negative values and values above 18 throw.
        throw new Exception(string.Format("There is no difficulty text from {0} value.", v));

    }
}
