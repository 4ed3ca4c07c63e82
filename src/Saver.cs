/*
 * Persists game state in Unity PlayerPrefs. This covers the in-progress StoryProgress per story,
 * device settings (language, music, hints, orientation), permanent parameter values carried
 * between playthroughs, per-story ending and answer statistics, and global counters. Values are
 * nested JSON: inner objects are serialized to strings and stored as string values of an outer
 * dictionary, so loaders deserialize twice. Story and GameProgress keep in-memory instances that
 * are read from PlayerPrefs on first access and written back on each change, while
 * StorySavedAttributes reads and writes PlayerPrefs directly.
 */
using MiniJSON;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Saver {
	//StoryProgress
	internal static void SaveStoryProgress(StoryProgress storyProgress) {
		// The key is "storyProgress." plus the story id; for example, story "forest" is stored
		// under "storyProgress.forest".
		PlayerPrefs.SetString(KeyForStoryProgress(storyProgress.Story.Id), storyProgress.Serialize());
	}
	private static string KeyForStoryProgress(string storyId) {
		return "storyProgress" + "." + storyId;
	}
	private static string KeyForDefaultLang() {
		return "defaultLang";
	}
	internal static StoryProgress LoadStoryProgress(global::Story story) {
		// A missing key yields "", which StoryProgress.Deserialize turns into null, so callers get
		// null when nothing is saved.
		return StoryProgress.Deserialize(PlayerPrefs.GetString(KeyForStoryProgress(story.Id)), story);
	}
	internal static void RemoveStoryProgress(string storyId) {
		PlayerPrefs.DeleteKey(KeyForStoryProgress(storyId));
	}
	internal static void SaveDefaultLangeForThisDevice(Language l) {
		PlayerPrefs.SetString(KeyForDefaultLang(), l.Id);
	}
	internal static Language GetDefaultLangForThisDevice() {
		string id = PlayerPrefs.GetString(KeyForDefaultLang());
		// An empty id (key never set) gives null instead of calling Language.FromString.
		Language l = (id!="") ? Language.FromString(id) : (Language)null;
		return l;
	}
	internal static bool IsMusicEnabled() {
		// A default of 1 means music and hints count as enabled until a value is saved. Horizontal
		// mode below defaults to off.
		return PlayerPrefs.GetInt("musicEnabled", 1)==1;

	}
	internal static void SaveMusicEnabled(bool musicOn) {
		PlayerPrefs.SetInt("musicEnabled", (musicOn?1:0));
	}
	internal static bool AreHintsEnabled() {
		return PlayerPrefs.GetInt("hintsEnabled", 1) == 1;

	}
	internal static void SaveHintsEnabled(bool hintsOn) {
		PlayerPrefs.SetInt("hintsEnabled", (hintsOn ? 1 : 0));
	}
	public static bool IsHorizontal() {
		return PlayerPrefs.GetInt("isHorizontal", 0) == 1;
	}
	public static void SaveSetHorizonal(bool isHorizontal) {
		PlayerPrefs.SetInt("isHorizontal", (isHorizontal ? 1 : 0));
	}
	/// <summary>
	/// Keeps permanent parameters under "&lt;storyId&gt;.savedAttributes". This key differs from
	/// the story progress key, so the data survives RemoveStoryProgress.
	/// </summary>
	public class StorySavedAttributes {
		private static string Key(global::Story s) {
			return s.Id + ".savedAttributes";
		}
		
		/// <summary>
		/// Replaces entries in sp.Parameters with the saved ones and leaves parameters absent from
		/// the save as they are. Does nothing when the key is empty or missing.
		/// </summary>
		public static void OverrideParametersIfSaved(StoryProgress sp) {
			string serialized = PlayerPrefs.GetString(Key(sp.Story));
			Debug.Log("loading story saved attributes from string: " + serialized);
			if (serialized != "") {
				Dictionary<string, object> json = (Dictionary<string, object>)Json.Deserialize(serialized);
				var parameters = Json.Deserialize(json["parameters"].ToString()) as Dictionary<string, object>;
				foreach(KeyValuePair<string, object> kvp in parameters) {
					var pp = ParameterProgress.Deserialize(sp.Story, kvp);
					sp.Parameters[pp.Param.Id] = pp;

				}
			}
		}

		//will not save the value if none of the paremeters is permanent or their value has not been changed yet
		internal static void Save(global::Story story, Dictionary<string, ParameterProgress> parameters) {
			bool anyPermanentChanged = false;
			foreach (ParameterProgress pp in parameters.Values.Where(t => t.Param.IsPermanent)) {
				if(pp.Value != pp.Param.StartValue) {
					anyPermanentChanged = true;
					break;
				}
			}
			if (anyPermanentChanged) {
				string serialized = Serialize( parameters.Values.Where(t => t.Param.IsPermanent) );
				Debug.Log("Story " + story.Id + " saved attributes: " + serialized);
				PlayerPrefs.SetString(Key(story), serialized);
			}
		}

		private static string Serialize(IEnumerable<ParameterProgress> parameters) {
			// Each ParameterProgress.Serialize result is already a JSON string and is serialized
			// again inside the "parameters" entry.
			var dict = new Dictionary<string, string>() { {"parameters", Json.Serialize(parameters.ToDictionary(t => t.Param.Id, t => t.Serialize()) )}};
			return Json.Serialize(dict);
		}

		internal static void Remove(global::Story story) {
			PlayerPrefs.DeleteKey(Key(story));
		}

		internal static bool IsAnythingSaved(global::Story theStory) {
			return PlayerPrefs.GetString(Key(theStory)) != "";
		}
	}

	/// <summary>
	/// Per-story statistics across all runs: finish count, number of endings, how often each ending
	/// was reached, and the answer ids used and seen. Instances are cached by story id and stored
	/// under the bare story id key.
	/// </summary>
	public class Story {
		static Dictionary<string, Story> Instances = new Dictionary<string, Story>();
		public int FinishedCount = 0;
		public int AllEndings = 0;
		public Dictionary<string, int> EndingsIds = new Dictionary<string, int>();
		public HashSet<string> UsedAnswerIds = new HashSet<string>();
		public HashSet<string> SeenAnswerIds = new HashSet<string>();

        private Story(int fc,Dictionary<string,int> ei, HashSet<string> usedAnswersIds,int allEndings, HashSet<string> seenAnswerIds) {
			this.FinishedCount = fc;
			this.EndingsIds = ei;
			this.UsedAnswerIds = usedAnswersIds;
			this.AllEndings = allEndings;
			this.SeenAnswerIds = seenAnswerIds;
		}

		/// <summary>
		/// The first call loads from PlayerPrefs; later calls return the same cached object, so
		/// edits are shared by all callers and persisted only when SaveEnding writes them.
		/// </summary>
		public static Story GetInstance(string storyId) {
			if (!Instances.ContainsKey(storyId)) {
				Instances.Add(storyId, Deserialize(PlayerPrefs.GetString(storyId)));
			}
			return Instances[storyId];
		}

		//1- is new ending
		internal static bool SaveEnding(global::Story story, StoryProgress StoryProgress) {
			var ss = GetInstance(story.Id);
			ss.FinishedCount++;
			ss.AllEndings= story.GetAllEndings().Count;
			bool isNewEnding = false;
			ss.UsedAnswerIds.UnionWith(StoryProgress.AnswersIds);
			ss.SeenAnswerIds.UnionWith(StoryProgress.SeenAnswers);
			EndGameChange egc = StoryProgress.GetEndGameChange();
			if(egc != null) {
				if (!ss.EndingsIds.ContainsKey(egc.Id)) {
					ss.EndingsIds[egc.Id] = 0;
					isNewEnding = true;
				}
				ss.EndingsIds[egc.Id]++;
			}
			PlayerPrefs.SetString(story.Id, Serialize(ss));
			return isNewEnding;
		}

		/// <summary>
		/// An empty string (nothing saved) gives zeroed statistics. "finishedCount" and
		/// "endingsIds" are required, while "allEndings" and both answer lists are optional.
		/// </summary>
		private static Story Deserialize(string serialized) {
			var eIds = new Dictionary<string,int>();
			var usedIds = new HashSet<string>();
			var seenIds = new HashSet<string>();
			int finishedCount = 0;
			int allEndings = 0;
			if (serialized != "") {
				Dictionary<string, object> json = (Dictionary<string, object>)Json.Deserialize(serialized);
				finishedCount = int.Parse(json["finishedCount"].ToString());
				if (json.ContainsKey("allEndings")) {
					allEndings = int.Parse(json["allEndings"].ToString());
				}
				var endingsIds = Json.Deserialize(json["endingsIds"].ToString()) as Dictionary<string, object>;
				foreach (KeyValuePair<string, object> kvp in endingsIds) {
					eIds[kvp.Key] = int.Parse(kvp.Value.ToString());
				}

				if (json.ContainsKey("usedAnswersIds")) {
					string serializedAnswerIds = json["usedAnswersIds"].ToString();
					if (serializedAnswerIds != "") {
						List<object> aids = Json.Deserialize(serializedAnswerIds) as List<object>;
						foreach (object o in aids) {
							usedIds.Add(o.ToString());
						}
					}
				}
				if (json.ContainsKey("seenAnswersIds")) {
					string serializedAnswerIds = json["seenAnswersIds"].ToString();
					if (serializedAnswerIds != "") {
						List<object> aids = Json.Deserialize(serializedAnswerIds) as List<object>;
						foreach (object o in aids) {
							seenIds.Add(o.ToString());
						}
					}
				}
			}
			return new Story(finishedCount, eIds, usedIds, allEndings ,seenIds);
		}

		/// <summary>
		/// Numbers are stored as strings, and lists as nested JSON strings, matching the parsing in
		/// Deserialize.
		/// </summary>
		private static string Serialize(Story ss) {
			string dict = Json.Serialize(
			new Dictionary<string,string>() {
				{ "finishedCount", ss.FinishedCount.ToString()}, 
				{ "endingsIds", Json.Serialize(ss.EndingsIds)},
				{"usedAnswersIds", Json.Serialize(ss.UsedAnswerIds.ToList()) },
				{"seenAnswersIds", Json.Serialize(ss.SeenAnswerIds.ToList()) },
				{"allEndings", ss.AllEndings.ToString() },

			});
			Debug.Log("serialized story: " + dict);
			return dict;
		}
	}

	/// <summary>
	/// Counters shared by all stories, as a lazily created singleton loaded from the
	/// "serializedProgress" key.
	/// </summary>
	public class GameProgress {
		private int StartScreenShownCount = 0;
		private int StoriesFinishedCount = 0;

		private static GameProgress Instance = null;
		private GameProgress() {
			string serialized = PlayerPrefs.GetString("serializedProgress");
			if (serialized != "") {
				Dictionary<string, object> json = (Dictionary<string, object>)Json.Deserialize(serialized);
				this.StartScreenShownCount = int.Parse(json["StartScreenShownCount"].ToString());
				this.StoriesFinishedCount = int.Parse(json["StoriesFinishedCount"].ToString());
			}
		}
		internal static GameProgress GetInstance() {
			if(Instance == null) {
				Instance = new GameProgress();
			}
			return Instance;
		}

		public void Save() {
			string serialized =Json.Serialize(
			            new Dictionary<string,string>() { {"StartScreenShownCount", StartScreenShownCount.ToString()}, {"StoriesFinishedCount", StoriesFinishedCount.ToString()} });

			PlayerPrefs.SetString("serializedProgress", serialized);
		}

		/// <summary>
		/// The post-increment returns the count before this call, so the first-ever showing returns
		/// 0. The new count is saved immediately.
		/// </summary>
		internal int StartScreenShown() {
			int wasStartScreenShown = StartScreenShownCount++;
			this.Save();
			return wasStartScreenShown;
		}

		/// <summary>
		/// The pre-increment returns the new total; for example, the third finish returns 3.
		/// </summary>
		internal int StoryFinished() {
			int progPlus = ++StoriesFinishedCount;
			this.Save();
			return progPlus;
		}

		internal int HowManyTimesFinished() {
			return this.StoriesFinishedCount;
		}

		/// <summary>
		/// Each call increments the counter through StartScreenShown, so this is true only for the
		/// first call on a device.
		/// </summary>
		internal bool ShowInformations() {
			bool showInfo = this.StartScreenShown()==0;
			return showInfo;
		}
	}
}
