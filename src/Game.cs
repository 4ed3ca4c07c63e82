using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

/// <summary>
/// Scene singleton reached through Game.Me. It rebuilds modules, translations and panels at startup
/// and again after a language change.
/// </summary>
public class Game : MonoBehaviour
{
    private Popup OpenedPopup;
    public Popup PopupPrefab;
    public PanelSelectModule PanelSelectModule;
    public GameObject PanelStartScreen;
    public GameObject PanelParameters;
    public GameObject PanelDialogue;
    public GameObject PanelError;
    public GameObject BackPanel;
    [SerializeField]
    private GameObject BehindBackPanel; //background for the image
    public Purchaser Purchaser = null;
    public List<Module> Modules;
    public List<ModuleStatistics> ModuleStatistic = new List<ModuleStatistics>();
    public bool PleaseUpdateStats;
    [Header("Set up by the Module RPG -> Change version menu.")]
    [ReadOnly]
    public bool FullVersion = false;
    public string DemoName = "Moduł RPG";
    public string DemoTrackingCode = "UA-00000000-7";
    public string DemoBundleIdentifier = "com.example.rpgModule";
    public string FullName = "Moduł RPG";
    public string FullTrackingCode = "UA-00000000-8";
    public string FullBundleIdentifier = "com.example.rpgModuleFull";
    public string Version;
    [ReadOnly]
    public int BundleVersion;
    public int BuildNumber;
    [Header("Demo attributes")]
    public Texture2D DemoTexture;
    [Header("Full version attributes")]
    public Texture2D FullTexture;
    public RealAnalyticsWrapper ActualAnalytics = null;
    public static Game Me;

    public IT9 T9Gui;
    public IT9 T9Modules;
    public IT9 T9Game;
    public SwipeChecker SwipeChecker
    {
        get
        {
            return GetComponent<SwipeChecker>();
        }
    }
    public Language Language;
    internal ViewManager ViewManager;

    internal void RefreshModules()
    {
        if (PanelSelectModule.gameObject.activeSelf)
        {
            PanelSelectModule.Prepare();
        }
    }

    internal Images Images
    {
        get
        {
            return GetComponent<Images>();
        }
    }
    private Sprite backPanelDefaultSprite;
    private Color backPanelDefaultColor;
    void Awake()
    {
        Application.targetFrameRate = 60;
        // Set in Awake so other scripts can use Game.Me from their Start. A second Game would
        // replace it.
        Me = this;
        // The defaults must be captured before SetBackPanelSprite(null), which restores from them.
        backPanelDefaultSprite = BehindBackPanel.GetComponent<UnityEngine.UI.Image>().sprite;
        backPanelDefaultColor = BehindBackPanel.GetComponent<UnityEngine.UI.Image>().color;
        SetBackPanelSprite(null);
        StartUp(false);
    }

    void Update()
    {
        if (PleaseUpdateStats)
        {
            // Cleared before the update, so a request raised during it is handled next frame
            // instead of being lost.
            PleaseUpdateStats = false;
            Me.PanelSelectModule.GetComponent<PanelSelectModule>().UpdateModuleStatsIfNeeded(ModuleStatistic);
        }
    }

    internal void ChangeGameLanguageTo(Language l)
    {
        Language.ChangeDefaultLanguageForThisDevice(l);
        StartUp(true);
    }

    internal void SetBackPanelSprite(Sprite backPanelSprite)
    {
        // null restores the original sprite and tint; a real sprite is shown untinted.
        BehindBackPanel.GetComponent<UnityEngine.UI.Image>().sprite = backPanelSprite ?? backPanelDefaultSprite;
        BehindBackPanel.GetComponent<UnityEngine.UI.Image>().color = backPanelSprite != null ? Color.white : backPanelDefaultColor;
    }

