/*
 * Holds a story definition: its id, preset with parameters, encounters by id, first encounter and
 * module. Endings are found by scanning every encounter's answers for EndGameChange elements and
 * are cached on the first request. The remaining methods build text dumps that are written to the
 * Unity log or returned as a string.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using System;

public class Story {
	public readonly string Id;
	public readonly Preset Preset;
	public readonly Dictionary<string, Encounter> Encounters;
	public readonly Encounter FirstEncounter;
	public readonly Module Module;
	/// <summary>
	/// Filled by GetAllEndings on its first call and reused afterwards.
	/// </summary>
	List<EndGameChange> Endings;

	public Story(string id, Preset preset, Dictionary<string, Encounter> encounters, Encounter firstEncounter, Module module) {
		Id = id;
		Preset = preset;
		Encounters = encounters;
		FirstEncounter = firstEncounter;
		Module = module;
	}

	/// <summary>
	/// Find returns the first ending with a matching id; when none matches, an exception is thrown.
	/// </summary>
	internal EndGameChange GetEnding(string endingId) {
		var el = GetAllEndings().Find(e => e.Id == endingId);
		if (el == null) {
			throw new Exception(string.Format("There is no ending with id {0} in story {1}", endingId, Id));
		}
		return el;
	}

	/// <summary>
	/// An ending reachable from several answers is added once per occurrence, so Count (stored as
	/// AllEndings in Saver.Story) counts occurrences rather than distinct ids.
	/// </summary>
	internal List<EndGameChange> GetAllEndings() {
		if (Endings == null) {
			var endings = new List<EndGameChange>();
			foreach (var ec in Encounters.Values) {
				foreach (var ral in ec.Requirements) {
					if (ral.BaseElement is Answer) {
						foreach (var r in (ral.BaseElement as Answer).ReqsWithChanges) {
							if (r.BaseElement is EndGameChange) {
								endings.Add(r.BaseElement as EndGameChange);
							}
						}
					}
				}
			}
			Endings = endings;
		}
		return Endings;
	}

	/// <summary>
	/// Logs every translatable text on its own line: the preset text, then each parameter's text,
	/// description and genitive, then each encounter's texts. PrepSentence outputs only the text
	/// followed by a newline.
	/// </summary>
	internal void PrintForTranslations() {
		string translations = "";
		translations += PrepSentence("preset.text", Preset.Text);

		foreach (var p in Preset.Parameters.Values) {
			translations += PrepSentence("param."+p.Id+".text",p.Text);
			translations += PrepSentence("param." + p.Id + ".desc", p.Desc);
			translations += PrepSentence("param." + p.Id + ".geritive", p.Geritive);

		}

		foreach (var ec in Encounters.Values) {
			translations += PrepSentence(ec.Id + ".text", ec.GetTextInner());
			int countAns = 1;
			int countAdd = 1;
			// Answers and additional texts are numbered separately, and only when they have text;
			// for example, answer, text, answer gives ans1, add1, ans2. The change counter
			// advances even for changes without text, so change numbers follow position in
			// ReqsWithChanges.
			foreach (var ral in ec.Requirements) {
				if(ral.BaseElement.Text!= null) {
					string id = ec.Id;
					if(ral.BaseElement is Answer) {
						id = ".ans" + (countAns++);
					} else {
						id = ".add" + (countAdd++);
					}
					translations += PrepSentence(ec.Id + id + ".text", ral.BaseElement.Text);
					if(ral.BaseElement is Answer) {
						var a = ral.BaseElement as Answer;
						int countC = 1;
						foreach (var r in a.ReqsWithChanges) {
							if (r.BaseElement.Text != null) {
								translations += PrepSentence(ec.Id + id + ".change" + countC +".text", r.BaseElement.Text);
							}
							countC++;
						}
					}

				}
				
			}
		}
		Debug.Log("translations: " + translations);
	}

	/// <summary>
	/// Walks encounters the same way as PrintForTranslations but skips the preset and parameters.
	/// PrepWords returns the text unchanged, so texts are joined without separators.
	/// </summary>
	internal void PrintWords() {
		string words = "";
		foreach (var ec in Encounters.Values) {
			words += PrepWords(ec.Id + ".text", ec.GetTextInner());
			int countAns = 1;
			int countAdd = 1;
			foreach (var ral in ec.Requirements) {
				if (ral.BaseElement.Text != null) {
					string id = ec.Id;
					if (ral.BaseElement is Answer) {
						id = ".ans" + (countAns++);
					} else {
						id = ".add" + (countAdd++);
					}
					words += PrepWords(ec.Id + id + ".text", ral.BaseElement.Text);
					if (ral.BaseElement is Answer) {
						var a = ral.BaseElement as Answer;
						int countC = 1;
						foreach (var r in a.ReqsWithChanges) {
							if (r.BaseElement.Text != null) {
								words += PrepWords(ec.Id + id + ".change" + countC + ".text", r.BaseElement.Text);
							}
							countC++;
						}
					}

				}

			}
		}
		Debug.Log("words: " + words);
	}

	private static string PrepWords(string id, string text) {
		return text;
	}
	private static string PrepSentence(string id,string text) {
		return
		$"{text}\n";
	}

	/// <summary>
	/// Builds a readable outline with Polish labels. Parameters are listed with hidden ones marked,
	/// then each encounter with its requirements, additional texts, answers and each answer's
	/// conditional changes.
	/// </summary>
	internal string PrintStoryForHuman() {
		string s = "Story "+Id+"\n\nParametry" ;
		foreach (var p in Preset.Parameters.Values) {
			s += "\n\t"+ (p.IsVisible ? "": "UKRYTY ")+ p.Id + " zaczynasz mając " + p.StartValue;
		}
		var keys = Encounters.Values.ToList();
		foreach (var ec in Encounters.Values) {
			// next is the following encounter in Encounters.Values order, or null for the last
			// one. It is used to hide jumps that only lead to the next encounter.
			var next = keys.Count == keys.IndexOf(ec) + 1? null : keys[keys.IndexOf(ec) + 1];
			// Newlines in the encounter text are escaped so each encounter heading stays on one
			// line.
			s += "\n\nSyt: " + ec.Id + "\n\t" + ec.GetTextInner().Replace("\n", "\\n")+" ( syt -> "+ (next==null? "<nic>" : next.Id) +")";
			foreach (var r in ec.Requirements) {
				string front = "\t";
				if (r.BaseElement.Text != null) {
					if (r.GetText() != "") {
						front += "\t";
						s += "\n" + front + "jeśli " + r.GetText();
					}
					if(r.BaseElement is AdditionalText) {
						var addText = r.BaseElement as AdditionalText;
						front += "\t";
						s += "\n" + front + "() : "+addText.Text;
					}
					if(r.BaseElement is Answer) {
						var a = r.BaseElement as Answer;
						front += "\t";
						s+="\n" + front +
							"Odp"  +(a.IdExplicitlyDefined? " " +a.Id : "")+": " + r.BaseElement.Text;
						front += "\t";
						foreach (var rr in a.ReqsWithChanges) {
							string reqText = "";
							if(rr is ParamRequirement) {
								var realReq = rr as ParamRequirement;
								reqText = "jeśli "+realReq.Param.Id + realReq.Sign.Text + realReq.Value;
							}
							if (rr is AnswerRequirement) {
								var realReq = rr as AnswerRequirement;
								reqText = "jeśli " + realReq.Answer.Id;
							}
							string changeText = "";
							if(rr.BaseElement is ParamChange) {
								var change = rr.BaseElement as ParamChange;
								changeText = change.Param.Id+" "+change.GetTextWithValue();
							}
							if(rr.BaseElement is EncounterChange) {
								var change = rr.BaseElement as EncounterChange;
								// A jump to the following encounter produces no change text. The
								// line below is printed only when there is change text or the
								// element has its own text.
								if (change.Encounter != next) {
									changeText = "syt -> " + change.Encounter.Id;
								}
							}
							if(rr.BaseElement is EndGameChange) {
								changeText = "endGame -> " + (rr.BaseElement as EndGameChange).Id;
							}
							if (changeText != "" || rr.BaseElement.Text != null) {
								s += "\n" + front + reqText + " ("+ changeText+") : "+rr.BaseElement.Text;
							}
							
						}
						
					}
				}
			}
		}


		return s;
	}

	internal string GetIdForAnalytics() {
		return Module.GetIdForAnalytics();
	}
}
