/*
 * Defines three fixed languages and picks the one for this device: a choice saved through Saver
 * comes first, then the system language, then DefaultLang. FromString finds a language by id by
 * scanning AllLangs, and a new device default is stored through Saver.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Language {

    public readonly static Language Pl = new Language("pl", "Polski", "Zmień na język Polski.");
    public readonly static Language En = new Language("en", "English", "Change language to English.");
    public readonly static Language It = new Language("it", "Italiano", "Cambia lingua in italiano.");
    public readonly static List<Language> AllLangs = new List<Language> { Pl, En, It };

    public static Language DefaultLang = En;

    public readonly string Id;
    public readonly string Name;
    public readonly string ChangeToSentence;
    private Language(string langId, string name, string changeToSentence) {
        this.Id = langId;
        this.Name = name;
        this.ChangeToSentence = changeToSentence;
    }

    /// <summary>
    /// Ids match exactly and case-sensitively, and an unknown id throws rather than returning null.
    /// </summary>
    internal static Language FromString(string p) {
        foreach(var l in AllLangs) {
            if (l.Id == p) return l;
        }
        throw new Exception("There is no lang with id " + p);
    }

    internal static Language GetLanguage() {
        var savedLang = Saver.GetDefaultLangForThisDevice();
        if (savedLang != null) { 
            return savedLang;
        }
        // Only English and Polish map from the system language, so an Italian or any other system
        // language falls through to DefaultLang.
        switch (Application.systemLanguage) {
            case SystemLanguage.English:
                return En;
            case SystemLanguage.Polish:
                return Pl;
        }
        return DefaultLang;
    }

    internal static void ChangeDefaultLanguageForThisDevice(Language l) {
        Saver.SaveDefaultLangeForThisDevice(l);
    }
}
