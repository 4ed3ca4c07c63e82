/*
 * Tracks the current integer value of one story parameter during play and applies parameter
 * changes to it. The value starts at the parameter's start value. For permanent parameters it
 * remembers the ids of changes already applied, so a repeated permanent change is reported as
 * NotAppliedPermanent and leaves the value alone. Serialize and Deserialize store the value and
 * any applied-change ids as nested JSON strings. CloneMe copies both, so a copy can diverge from
 * the original without affecting it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using UnityEngine;

public class ParameterProgress
{
    private int _Value;
    public int Value
    {
        get { return _Value; }
        private set { _Value = value;
        }
    }
    /// <summary>
    /// When the parameter defines a name for the current value, the name pair's Key is returned;
    /// otherwise the number is returned. For example, Value 2 with no entry for 2 gives "2".
    /// </summary>
    public string StringValue { get {
            // if is text
            if (Param.ValueNames.ContainsKey(Value)) {
                return Param.ValueNames[Value].Key;
            }
            return Value.ToString();
        }

    }
    /// <summary>
    /// Uses the same lookup as StringValue but returns the pair's Value instead of its Key.
    /// </summary>
    public string StringValueGeritive
    {
			get
			{
				// if is text
				if (Param.ValueNames.ContainsKey(Value))
				{
					return Param.ValueNames[Value].Value;
				}
				return Value.ToString();
			}


    }
    public Param Param;
    /// <summary>
    /// Ids of changes already applied. Entries are added only when the change's parameter is
    /// permanent, and AlreadyApplied checks against them.
    /// </summary>
    HashSet<string> AppliedChanges = new HashSet<string>();

    public ParameterProgress(Param param)
    {
        Param = param;
        Value = param.StartValue;
    }

    public ParameterProgress CloneMe()
    {
        var newPp = new ParameterProgress(Param);
        newPp.Value = Value;
        foreach (var c in AppliedChanges)
        {
            newPp.AppliedChanges.Add(c);
        }
        return newPp;
    }

    /// <summary>
    /// Throws when the change targets a different parameter id. The new value is computed by the
    /// change from the current value. The result is Applied, or NotAppliedPermanent when a
    /// permanent change has been applied before.
    /// </summary>
    public ActionTaken ApplyChange(ParamChange c) {
        var returnValue = ActionTaken.NotApplied;
        if (c.Param.Id != Param.Id) {
            throw new Exception("Can not apply change, because parameters do not match. Change is " + c.Param + ". Parameter progress is: " + Param);
        }
        if (c.Param.IsPermanent && AlreadyApplied(c)) {
            returnValue = ActionTaken.NotAppliedPermanent;
        } else {
            Value = c.ApplyValue(Value);
            if (c.Param.IsPermanent) {
                AppliedChanges.Add(c.ChangeId);
            }
            returnValue = ActionTaken.Applied;
        }
        return returnValue;
    }
    
    public bool AlreadyApplied(ParamChange pc) {
        return AppliedChanges.Contains(pc.ChangeId);
    }

    /// <summary>
    /// kvp.Key is the parameter id, which must exist in the story preset. kvp.Value is the string
    /// written by Serialize, so the inner object is parsed a second time. "appliedChanges" is
    /// optional and is itself a JSON string.
    /// </summary>
    internal static ParameterProgress Deserialize(Story story, KeyValuePair<string, object> kvp) {
        ParameterProgress pp = new ParameterProgress(story.Preset.Parameters[kvp.Key]);
        var serializedInner = Json.Deserialize(kvp.Value.ToString()) as Dictionary<string, object>;
        pp._Value = int.Parse(serializedInner["value"].ToString());
        if (serializedInner.ContainsKey("appliedChanges")) {
            var appliedCh = Json.Deserialize(serializedInner["appliedChanges"].ToString()) as List<object>;
            foreach (var s in appliedCh) {
                pp.AppliedChanges.Add(s.ToString());
            }

        }

        return pp;
    }

    /// <summary>
    /// The value is written as a string, which is why Deserialize uses int.Parse. Having applied
    /// changes on a non-permanent parameter throws instead of saving.
    /// </summary>
    internal string Serialize() {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict["value"] = Value.ToString();
        if (AppliedChanges.Count > 0) {
            if (!Param.IsPermanent) {
                throw new Exception("We shouldn't save applied changes for non permanent changes: " + ToString());
            }
            dict["appliedChanges"] = Json.Serialize(AppliedChanges.ToList());
        }
        return Json.Serialize(dict);
    }
    public override string ToString()
    {
        // The count check is needed because Aggregate throws on an empty set.
        return Param.ToString()+", value: "+StringValue + ", applied changes: "+ (AppliedChanges.Count > 0 ? AppliedChanges.Aggregate((t, y) => t + ", " + y) : "none");
    }
}
