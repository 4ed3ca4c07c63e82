/*
 * Builds the game's data objects from XML nodes: a preset with its parameters, the module list and
 * its demo override, and a story's encounters with their answers, requirements and changes.
 * Encounters load in two passes: LoadOnlyEncounters creates every Encounter from its attributes,
 * and LoadChildrenOfEncounter must run afterwards with that dictionary and a preset's parameters,
 * because answers, requirements and changes look up encounters and parameters by id. In the second
 * pass each child of an encounter goes through a dispatcher into answer, requirement and change
 * loaders. The answers loaded so far, the end-game changes and the permanent parameter changes are
 * shared across all encounters of one call, so their ids stay unique and later references can be
 * resolved. Validation failures are raised as XmlLoaderException, and several levels catch it and
 * rethrow it with their own context prefixed to the message.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.Linq;
using System;
using static XmlNodeExtensions;
using System.Text.RegularExpressions;

/// <summary>
/// Every member is static and no fields exist, so all shared state travels through the dictionaries
/// and lists passed between the methods.
/// </summary>
public class XmlLoader
{
    /// <summary>
    /// Reads the preset's own attributes, then treats every child node as a parameter definition
    /// keyed by its id. text, img and sound are read without a presence check, while backPanelImg
    /// and selectSoundDefault fall back to null when absent.
    /// </summary>
    internal static Preset LoadPreset(XmlNode presetXml)
    {
        string text = presetXml.Attributes["text"].Value;
        // Paths are handed to Resources.Load as written; a path that finds no asset yields null
        // rather than an exception.
        Sprite img = Resources.Load<Sprite>(presetXml.Attributes["img"].Value);
        Sprite backPanelImg = presetXml.Check("backPanelImg") ? Resources.Load<Sprite>(presetXml.Attributes["backPanelImg"].Value) : null;

        AudioClip sound = Resources.Load<AudioClip>(presetXml.Attributes["sound"].Value);
        AudioClip selectSoundDefault = presetXml.Check("selectSoundDefault") ? Resources.Load<AudioClip>(presetXml.Attributes["selectSoundDefault"].Value) : null;

        var parameters = new Dictionary<string, Param>();
        var paramsXml = presetXml.ChildNodes;

        foreach (XmlNode paramXml in paramsXml)
        {
            var id = paramXml.Attributes["id"].Value;
            Param p = null;

            // A parameter is visible unless it has a visible attribute whose value is exactly
            // "false"; any other value, or no attribute at all, keeps it visible.
            var isVisible = !paramXml.Check("visible") || paramXml.Attributes["visible"].Value != "false";

            var deathText = paramXml.Check("deathText") ? paramXml.Attributes["deathText"].Value : null;
            // Only the result of Check is used; the attribute's value is never read, so its text
            // does not change the outcome.
            var zeroIsDeath = paramXml.Check("zeroIsDeath");

            // deathText without zeroIsDeath is rejected; zeroIsDeath alone is allowed and leaves
            // deathText null.
            if (deathText != null && !zeroIsDeath)
            {
                throw new XmlLoaderException("You must set zeroIsDeath when setting death text.");
            }

            // A missing startValue means 0; a non-integer value makes int.Parse throw
            // FormatException, which is not turned into XmlLoaderException here.
            var startValue = 0;
            if (paramXml.Check("startValue"))
            {
                startValue = int.Parse(paramXml.Attributes["startValue"].Value);
            }

            // The parameter is permanent only when the attribute reads exactly "true", but the
            // maxValue ban below depends only on the attribute being present, so permanent="false"
            // together with maxValue is rejected as well.
            bool isPermanent = false;
            if (paramXml.Check("permanent"))
            {
                isPermanent = paramXml.Attributes["permanent"].Value == "true";

                if(paramXml.Check("maxValue"))
                {
                    throw new XmlLoaderException("You must not set maxValue for permanent parameters.");
                }
            }

            // Invisible parameters skip every display attribute; visible ones need text, desc, img
            // and zmniejsza, and may list named values as child nodes.
            if (!isVisible)
            {
                p = new InvisibleParam(id, zeroIsDeath, deathText, startValue, isPermanent);
            } else
            {
                string specialText = paramXml.Attributes["text"].Value;

                if (!paramXml.Check("desc"))
                {
                    throw new XmlLoaderException("Every parameter must have desc attribute: " + id);
                }

                string desc = paramXml.Attributes["desc"].Value;
                string geritive = null;
                Sprite img2 = Resources.Load<Sprite>(paramXml.Attributes["img"].Value);
                if (!paramXml.Check("zmniejsza"))
                {
                    throw new XmlLoaderException("Parameter with must have zmniejsza " + id);
                }

                geritive = paramXml.Attributes["zmniejsza"].Value;

                // Maps an integer value to a pair of its name and its masz text. Every child must
                // carry value, name and masz; two children with the same value make Dictionary.Add
                // throw ArgumentException.
                var textValues = new Dictionary<int, KeyValuePair<string, string>>();
                foreach (XmlNode textValueXml in paramXml.ChildNodes)
                {
                    if (!textValueXml.Check("value"))
                    {
                        throw new XmlLoaderException("Param.valueImage must have 'value' " + id);
                    }
                    if (!textValueXml.Check("name"))
                    {
                        throw new XmlLoaderException("Param.valueImage must have 'name' " + id);
                    }

                    if (!textValueXml.Check("masz"))
                    {
                        throw new XmlLoaderException("Param.valueImage must have 'masz' " + id);
                    }

                    var value = int.Parse(textValueXml.Attributes["value"].Value);
                    var name = textValueXml.Attributes["name"].Value;
                    var maszing = textValueXml.Attributes["masz"].Value;

                    textValues.Add(value, new KeyValuePair<string, string>(name,  maszing));
                }

                p = new Param(id, specialText, startValue, img2, zeroIsDeath, desc, geritive, deathText, isPermanent, textValues);

            }
            // Both kinds of parameter share this one dictionary, so a duplicate id among any of
            // them makes Add throw ArgumentException.
            parameters.Add(id, p);
        }

        return new Preset(text, parameters, img, backPanelImg, sound, selectSoundDefault);
    }

    /// <summary>
    /// Builds one Module per node, in document order, through Module.FromXml, with no checks of its
    /// own.
    /// </summary>
    internal static List<Module> LoadModules(XmlNodeList modulesXml)
    {
        var modules = new List<Module>();

        foreach (XmlNode moduleXml in modulesXml)
        {
            modules.Add(Module.FromXml(moduleXml));
        }

        return modules;
    }

    /// <summary>
    /// Builds the demo module list from modules already loaded. Each demo node names an existing
    /// module by id and may carry only the attribute names passed to ContainsOnly. The new Module
    /// copies every field of the matching original except availableFrom, which comes from the demo
    /// node and stays null when absent. The result follows the demo file's order, not the order of
    /// the original list.
    /// </summary>
    internal static List<Module> OverrideModules(List<Module> modules, XmlNodeList modulesDemoXml)
    {
        var newModules = new List<Module>();
        foreach (XmlNode moduleXml in modulesDemoXml)
        {
            string id = moduleXml.Attributes["id"].Value;
            moduleXml.ContainsOnly(id, "id", "availableFrom");

            DateTime? availableFrom = null;
            if (moduleXml.Check("availableFrom"))
            {
                // Convert.ToDateTime parses with the current culture and throws FormatException on
                // text it cannot read; that exception is not wrapped.
                availableFrom = Convert.ToDateTime(moduleXml.Attributes["availableFrom"].Value);
            }

            // An unknown id is reported here; First below depends on this check, since it throws
            // InvalidOperationException when nothing matches.
            if (! modules.Any(t => t.Id == id))
            {
                throw new XmlLoaderException("There is no module with id: " + id);
            }
            var originalModule = modules.First(t => t.Id == id);

            newModules.Add(new Module(originalModule.Name, 
                originalModule.Id, originalModule.Version,
                originalModule.WhatInside,
                originalModule.Languages, originalModule.Authors,
                originalModule.SpecialThanks, availableFrom,
                originalModule.MusicAuthor, originalModule.MusicLink,
                originalModule.MusicLicence));
        }

        // Both files must define the same number of modules; for example, three loaded modules
        // against two demo entries fails here even though both demo ids exist.
        if (modules.Count != newModules.Count)
        {
            throw new XmlLoaderException("You must have all modules defined in both modules-demo and modules xmls, but are different.");
        }

        return newModules;
    }

    /// <summary>
    /// First pass of story loading: creates every Encounter from its attributes alone, keyed by id,
    /// so the second pass can resolve references to encounters that appear later in the file. Only
    /// id and text are required; category, img and sound default to null.
    /// </summary>
    internal static Dictionary<string, Encounter> LoadOnlyEncounters(XmlNodeList encountersXml)
    {
        var encounters = new Dictionary<string, Encounter>();

        foreach (XmlNode encounterXML in encountersXml)
        {
            // The id is checked outside the try block because the catch below puts it into the
            // message.
            if (!encounterXML.Check("id"))
            {
                throw new XmlLoaderException("There is no 'id' in one of encounters.");
            }
            var id = encounterXML.Attributes["id"].Value;

            try
            {
                // Lists the attributes every encounter must carry; text is the only entry.
                foreach(string att in new string[] { "text" })
                {
                    if (!encounterXML.Check(att))
                    {
                        throw new XmlLoaderException("'" + att + "' not present");
                    }
                }

                string text = encounterXML.Attributes["text"].Value;

                string category = null;
                if (encounterXML.Check("category"))
                {
                    category = encounterXML.Attributes["category"].Value;
                }


                Sprite img = null;
                if (encounterXML.Check("img"))
                {
                    img = Resources.Load<Sprite>(encounterXML.Attributes["img"].Value);
                }

                AudioClip sound = null;
                if (encounterXML.Check("sound"))
                {
                    sound = Resources.Load<AudioClip>(encounterXML.Attributes["sound"].Value);
                }


                // Duplicate ids are reported with a readable message instead of letting
                // Dictionary.Add throw ArgumentException.
                if(encounters.ContainsKey(id))
                {
                    throw new XmlLoaderException("There are two encounters with the same name: " + id + ", this must be unique.");
                }

                encounters.Add(id, new Encounter(id, text, img, sound, category));
            }
            catch(XmlLoaderException e)
            {
                // Prefixes the encounter id and appends the inner stack trace, so the outermost
                // exception tells which encounter failed and where.
                throw new XmlLoaderException("In encounter '" + id + "': " + e.Message + ", stack: " + e.StackTrace);
            }
        }

        return encounters;
    }

    
    /// <summary>
    /// Second pass: fills each encounter created by LoadOnlyEncounters with its answers, additional
    /// texts and changes, and returns the same dictionary it was given. Every node must carry an id
    /// already present in encounters, or the indexer throws KeyNotFoundException. Answers from
    /// earlier encounters and earlier children stay visible to later ones, so a requirement on an
    /// answer can only name one that appears before it in the file. Afterwards every answer with an
    /// explicit id must be the target of some AnswerRequirement, or loading fails.
    /// </summary>
    public static Dictionary<string, Encounter> LoadChildrenOfEncounter(string storyDir, XmlNodeList
        encountersXml, Preset preset, Dictionary<string, Encounter> encounters)
    {
        // These collections span the whole call, not one encounter: loadedAnswers drives the
        // story-wide duplicate check and the answer lookups of later requirements, and the two
        // change dictionaries keep end-game ids and permanent changeIds unique across all
        // encounters.
        var loadedAnswers = new List<RequirementWithEl>();
        var allDefinedAnswersIds = new List<string>();
        var endGameChanges = new Dictionary<string, EndGameChange>();
        var permanentChanges = new Dictionary<string, ParamChange>();

        foreach (XmlNode encounterXML in encountersXml)
        {
            try
            {
                var encounter = encounters[encounterXML.Attributes["id"].Value];

                // The default next encounter is the one enumerated right after the current one in
                // encounters.Values, compared by reference. For the last encounter it stays null,
                // and then every answer there must name its own exit or end the game.
                Encounter nextEncounter = null;
                var afterEncounter = false;
                foreach (var enc in encounters.Values)
                {
                    if (afterEncounter)
                    {
                        nextEncounter = enc;

                        break;
                    }
                    if (enc == encounter)
                    {
                        afterEncounter = true;
                    }
                }

                var requirements = new List<RequirementWithEl>();

                // Counts answers across all children of this encounter, including answers nested
                // in req nodes, and is passed by ref so nested loaders advance it; LoadAnswer uses
                // it to build ids such as "forest/3" for the third answer when no id is given.
                var answerNumberInThisEncounter = 0;
                foreach(XmlNode childOfEncouunter in encounterXML.ChildNodes)
                {
                    // Catches this misspelling with a clearer message than the dispatcher's
                    // generic unknown-node error.
                    if(childOfEncouunter.Name == "asnwer")
                    {
                        throw new XmlLoaderException("There is a typo. You have written 'asnwer' instead of answer, please fix.");
                    }

                    // Only the Answer elements of loadedAnswers are passed on, as a fresh list, so
                    // answers loaded from the current child are not visible to requirements inside
                    // that same child.
                    var newLoadedAnswers = LoadAnswersAndAdditionalTextsAndChangesWithRequirements(childOfEncouunter, preset.Parameters, loadedAnswers.Where(t => t.BaseElement is Answer).Select(t => t.BaseElement as Answer).ToList(), encounters, nextEncounter, endGameChanges, encounter, ref answerNumberInThisEncounter, permanentChanges);
                    // Answers are handled before the texts and changes of the same child, so
                    // within requirements each child's answers come before its other elements.
                    foreach (var childRWEl in newLoadedAnswers.Where(t => t.BaseElement is Answer))
                    {
                        var answer = childRWEl.BaseElement as Answer;
                        // Answer ids must be unique across the whole story, whether explicit or
                        // generated; the cast holds because only Answer elements are ever added to
                        // loadedAnswers.
                        if (loadedAnswers.Any(t => (t.BaseElement as Answer).Id == answer.Id))
                        {
                            throw new XmlLoaderException("There already is an answer with id: " + answer.Id + " declared.");
                        }
                        if(childRWEl.BaseElement is Answer)
                        {
                            loadedAnswers.Add(childRWEl);
                        }

                        if (requirements.Any(t => t.BaseElement is Answer && (t.BaseElement as Answer).Id == answer.Id))
                        {
                            throw new XmlLoaderException("When trying to add " + answer.Id + ". There already is an answer with id: " + answer.Id + " in its encounter.");
                        }
                        requirements.Add(childRWEl);

                        // Every explicitly named answer is recorded. The loop at the end expects
                        // each of them to be referred to by some requirement, and reports any that
                        // is not as unused.
                        if (answer.IdExplicitlyDefined)
                        {
                            allDefinedAnswersIds.Add(answer.Id);
                        }
                    }

                    foreach (var el in newLoadedAnswers)
                    {
                        if (el.BaseElement is AdditionalText || el.BaseElement is Change)
                        {
                            requirements.Add(el);
                        }
                    }
                }

                // The encounter needs at least one answer that is always applicable and whose
                // unconditioned target is not this same encounter; an answer that only loops back
                // here does not count.
                bool anyAnswerWithoutReqs = false;
                foreach (var answer in requirements.Where(n => n.BaseElement is Answer))
                {
                    if (answer.BaseElement is Answer && answer.AlwaysAplicable() && (answer.BaseElement as Answer).GetEncounterIfAlwaysApplicable() != encounter)
                    {
                        anyAnswerWithoutReqs = true;
                        break;
                    }
                }

                if (!anyAnswerWithoutReqs)
                {
                    throw new XmlLoaderException("All answers have conditions, there may be a dead end in story. Please add at least one without conditions.");
                }
                // Runs only after every child of the encounter has been loaded and checked, so a
                // failing encounter adds nothing.
                encounter.AddAnswersWithReqs(requirements);

            }
            catch(XmlLoaderException e)
            {
                // The id is read again from the node because the local encounter variable is out
                // of scope in the catch block; the message gains that id and the inner stack
                // trace.
                throw new XmlLoaderException("In encounter " + encounterXML.Attributes["id"].Value + ": "
                    + e.Message + " trace: " + e.StackTrace);
            }
        }

        // Only AnswerRequirement counts as a use; a NotAnswerRequirement on the same answer leaves
        // its id in the list. List.Remove drops one occurrence per requirement, and explicit ids
        // are unique, so one reference is enough to clear an id.
        foreach(var enc in encounters.Values)
        {
            foreach(var req in enc.Requirements)
            {
                if(req is AnswerRequirement)
                {
                    allDefinedAnswersIds.Remove((req as AnswerRequirement).Answer.Id);
                }
            }
        }

        // Aggregate joins the leftover ids with commas; it runs only on a non-empty list, where it
        // cannot throw.
        if(allDefinedAnswersIds.Count > 0)
        {
            throw new XmlLoaderException("There are not used answers: " + allDefinedAnswersIds.Aggregate((t, y) => t + ", " + y));
        }

        return encounters;
    }
      
    /// <summary>
    /// Dispatches one child of an encounter by node name and always returns a list of
    /// RequirementWithEl. Bare answers, additional texts and changes come back as a single
    /// DummyRequirement each, while req nodes yield one requirement per nested element. Any
    /// XmlLoaderException is rethrown with the node name, its text or else its value, and its id.
    /// </summary>
    private static List<RequirementWithEl> LoadAnswersAndAdditionalTextsAndChangesWithRequirements(
        XmlNode answerWithReq,  Dictionary<string, Param> parameters,
        List<Answer> loadedAnswers, Dictionary<string, Encounter> encounters,
        Encounter nextEncounter, Dictionary<string, EndGameChange> endGameChanges, Encounter myEncounter,
        ref int answerNumberInThisEncounter, Dictionary<string, ParamChange> permanentChanges)
    {
        try
        {
            switch (answerWithReq.Name)
            {
                case "req":
                    return LoadRequirementForAnswerOrAdditionalText(answerWithReq, parameters, loadedAnswers, encounters, nextEncounter, endGameChanges, myEncounter, ref answerNumberInThisEncounter, permanentChanges);

                case "answer":
                    // Incremented before loading, so the first answer of an encounter gets number
                    // 1.
                    answerNumberInThisEncounter += 1;
                    var answer = LoadAnswer(answerWithReq, encounters, parameters, loadedAnswers, nextEncounter, endGameChanges, myEncounter, answerNumberInThisEncounter, permanentChanges);
                    var list = new List<RequirementWithEl>();
                    list.Add(new DummyRequirement(answer));
                    return list;

                case "additionalText":
                    var addText = new AdditionalText(answerWithReq.Attributes["text"].Value);
                    var list2 = new List<RequirementWithEl>();
                    list2.Add(new DummyRequirement(addText));
                    return list2;

                case "change":
                    var list3 = new List<RequirementWithEl>();
                    list3.Add(new DummyRequirement(LoadChange(answerWithReq, encounters, parameters, endGameChanges, permanentChanges, myEncounter)));
                    return list3;

                default:
                    throw new XmlLoaderException("There is no case for node name: " + answerWithReq.Name);
            }
        }
        catch(XmlLoaderException e)
        {
            // Missing attributes become empty strings so the message still builds; text is
            // preferred over value when both are present.
            var id = answerWithReq.Check("id") ? answerWithReq.Attributes["id"].Value : "";
            var text = answerWithReq.Check("text") ? answerWithReq.Attributes["text"].Value : "";
            var value = answerWithReq.Check("value") ? answerWithReq.Attributes["value"].Value : "";

            throw new XmlLoaderException("When loading " + answerWithReq.Name + ", " + (!string.IsNullOrEmpty(text) ? text : value) + ": " + id + " " + e.Message);
        }
    }

    /// <summary>
    /// Loads a req node that guards answers, additional texts or changes: every child is loaded
    /// first, then the condition built from what and id is attached to each child, giving one
    /// requirement per child. A req with no children returns an empty list. The condition may test
    /// a parameter value or refer to an answer or an encounter, either directly or through the not
    /// variants.
    /// </summary>
    private static List<RequirementWithEl> LoadRequirementForAnswerOrAdditionalText(XmlNode requirementForAnswerOrAdditionalText, 
        Dictionary<string, Param> parameters, List<Answer> loadedAnswers, Dictionary<string, Encounter> encounters,
        Encounter nextEncounter, Dictionary<string, EndGameChange> endGameChanges, Encounter myEncounter, ref int answerNumberInThisEncounter,
        Dictionary<string, ParamChange> permanentChanges)
    {
        var requirements = new List<RequirementWithEl>();

        var children = new List<BaseElement>();

        // Children load before what and id are checked, so answers inside a req advance the shared
        // answer counter, and changes inside it are validated, even when the req itself is
        // rejected afterwards.
        foreach (XmlNode childOfRFA in requirementForAnswerOrAdditionalText.ChildNodes)
        {
            switch (childOfRFA.Name)
            {
                case "answer":
                    answerNumberInThisEncounter += 1;
                    var ans = LoadAnswer(childOfRFA, encounters, parameters, loadedAnswers, nextEncounter, endGameChanges, myEncounter, answerNumberInThisEncounter, permanentChanges);
                    children.Add(ans);
                    break;
                case "additionalText":
                    var addText = new AdditionalText(childOfRFA.Attributes["text"].Value);
                    children.Add(addText);
                    break;
                case "change":
                    var ch = LoadChange(childOfRFA, encounters, parameters, endGameChanges, permanentChanges, myEncounter);
                    children.Add(ch);
                    break;
                default:
                    throw new XmlLoaderException("Only answer and additionalTexts are allowed here, found: " + childOfRFA.Name);
            }
        }

        if (! requirementForAnswerOrAdditionalText.Check("what"))
        {
            throw new XmlLoaderException("There has to be an attribute named 'what' ");
        }
        var what = requirementForAnswerOrAdditionalText.Attributes["what"].Value;

        if (! requirementForAnswerOrAdditionalText.Check("id"))
        {
            throw new XmlLoaderException("There has to be an attribute named 'id'");
        }
        var id = requirementForAnswerOrAdditionalText.Attributes["id"].Value;

        switch(what)
        {
            case "param":
                if(!parameters.ContainsKey(id))
                {
                    throw new XmlLoaderException("There is no param with id: " + id);
                }
                {
                    var param = parameters[id];

                    // A missing sign defaults to "equal"; ReqSign.FromString is called once per
                    // child with the same string.
                    var signString =
                        requirementForAnswerOrAdditionalText.Check("sign") ? requirementForAnswerOrAdditionalText.Attributes["sign"].Value : "equal";

                    if (!requirementForAnswerOrAdditionalText.Check("value"))
                    {
                        throw new XmlLoaderException("There have to be an attribute named 'value'");
                    }
                    // value is required and parsed as int; a FormatException from int.Parse is not
                    // an XmlLoaderException, so the dispatcher's handler does not add its context
                    // to it.
                    var value = int.Parse(requirementForAnswerOrAdditionalText.Attributes["value"].Value);

                    requirements = children.Select(t => new ParamRequirement(param, ReqSign.FromString(signString), value, t)).ToList<RequirementWithEl>();
                }
                break;
            case "answer":

                // Only answers in loadedAnswers can be named, that is answers from earlier
                // encounters and earlier children of this one.
                if(loadedAnswers.All(t => t.Id != id))
                {
                        
                    throw new XmlLoaderException("There is no answer with this id "
                        + id + " when requirement for answer. All answers: " + loadedAnswers.Select(t => t.Id).Aggregate((t, y) => t + ", " + y));

                }
                else
                {
                    var answer = loadedAnswers.First(t => t.Id == id);
                    // An answer requirement may not carry text; the notAnswer case below accepts
                    // it.
                    if (requirementForAnswerOrAdditionalText.Check("text"))
                    {
                        throw new XmlLoaderException("You can not use text in answer requirement (" + requirementForAnswerOrAdditionalText.Attributes["text"].Value + ").");
                    }
                    requirements = children.Select(t => new AnswerRequirement(answer, t)).ToList<RequirementWithEl>();
                }
                break;
            case "notAnswer":

                if (loadedAnswers.All(t => t.Id != id))
                {
                    throw new XmlLoaderException("There is no answer with id "
                        + id + " when requirement for answer. All answers: " + loadedAnswers.Select(t => t.Id).Aggregate((t, y) => t + ", " + y));
                }
                else
                {
                    var answer = loadedAnswers.First(t => t.Id == id);

                    string text = null;
                    if(requirementForAnswerOrAdditionalText.Check("text"))
                    {
                        text = requirementForAnswerOrAdditionalText.Attributes["text"].Value;
                    }

                    requirements = children.Select(t => new NotAnswerRequirement<BaseElement>(answer, t)).ToList<RequirementWithEl>();
                }
                break;
            case "encounter":
                if (!encounters.ContainsKey(id))
                {
                    throw new XmlLoaderException("There is no encounter with id " + id + " when loading. ");
                }
                else
                {
                    var encounter = encounters[id];
                    requirements = children.Select(t => new EncounterRequirement(encounter, t)).ToList<RequirementWithEl>();
                }
                break;
            case "notEncounter":
                if (!encounters.ContainsKey(id))
                {
                    throw new XmlLoaderException("There is no encounter with id " + id + " when loading. ");
                }
                else
                {
                    var encounter = encounters[id];
                    requirements = children.Select(t => new NotEncounterRequirement(encounter, t)).ToList<RequirementWithEl>();
                }
                break;
            default:
                // This is NotImplementedException, not XmlLoaderException, so the catch blocks
                // that add encounter and node context do not handle it.
                throw new NotImplementedException("There is no implementation for loading requirement of what: " + what);
        }

        return requirements;
    }

    /// <summary>
    /// Builds one Answer with its conditional changes and ensures it has exactly one way to leave
    /// the encounter: an always-applicable encounter change or an always-applicable end-game
    /// change. When it has neither, an unconditioned change to nextEncounter is appended; with more
    /// than one always-applicable encounter change it fails.
    /// </summary>
    private static Answer LoadAnswer(XmlNode answerXml, Dictionary<string, Encounter> encounters, Dictionary<string, Param> parameters, List<Answer> loadedAnswers, Encounter nextEncounter,
        Dictionary<string, EndGameChange> endGameChanges, Encounter myEncounter, int answerNumberInThisEncounter, Dictionary<string, ParamChange> permanentChanges)
    {
        if(answerXml.Name != "answer")
        {
            throw new XmlLoaderException("There is no support for nesting requirements for " + answerXml.Name);
        }

        // The default id joins the encounter id and the answer's position, for example "cave/2";
        // an explicit id attribute replaces it and marks the answer as one that must be referenced
        // somewhere in the story.
        var id = myEncounter.Id + "/" + answerNumberInThisEncounter;
        var idExplicitlyDefined = false;
        if (answerXml.Check("id")) // jesli nie, to jest po prostu kolejny z encountera wid
        {
            idExplicitlyDefined = true;
            id = answerXml.Attributes["id"].Value;

            // An explicit id made only of digits, such as "12", is rejected; "a12" passes.
            if (Regex.IsMatch(id, @"^\d+$"))
            {
                throw new XmlLoaderException("Id " + id + " can not be numeric. Please add one letter to this id.");
            }
        }

        if (!answerXml.Check("text"))
        {
            throw new XmlLoaderException("There must be text field in answer " + id);
        }
        var text = answerXml.Attributes["text"].Value;

        AudioClip sound = null;
        if (answerXml.Check("sound"))
        {
            sound = Resources.Load<AudioClip>(answerXml.Attributes["sound"].Value);
        }

        // These attributes are rejected outright on an answer; conditions and effects must come as
        // req and change children instead.
        foreach(string key in new string[] { "param", "paramMin", "answerId", "notAnswerId", "isPermanent" })
        {
            if(answerXml.Check(key))
            {
                throw new XmlLoaderException("Attribute " + key + " is not allowed.");
            }
        }

        var requirements = new List<RequirementWithEl>();

        // paramRequirementCount counts req children whose first requirement is a ParamRequirement,
        // and paramId remembers the parameter they test; all such reqs in one answer must test the
        // same parameter.
        var paramRequirementCount = 0;
        var paramId = "";

        try
        {
            foreach (XmlNode reqForChange in answerXml.ChildNodes)
            {
                var name = reqForChange.Name;
                switch (name)
                {
                    case "req":
                        var reqs = LoadRequirementForChange(reqForChange, parameters, encounters, loadedAnswers, endGameChanges, permanentChanges, myEncounter);
                        try
                        {

                            // An empty req returns an empty list, so reqs[0] throws
                            // ArgumentOutOfRangeException, which the handler below reports as an
                            // empty requirement. Only the first element is inspected because every
                            // requirement of one req shares the same condition.
                            if(reqs[0] is ParamRequirement)
                            {
                                paramRequirementCount++;
                                var paramReqID = (reqs[0] as ParamRequirement).Param.Id;
                                // With a first param req on hp and a second on gold, paramId still
                                // holds hp when the second arrives, so loading fails.
                                if (paramRequirementCount > 1 && paramId != paramReqID)
                                {
                                    throw new XmlLoaderException(String.Format("You can only test for one param inside answer requirements. And are checking {0} and {1}", paramReqID, paramId));
                                }
                                paramId = (reqs[0] as ParamRequirement).Param.Id;
                            }
                            requirements.AddRange(reqs);
                        }
                        catch(ArgumentOutOfRangeException e)
                        {
                            throw new XmlLoaderException("Requirement can't be empty.");
                        }
                        break;
                    case "change":
                        var change = LoadChange(reqForChange, encounters, parameters, endGameChanges, permanentChanges, myEncounter);
                        requirements.Add(new DummyRequirement(change));
                        break;
                    default:
                        throw new XmlLoaderException("Only change or req names can be used as answer children. But is: " + name);
                }
            }

            // Exactly one param req is rejected; none at all, or two or more on the same
            // parameter, are accepted. For example, two reqs on hp with different signs pass,
            // while a single req on hp fails here.
            if(paramRequirementCount == 1)
            {
                throw new XmlLoaderException("If there are param requirements in answer, they must be more than one, but are " + paramRequirementCount + " . Please fix. ");
            }

            //Encounter changes in answer

            if (answerXml.Check("targetEncounter"))
            {
                // targetEncounter adds an unconditioned encounter change with no sprite and no
                // text; the value "self" stands for the answer's own encounter.
                var targetEncounterId = answerXml.Attributes["targetEncounter"].Value;

                if(targetEncounterId == "self")
                {
                    targetEncounterId = myEncounter.Id;
                }

                if (!encounters.ContainsKey(targetEncounterId))
                {
                    throw new XmlLoaderException("There is no encounter " + targetEncounterId + " defined in targetEncounter.");
                }

                requirements.Add(new DummyRequirement(new EncounterChange(encounters[targetEncounterId], null, null)));
            }

            // Counts unconditioned exits among all requirements, including the targetEncounter
            // change just added. An always-applicable EndGameChange counts as exactly one exit and
            // stops the scan, so it also overrides any encounter changes counted before it.
            int alwaysAplicableNextEncounterChanges = 0;

            foreach(var reqWEl in requirements)
            {
                if(reqWEl.BaseElement is EncounterChange && reqWEl.AlwaysAplicable())
                {
                    alwaysAplicableNextEncounterChanges++;
                }

                if(reqWEl.BaseElement is EndGameChange && reqWEl.AlwaysAplicable())
                {
                    alwaysAplicableNextEncounterChanges = 1;
                    break;
                }
            }

            // With no unconditioned exit the answer falls through to the next encounter. With both
            // a targetEncounter and an unconditioned encounter change child, the count is 2 and
            // loading fails.
            if(alwaysAplicableNextEncounterChanges == 0)
            {
                if (nextEncounter == null)
                {
                    throw new XmlLoaderException("Answer " + id + " doesn't have always aplicable encounter change and there are no more encounters.");
                }

                requirements.Add(new DummyRequirement(new EncounterChange(nextEncounter, null, null)));
            }
            else if (alwaysAplicableNextEncounterChanges > 1)
            {
                throw new XmlLoaderException("There must one always aplicable encounter change, but are " + alwaysAplicableNextEncounterChanges);
            }
        }
        catch(XmlLoaderException e)
        {
            // Prefixes the answer id; the empty-requirement error raised above passes through here
            // as well.
            throw new XmlLoaderException("answer " + id + " - change/req: " + e.Message);
        }

        return new Answer(id, idExplicitlyDefined, text, sound, requirements);
    }

    /// <summary>
    /// Loads a req inside an answer, whose children must all be change nodes because LoadChange
    /// rejects any other name. Returns one requirement per change, all sharing the condition built
    /// from what and id, or an empty list when the req has no children. Changes are loaded, and
    /// end-game or permanent changes registered in the shared dictionaries, before what and id are
    /// validated.
    /// </summary>
    private static List<RequirementWithEl> LoadRequirementForChange(XmlNode reqForChangeXml, 
        Dictionary<string, Param> parameters, Dictionary<string, Encounter> encounters, List<Answer> loadedAnswers,
        Dictionary<string, EndGameChange> endGameChanges, Dictionary<string, ParamChange> permanentChanges, Encounter myEncounter)
    {
        var children = new List<Change>();

        foreach(XmlNode child in reqForChangeXml.ChildNodes)
        {
            children.Add(LoadChange(child, encounters, parameters, endGameChanges, permanentChanges, myEncounter));
        }

        if (!reqForChangeXml.Check("what"))
        {
            throw new XmlLoaderException("There has to be an attribute named 'what' ");
        }
        var what = reqForChangeXml.Attributes["what"].Value;

        if (!reqForChangeXml.Check("id"))
        {
            throw new XmlLoaderException("There has to be an attribute named 'id'");
        }
        if(reqForChangeXml.Check("text")) // otherwise might be treated as a change satisfy, but we want to prevent change chains in first place.
        {
            throw new XmlLoaderException("You can not use text in requirements. (" + reqForChangeXml.Attributes["text"].Value + ")");
        }
        var id = reqForChangeXml.Attributes["id"].Value;

        switch (what)
        {
            case "param":

                if (!parameters.ContainsKey(id))
                {
                    throw new XmlLoaderException("There is no param with id: " + id);
                }

                var param = parameters[id];

                var signString =
                    reqForChangeXml.Check("sign") ? reqForChangeXml.Attributes["sign"].Value : "equal";

                if (!reqForChangeXml.Check("value"))
                {
                    throw new XmlLoaderException("There have to be an attribute named 'value'");
                }
                var value = int.Parse(reqForChangeXml.Attributes["value"].Value);

                return children.Select(t => new ParamRequirement(param, ReqSign.FromString(signString), value, t)).ToList<RequirementWithEl>();

            case "answer":

                if (loadedAnswers.Any(t => t.Id == id))
                {
                    var answer = loadedAnswers.First(t => t.Id == id);
                    return children.Select(t => new AnswerRequirement(answer, t)).ToList<RequirementWithEl>();
                }
                else
                {
                    throw new XmlLoaderException("There is no answer with id " + id + " when loading. All answers: " + loadedAnswers.Count);
                }

            case "notAnswer":


                if (loadedAnswers.Any(t => t.Id == id))
                {
                    var answer = loadedAnswers.First(t => t.Id == id);
                    return children.Select(t => new NotAnswerRequirement<Change>(answer, t)).ToList<RequirementWithEl>();
                }
                else
                {
                    throw new XmlLoaderException("There is no answer with id " + id + " when loading. All answers: " + loadedAnswers.Count);
                }

            case "encounter":

                // Any and First scan the dictionary entries and match ids the same way ContainsKey
                // and the indexer would.
                if (encounters.Any(t => t.Key == id))
                {
                    var enc = encounters.First(t => t.Key == id);
                    return children.Select(t => new EncounterRequirement(enc.Value, t)).ToList<RequirementWithEl>();
                }
                else
                {
                    throw new XmlLoaderException("There is no encounter with id " + id + " when loading. All encounters : " + encounters.Count);
                }

            case "notEncounter":

                if (encounters.Any(t => t.Key == id))
                {
                    var enc = encounters.First(t => t.Key == id);
                    return children.Select(t => new NotEncounterRequirement(enc.Value, t)).ToList<RequirementWithEl>();
                }
                else
                {
                    throw new XmlLoaderException("There is no encounter with id " + id + " when loading. All encounters : " + encounters.Count);
                }

            default:
                throw new NotImplementedException("There is not implementation for loading requirement of " + what);
        }
    }

    /// <summary>
    /// Builds one change from a change node, chosen by what: an encounter change, a parameter
    /// change, an end-game change or, when what is absent, a plain text change. text and img are
    /// optional except where a case requires them. End-game changes are recorded in endGameChanges
    /// as soon as they are built.
    /// </summary>
    private static Change LoadChange(XmlNode changeXml, Dictionary<string, Encounter> encounters, Dictionary<string, Param> parameters,
        Dictionary<string, EndGameChange> endGameChanges, Dictionary<string, ParamChange> permanentChanges, Encounter myEncounter)
    {
        if(changeXml.Name != "change")
        {
            throw new XmlLoaderException("Only change can be loaded here.");
        }
        string what = null;
        if (changeXml.Check("what"))
        {
            what = changeXml.Attributes["what"].Value;
        }

        string id = null;
        if (changeXml.Check("id"))
        {
            id = changeXml.Attributes["id"].Value;
        }

        string specialText = null;
        if (changeXml.Check("text"))
        {
            specialText = changeXml.Attributes["text"].Value;
        }

        foreach (string key in new string[] { "reqParam", "minParam", "maxParam", "paramMin", "param" })
        {
            if (changeXml.Check(key))
            {
                throw new XmlLoaderException("Attribute " + key + " is not allowed in change.");
            }
        }

        Sprite additionalSprite = null;
        if (changeXml.Check("img"))
        {
            additionalSprite = Resources.Load<Sprite>(changeXml.Attributes["img"].Value);
        }

        // A missing what leaves null, which selects the text-only case below.
        switch (what)
        {
            case "encounter":
                // id was read above only when present, so this check must come before ContainsKey,
                // which throws ArgumentNullException on a null key.
                if (!changeXml.Check("id"))
                {
                    throw new XmlLoaderException("There must be an 'id' attribute in " + what + " change");
                }
                if (!encounters.ContainsKey(id))
                {
                    throw new XmlLoaderException("There is no encounter with id: " + id);
                }

                var enc = encounters[id];

                // Text is optional
                return new EncounterChange(enc, additionalSprite, specialText);

            case "param":
                // Passes the whole node on; LoadParamChange reads and validates every attribute
                // again itself, so it needs nothing computed here.
                return LoadParamChange(changeXml, parameters, permanentChanges, myEncounter);

            case "endGame":
                if (changeXml.Check("value"))
                {
                    throw new XmlLoaderException("We don't allow value attributes in end game changes.");
                }

                if (!changeXml.Check("id"))
                {
                    throw new XmlLoaderException("There must be an 'id' attribute in " + what + " change that has to unique.");
                }

                // End-game ids must be unique across the whole story load because endGameChanges
                // is shared by every encounter of the call.
                if (endGameChanges.ContainsKey(id))
                {
                    throw new XmlLoaderException("There already is an endGame change with id: " + id);
                }

                if (! changeXml.Check("text"))
                {
                    throw new XmlLoaderException("There is no text in end game change with id: " + id);
                }

                // specialText is not null here, since text was required just above.
                var endGameChange = new EndGameChange(id, specialText, additionalSprite);

                endGameChanges.Add(id, endGameChange);

                return endGameChange;

            case null:
                // Both missing and empty text are rejected for a change without what.
                if (string.IsNullOrEmpty(specialText))
                {
                    throw new XmlLoaderException("In empty change there must be text.");
                }

                return new TextChange(specialText, additionalSprite);
                
            default:
                throw new XmlLoaderException("There is no support for change with type: " + what);
        }
    }

    /// <summary>
    /// Builds a parameter change from a change node that names an existing parameter by id and
    /// carries exactly one of value or valueSet; value builds a ParamChangeChange and valueSet a
    /// ParamChangeSet. Changes to permanent parameters need a changeId unused in permanentChanges,
    /// and are then stored there and passed to the parameter's RegisterChange.
    /// </summary>
    public static ParamChange LoadParamChange(XmlNode changeXml, Dictionary<string, Param> parameters, Dictionary<string, ParamChange> permanentChanges, Encounter myEncounter)
    {
        // what is used only in the error message below.
        string what = null;
        if (changeXml.Check("what"))
        {
            what = changeXml.Attributes["what"].Value;
        }

        string id = null;
        if (changeXml.Check("id"))
        {
            id = changeXml.Attributes["id"].Value;
        }

        string specialText = null;
        if (changeXml.Check("text"))
        {
            specialText = changeXml.Attributes["text"].Value;
        }

        foreach (string key in new string[] { "reqParam", "minParam", "maxParam", "paramMin", "param" })
        {
            if (changeXml.Check(key))
            {
                throw new XmlLoaderException("Attribute " + key + " is not allowed in change.");
            }
        }

        Sprite additionalSprite = null;
        if (changeXml.Check("img"))
        {
            additionalSprite = Resources.Load<Sprite>(changeXml.Attributes["img"].Value);
        }

        if (!changeXml.Check("id"))
        {
            throw new XmlLoaderException("There must be an 'id' attribute in param change");
        }
        if (!parameters.ContainsKey(id))
        {
            throw new XmlLoaderException("There is no parameter with id: " + id);
        }

        if (!changeXml.Check("value") && !changeXml.Check("valueSet"))
        {
            throw new XmlLoaderException("You have to define 'value' or 'valueSet' attribute in param change ");
        }

        if(changeXml.Check("value") && changeXml.Check("valueSet"))
        {
            throw new XmlLoaderException("You can't define 'value' and 'valueSet' attributes at the same time in param change ");
        }

        // Visible parameters need text on every change; invisible ones may leave it out.
        if (specialText == null && parameters[id].IsVisible)
        {
            throw new XmlLoaderException("In visible paramchange there has to be text in " + what + " change for " + parameters[id].Id + " param change.");
        }

        var valueStr = changeXml.Check("value") ? changeXml.Attributes["value"].Value : changeXml.Attributes["valueSet"].Value;
        // valueSet is true exactly when the node uses valueSet; the checks above guarantee that
        // only one of the two attributes exists.
        var valueSet = changeXml.Check("value") ? false : true;

        var value = 0;
        try
        {
            // Only FormatException is translated; a number outside the int range raises
            // OverflowException unchanged.
            value = int.Parse(valueStr);
        }
        catch (FormatException e)
        {
            throw new XmlLoaderException("Value has incorrect format : " + valueStr);
        }

        // Zero is allowed only with valueSet: value="0" is rejected, while valueSet="0" is
        // accepted.
        if (value == 0 && !valueSet)
        {
            throw new XmlLoaderException("Value change can not be zero");
        }

        var param = parameters[id];

        string changeId = null;
        // Permanent parameters need a changeId, no negative number and no reused changeId. The
        // sign check covers valueSet too, so valueSet="-1" fails just as value="-3" does.
        if (param.IsPermanent)
        {
            if (!changeXml.Check("changeId"))
            {
                throw new XmlLoaderException("Change for permanent parameter must have changeId. " + id);
            }
            changeId = changeXml.Attributes["changeId"].Value;

            if (value < 0)
            {
                throw new XmlLoaderException("Permanent parameters can not be decreased.");
            }

            if(permanentChanges.ContainsKey(changeId))
            {
                throw new XmlLoaderException("There already is permanent change with this change id: " + changeId);
            }
        }

        ParamChange paramChange = null;

        if(valueSet)
        {
             paramChange = new ParamChangeSet(parameters[id], value, specialText, additionalSprite, changeId);
        }
        else
        {
            paramChange = new ParamChangeChange(parameters[id], value, specialText, additionalSprite, changeId);
        }

        // Registration happens only after every check has passed, so a rejected change never
        // enters permanentChanges.
        if (param.IsPermanent)
        {
            permanentChanges.Add(changeId, paramChange);

            param.RegisterChange(paramChange);
        }

        return paramChange;
    }

}
