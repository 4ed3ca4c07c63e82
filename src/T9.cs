/*
 * Loads one language's sentences from an XML TextAsset into an id-to-text dictionary, while
 * DummyT9 returns keys unchanged. The constructor finds the positions of the requested and default
 * languages among the languageId elements, then takes the child at that position from each
 * sentence. T looks a key up, falls back to the key itself, and turns literal \n into newlines.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System;

public class DummyT9 : IT9 {
    public string T(string text) {
        return text;
    }
}

public class T9 : IT9 {

    private readonly Dictionary<String, String> Dictionary = new Dictionary<string, string>();

    public T9(string translationsPath, Language langToLoad) {
        XmlDocument xmlDoc = new XmlDocument(); // xmlDoc is the new xml document.
        // With no resolver the parser does not fetch external resources such as DTDs or entities.
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(Resources.Load<TextAsset>(translationsPath).text); // load the file.

        XmlNodeList langNodes = xmlDoc.GetElementsByTagName("languageId");
        Language defaultLanguage = Language.DefaultLang;
        int defaultLanguageNum = 0;
        bool langIdIsDefined = false;
        int langsNumber = 0;
        int langToLoadNum = 0;
        int i = 0;
        // i is the element's zero-based position, which later indexes each sentence's children;
        // with pl, en, it listed and en requested, langToLoadNum becomes 1.
        foreach (XmlNode langNode in langNodes) {
            var languageId = ((XmlAttribute)langNode.Attributes["id"]).Value; //<languageId id="..."> e.g. pl, en, it
            var language = Language.FromString(languageId);
            if (language == langToLoad) {
                langIdIsDefined = true;
                langToLoadNum = i;
            }
            if (langNode.Check("default")) {
                defaultLanguage = language;
                defaultLanguageNum = i;
            }
            langsNumber++;
            i++;
        }
        if (defaultLanguage == null) {
            throw new Exception("One of the languages must be defined as default.");
        }
        // A requested language missing from the file falls back to the default language's
        // position.
        if (!langIdIsDefined) {
            langToLoad = defaultLanguage;
            langToLoadNum = defaultLanguageNum;
        }

        var xmlNodes = xmlDoc.GetElementsByTagName("sentence");
        foreach (XmlNode node in xmlNodes) {
            string id = ((XmlAttribute)node.Attributes["id"]).Value;

            if (this.Dictionary.ContainsKey(id)) {
                throw new Exception("There are two sentences with the same id: " + id + ", remove one.");
            }

            XmlNodeList sentences = node.ChildNodes; //<sentence id="%">
            // Each sentence needs exactly one child per declared language, or the positional
            // lookup below would not line up.
            if (sentences.Count != langsNumber) {
                throw new Exception($"In sentence {id} there are {sentences.Count} languages instead of {langsNumber}. ");
            }
            int i2 = 0;
            foreach (XmlNode subNode in node.ChildNodes) {
                if (i2 == langToLoadNum) {
                    // Only the child at the chosen position is checked against the language; the
                    // ids of the other children are never compared.
                    if (langToLoad != Language.FromString(((XmlAttribute)subNode.Attributes["id"]).Value)) {
                        throw new Exception($"All languages must be in the exact order. Lang {langToLoad.Id} has to be number {langToLoadNum + 1} in each sentence ({id}) as defined in languages.");
                    }
                    var text = ((XmlAttribute)subNode.Attributes["text"]).Value; //<id text="..."
                    this.Dictionary.Add(id, text);
                    break;
                }
                i2++;
            }
        }
    }

    string IT9.T(string text) {
        return T(text);
    }

    /// <summary>
    /// Null returns null; with no entry for "menu.title", that same string comes back.
    /// </summary>
    public string T(string text) {
        if(text == null) {
            return null;
        }
        if (!this.Dictionary.ContainsKey(text)) {
            return text.Replace("\\n", "\n");
        }
        return this.Dictionary[text].Replace("\\n", "\n");
    }
}

public class XmlLoaderException : Exception {
    public XmlLoaderException(string message) : base(message) {
    }
}
