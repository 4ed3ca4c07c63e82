using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// <summary>
/// A module to read. It contains story but also lots of meta descritpion how the module should 
/// be presented on the main screen. 
/// </summary>
public class Module {
    /// <summary>
    /// A human-visible name of the module.
    /// </summary>
    public readonly string Name;
    /// <summary>
    /// A short string, used in file names and similar.
    /// Id is like a name, but human does not see it in the interface.
    /// </summary>
    public readonly string Id;
    /// <summary>
    /// Determines which part of module is available.
    /// </summary>
    public _Version Version;
    /// <summary>
    /// A human-visible text, which lists which things are there to find in this module.
    /// It will be shown to human to help him choose the module.
    /// </summary>
    public readonly string WhatInside;
    /// <summary>
    /// A human readable text with the straight forward info about the authors.
    /// </summary>
    public readonly string Authors;
    /// <summary>
    /// Like Authors, but this time without the authors, just with special thanks
    /// (for example for authors of images)
    /// </summary>
    public readonly string SpecialThanks;
    public readonly DateTime? PremiereDate;
    public readonly string MusicAuthor;
    public readonly string MusicLink;
    public readonly string MusicLicence;
    /// <summary>
    /// Date which defines if we can play dif. version
    /// </summary>
    public DateTime? DemoPremiereDate;

    public readonly Dictionary<Language, string> Languages = new Dictionary<Language, string>();

    // Constructor (should be private, but used in some tests)
    public Module(string name, string id, _Version mv, 
        string whatInside, Dictionary<Language, string> languages, string authors, string specialThanks, 
        DateTime? premiereDate, string musicAuthor, string musicLink, string musicLicence)
    {
        Name = name;
        Id = id;
        // A purchase recorded in PlayerPrefs upgrades a not-bought full module to Full, so the
        // bought state survives restarts even though the XML only says "full".
        if (mv == _Version.FullNotBought && 
            PlayerPrefs.GetInt("bought." + Id, 0) == 1) 
            mv = _Version.Full;
        Version = mv;
        WhatInside = whatInside;
        Languages = languages;
        Authors = authors;
        // An empty string is stored as null, so the info popup, which checks for null, skips the
        // special thanks line.
        SpecialThanks = (specialThanks == "") ? null : specialThanks;
        PremiereDate = premiereDate;
        MusicAuthor = musicAuthor;
        MusicLink = musicLink;
        MusicLicence = musicLicence;
    }

    // Path
    public string Path { get { return Id; } }

    internal bool IsBought()
    {
        return Version != _Version.FullNotBought;
    }

    internal void SetIsBought()
    {
        // The key must match the one read in the constructor, or the purchase would be forgotten
        // on the next load.
        PlayerPrefs.SetInt("bought." + Id, 1);
        Version = _Version.Full;
    }

