/*
 * Builds the main menu: the title, localized labels, the app version, and one panel per module
 * that offers the current language, each cloned from the PanelModule template. Later calls share
 * the list of clones in OldPanels. The developer-mode callback unlocks them, OnModuleSelected
 * hides all but the chosen one and marks it as loading, and UpdateModuleStatsIfNeeded refreshes
 * their statistics. Escape quits the application.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class PanelSelectModule : WindowElement
{

    public GameObject PanelModule, PanelStartScreen, PanelError;
    public Text Title, InformationsText, SettingsText, TextAppVersion;
    List<GameObject> OldPanels = new List<GameObject>();
    public void InitSettings()
    {
        InitPopup.InitSettings();
    }

    public void Prepare()
    {
        // Destroys and forgets the clones from a previous Prepare before rebuilding.
        foreach (var oldPanel in OldPanels) {
            Destroy(oldPanel);
        }
        OldPanels.Clear();
        Title.text = Game.Me.T9Gui.T(Game.Me.FullVersion ? "game.name.full" : "game.name.lite");
        InformationsText.text = Game.Me.T9Gui.T("informations");
        SettingsText.text = StringUtils.FirstCharToUpper(Game.Me.T9Gui.T("settings"));
        // The build number is appended in parentheses in an almost invisible colour.
        TextAppVersion.text = "ver. " + Game.Me.Version + ("(" + Game.Me.BuildNumber + ")").SetColor(Config.Colors.AlmostInvisible);
        PrepareCheatSequence(Game.Me.Version, Game.Me.BuildNumber);

        Game.Me.gameObject.AddComponent<SlowlyMuteAudioSource>().Prepare(false, 1f);

        var position = 0;
        foreach (var m in Game.Me.Modules) {
            var module = m;
            // A module with no entry for the current language gets no panel.
            if (module.Languages.Any(t => t.Key.Id == Game.Me.Language.Id)) {
                var created = PanelModule.transform.parent.gameObject.AddChildFromPrefab(PanelModule, false);
                var panelStatus = created.GetComponent<PanelModule>();
                // Statistics may be null when no entry matches the module id, and Init receives
                // that null unchanged.
                var moduleStatistics = Game.Me.ModuleStatistic.FirstOrDefault(t => t.adventureId == module.Id);
                panelStatus.Init(module, moduleStatistics);
                OldPanels.Add(panelStatus.gameObject);

                position++;
            }
        }
        // The template stays hidden so that only its clones show.
        PanelModule.SetActive(false);
    }

    private void PrepareCheatSequence(string version, int buildNumber)
    {
        GetComponent<DeveloperMode>().InitCheatSequence(version, buildNumber);
        // On activation, every module panel listed at that moment has its LockedPanel hidden.
        GetComponent<DeveloperMode>().AddOnActivatedCallback(() => {
            foreach (var panelModule in OldPanels) {
                panelModule.GetElementByName("LockedPanel").SetActive(false);
            }
        });
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Application.Quit();
        }
    }

    public void OnModuleSelected(Module module)
    {
        foreach (var panelModule in OldPanels) {
            // Modules are compared by reference, so the selected module must be the same instance
            // as the panel's Model.
            if (panelModule.GetComponent<PanelModule>().Model != module) {
                panelModule.SetActive(false);
            } else {
                panelModule.GetComponent<PanelModule>().SetLoading();
            }
        }
    }

    public void UpdateModuleStatsIfNeeded(List<ModuleStatistics> stats)
    {
        foreach (var gameObject in OldPanels) {
            var panelModule = gameObject.GetComponent<PanelModule>();
            // A panel whose module has no matching entry receives null.
            var updated = stats.FirstOrDefault(t => t.adventureId == panelModule.Model.Id);
            panelModule.UpdateStats(updated);
        }
    }
}