    void StartUp(bool forceShowInformations)
    {

        // Also runs on language change, so everything below is rebuilt from scratch.
        Language = Language.GetLanguage();
        GetComponent<AudioSource>().enabled = Saver.IsMusicEnabled();
        T9Gui = new T9("guiTranslations", Language);
        T9Modules = new T9("modulesTranslations", Language);

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(Resources.Load<TextAsset>("modules").text);
        XmlNodeList nodeList = doc.GetElementsByTagName("module");
        Modules = XmlLoader.LoadModules(nodeList);

        XmlDocument docDemo = new XmlDocument();
        docDemo.LoadXml(Resources.Load<TextAsset>("modules-demo").text);
        XmlNodeList nodeListDemo = docDemo.GetElementsByTagName("module");
        // The demo list is derived from the full list, so the full modules must be loaded first.
        List<Module> DemoModules = XmlLoader.OverrideModules(Modules, nodeListDemo);

        foreach (var module in Modules)
        {
            // The demo entry is matched by Id.
            var demo = DemoModules.FirstOrDefault(t => t.Id == module.Id);
            if (module.PremiereDate != null && demo.PremiereDate != null)
                if ((module.PremiereDate.Value - demo.PremiereDate.Value).TotalSeconds > 0)
                {
                    module.DemoPremiereDate = demo.PremiereDate;
                }
        }
        // Demo builds replace the list entirely, so the Purchaser below sees only demo modules.
        if (!FullVersion)
        {
            Modules = DemoModules;
        }
        Purchaser = new Purchaser(Modules);

        PanelParameters.SetActive(false);
        PanelDialogue.SetActive(false);
        PanelStartScreen.SetActive(false);
        PanelSelectModule.gameObject.SetActive(true);
        PanelSelectModule.Prepare();

        // "|" does not short-circuit: ShowInformations() is still called when
        // forceShowInformations is true.
        if (Saver.GameProgress.GetInstance().ShowInformations() | forceShowInformations)
        {
            TogglePanelInfo();
        }
    }

    public void TogglePanelInfo()
    {
        InitPopup.InitStartingInformation();
    }

    internal void ToggleMusic()
    {
        GetComponent<AudioSource>().enabled = !GetComponent<AudioSource>().enabled;
        Saver.SaveMusicEnabled(GetComponent<AudioSource>().enabled);
    }

    internal void TogglePosition()
    {
        // The saved flag flipped. True selects landscape.
        bool isHorizontal = !Saver.IsHorizontal();
        Saver.SaveSetHorizonal(isHorizontal);
        Screen.orientation = isHorizontal ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
    }

    public static void GetDate(Action<DateTime?> afterGotIt)
    {
        // Runs the coroutine on Game.Me, so it works from static callers but needs Game.Awake to
        // have run.
        Me.StartCoroutine(Me.GetDateInner(afterGotIt));
    }

    public Popup CreatePopup()
    {
        // Only one popup at a time: an open one is closed without its default action.
        if (OpenedPopup != null && OpenedPopup.IsOpened())
        {
            OpenedPopup.Close(false);
        }
        Popup popup = gameObject.AddChildFromPrefab(PopupPrefab.gameObject, true).GetComponent<Popup>();
        OpenedPopup = popup;
        return popup;
    }

    internal void ClosePopup(bool clickDefault)
    {
        if (OpenedPopup != null)
        {
            OpenedPopup.Close(clickDefault);
        }
    }

    IEnumerator GetDateInner(Action<DateTime?> afterGotIt)
    {
        string timeAPIURL = "http://api.geonames.org/timezoneJSON?formatted=true&lat=51&lng=17&username=YOUR_GEONAMES_USERNAME&style=full" + WWW.EscapeURL(@"\Y/\m/\d \H:\M:\S");
        WWW www = new WWW(timeAPIURL);
        yield return www;
        yield return new WaitForSeconds(1f);
        // A network failure or an empty body reports null. An unparsable body instead falls back
        // to DateTime.Now below.
        if (!string.IsNullOrEmpty(www.error) || string.IsNullOrEmpty(www.text))
        {
            Debug.Log("Getting date error: " + www.error);
            afterGotIt(null);
        }
        else
        {
            Debug.Log("Getting date, result: " + www.text);

            try
            {
                DateJson dateTime = UnityEngine.JsonUtility.FromJson<DateJson>(www.text);
                if (dateTime == null)
                {
                    throw new FormatException("DateJson is null.");
                }
                var preciseTime = Convert.ToDateTime(dateTime.time);
                // Years before 2017 are treated as a format error and fall back to the local
                // clock.
                if (preciseTime.Year < 2017)
                {
                    throw new FormatException("There was a problem with the year.");
                }
                afterGotIt(preciseTime);
            }
            catch (FormatException)
            {
                Debug.Log("Wrong date time: " + www.text);
                afterGotIt(DateTime.Now);
                yield break;
            }

        }


    }

    /// <summary>
    /// JsonUtility maps the "time" field by its exact name; nothing else is read.
    /// </summary>
    [System.Serializable]
    public class DateJson
    {
        public string time;
    }
}