    static internal Module FromXml(XmlNode moduleXml)
    {
        // A missing id attribute fails here, before the name or any other attribute is read.
        var id = moduleXml.Attributes["id"].Value;
        // check for not implemented settings
        moduleXml.ContainsOnly(id, 
            "name", "id", "whatInside", "languages", 
            "version", 
            "authors", "availableFrom", "image", "specialThanks",
            "musicAuthor", "musicLink", "musicLicence",
            "translation-en", "translation-it");
        // read in understandable way
        var name = moduleXml.Attributes["name"].Value;
        var whatInside = moduleXml.Attributes["whatInside"].Value;
        var languages = new List <Language>();
        { var langsString = moduleXml.Attributes["languages"].Value; 
            // An empty languages attribute leaves the list empty; splitting it would yield one
            // empty language id.
            if (langsString != "") {
                languages = langsString.Split(';').Select(t => Language.FromString(t)).ToList();
            }
        }

        var translations = new Dictionary<Language, string>();
        foreach (var lang in languages) {
            // For example, a language with Id "en" reads the "translation-en" attribute, one of
            // the names allowed by ContainsOnly above.
            var s = "translation-" + lang.Id;
            var translation = string.Empty;
            if (moduleXml.Check(s)) {
                translation = moduleXml.Attributes[s].Value;
            }
            // Every listed language gets an entry, with an empty string when no translation
            // attribute exists; the info popup skips empty values.
            translations.Add(lang, translation);
        }
        DateTime? availableFrom = null;
        if (moduleXml.Check("availableFrom")) {
            // Parsed with the current culture, so the date format in the XML must match it.
            availableFrom = Convert.ToDateTime(moduleXml.Attributes["availableFrom"].Value);
        }
        if (moduleXml.Check("image")) {
            // The attribute is allowed by ContainsOnly but rejected here, so modules with an image
            // fail loudly.
            throw new XmlLoaderException("We don't support image in modules.xml for: " + id);
        }
        var version = _Version.FromString(moduleXml.Attributes["version"].Value);
        var authors = moduleXml.Attributes["authors"].Value;
        var specialThanks = moduleXml.Check("specialThanks") ?  moduleXml.Attributes["specialThanks"].Value : null;
        string musicAuthor = null;
        string musicLink = null;
        string musicLicence = null;
        if (moduleXml.Check("musicAuthor"))
            musicAuthor = moduleXml.Attributes["musicAuthor"].Value;
        if (moduleXml.Check("musicLink"))
            musicLink = moduleXml.Attributes["musicLink"].Value;
        if (moduleXml.Check("musicLicence"))
            musicLicence = moduleXml.Attributes["musicLicence"].Value;
        return new Module(name, id, version, whatInside, translations, authors, specialThanks, availableFrom, musicAuthor, musicLink, musicLicence);
    }
    
    internal string GetIdForAnalytics()
    {
        // For example, a module with id "x" is reported as "xdemo" while not bought, and as "x"
        // after purchase.
        return this.Id + (this.Version == _Version.FullNotBought ? "demo" : "");
    }


    public class _Version
    {
        string _Name;
        string _Explanaition;
        readonly Color MaterialColor;

        public _Version(string name, string explanaition, Color materialColor)
        {
            _Name = name;
            _Explanaition = explanaition;
            MaterialColor = materialColor;
        }
        static public _Version FromString(string theString)
        {
            switch (theString) {
                case "short":
                    return Mini;
                case "full":
                    // demo-only version
                    if (!Game.Me.FullVersion)
                        return FullNotBought;
                    else
                        return Full;
                default:
                    throw new XmlLoaderException("There is no version from string: " + theString);
            }
        }

        static public readonly _Version
            Full = new _Version("adventure.full", "adventure.full.explanaition", Color.green),
            Mini = new _Version("adventure.mini", "adventure.mini.explanaition", Color.yellow),
        // version which is in the build on Google Store
            FullNotBought = new _Version("adventure.demo", "adventure.demo.explanaition", Color.gray);

        public string Name {
            get {
                return Game.Me.T9Gui.T(_Name);
            }
        }

        internal string Explanation {
            get {
                var t = Game.Me.T9Gui.T(_Explanaition);
                // The demo explanation text carries a {0} placeholder filled with the answer limit
                // of the demo.
                if (this == FullNotBought) {
                    t = t.Replace("{0}", Config.DemoAnswerLimit.ToString());
                }
                return t;
            }
        }
        internal Material GetMaterial(Material versionMaterial) {
            // A copy is made so the shared material passed in keeps its color; each call creates a
            // new material.
            var coloredMaterial = new Material(versionMaterial);
            coloredMaterial.color = MaterialColor;
            // Only the Full version animates, and the random feed de-synchronises the animation
            // between panels.
            if (this == _Version.Full) {
                coloredMaterial.SetFloat("_Animate", 1);
                coloredMaterial.SetFloat("_RandomFeed", UnityEngine.Random.Range(0f, 1f));
            }
            return coloredMaterial;
        }
    }
}
