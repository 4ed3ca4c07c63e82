using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// Does the host's part of Unity for the game: builds the scene the scripts expect, runs the
    /// frames, shows the screen as text and passes on clicks and keys.
    /// </summary>
    public class Scene
    {
        /// <summary>
        /// Both roots stay inactive while they are built and wired, so the scripts wake only once
        /// every reference they use is set.
        /// </summary>
        public void Start()
        {
            // Reset so that a Scene started after an earlier quit runs its frame loops again.
            Application.quitRequested = false;
            var canvas = Inactive("Canvas");
            var behindBackPanel = Child(canvas, "BehindBackPanel");
            behindBackPanel.AddComponent<Image>().color = new Color(0.9f, 0.85f, 0.7f);
            var backPanel = Child(canvas, "BackPanel");
            var popup = BuildPopupPrefab(canvas);

            var panelSelectModule = Child(canvas, "PanelSelectModule").AddComponent<PanelSelectModule>();
            var panelStartScreen = Child(canvas, "PanelStartScreen").AddComponent<PanelStartScreen>();
            var panelParameters = Child(canvas, "PanelParameters").AddComponent<PanelParameters>();
            var panelDialogue = Child(canvas, "PanelDialogue").AddComponent<PanelDialogue>();
            var panelError = Child(canvas, "PanelError");
            panelError.SetActive(false);

            var game = Inactive("Game").AddComponent<Game>();
            // BlankSprite gives a 1×1 sprite, so these fields are set and not null.
            game.gameObject.AddComponent<Images>().Understanding = BlankSprite();
            game.GetComponent<Images>().Arrow = BlankSprite();
            game.gameObject.AddComponent<SwipeChecker>();
            game.gameObject.AddComponent<AudioSource>();
            game.ActualAnalytics = game.gameObject.AddComponent<RealAnalyticsWrapper>();
            game.gameObject.AddComponent<FirebaseRPGModule>();
            game.PopupPrefab = popup;
            game.PanelSelectModule = panelSelectModule;
            game.PanelStartScreen = panelStartScreen.gameObject;
            game.PanelParameters = panelParameters.gameObject;
            game.PanelDialogue = panelDialogue.gameObject;
            game.PanelError = panelError;
            game.BackPanel = backPanel;
            // BehindBackPanel is a non-public instance field of Game, so it is set by reflection;
            // renaming it fails only at run time.
            Set(game, "BehindBackPanel", behindBackPanel);
            // DeveloperMode joins a version and a build number as text: "1.0" and 7 give "1.07".
            game.Version = "1.0";
            game.BuildNumber = 7;

            BuildSelectModule(panelSelectModule, game);
            BuildStartScreen(panelStartScreen, panelSelectModule, panelParameters.gameObject);
            BuildParameters(panelParameters, panelSelectModule, panelDialogue.gameObject);
            BuildDialogue(panelDialogue, panelSelectModule);
            panelSelectModule.PanelStartScreen = panelStartScreen.gameObject;
            panelSelectModule.PanelError = panelError;

            // Game.Awake starts everything up, so it runs before the panels come to life.
            game.gameObject.SetActive(true);
            canvas.SetActive(true);
            // Runs frames until startup has drawn and settled, so the first screen printed is
            // complete.
            Settle();
        }

        private static Popup BuildPopupPrefab(GameObject canvas)
        {
            var popup = Inactive("Popup").AddComponent<Popup>();
            var animator = popup.gameObject.AddComponent<Animator>();
            // Both hide animations are tied to AnimationHideFinished.
            animator.Events["HideToTop"] = "AnimationHideFinished";
            animator.Events["HideToLeft"] = "AnimationHideFinished";
            popup.CustomBackground = Child(popup.gameObject, "CustomBackground").AddComponent<Image>();
            popup.Container = Child(popup.gameObject, "Container");
            popup.DownButtonObject = Child(popup.gameObject, "DownButtonObject");
            popup.DownButton = ButtonWithLabel(popup.DownButtonObject, "DownButton").GetComponent<Button>();

            popup.Selection = Asset("Selection");
            popup.Selection.AddComponent<Image>();
            var text = Asset("TextPrefab");
            text.AddComponent<Text>();
            var button = Asset("ButtonPrefab");
            // With no name, the Button goes on the asset itself instead of on a child.
            ButtonWithLabel(button, null);
            var image = Asset("ImagePrefab");
            Child(image, "Image").AddComponent<Image>();
            // Popup picks an item prefab by PrefabType; each type has exactly one entry here.
            popup.Prefabs = new[] {
                new Popup._Prefab { Type = Popup.PrefabType.Text, Prefab = text },
                new Popup._Prefab { Type = Popup.PrefabType.Button, Prefab = button },
                new Popup._Prefab { Type = Popup.PrefabType.Image, Prefab = image },
            };
            // The popup's background covers the panels below it.
            popup.gameObject.AddComponent<Covers>().Target = canvas;
            Engine.MakeAsset(popup.gameObject);
            popup.gameObject.SetActive(true);
            return popup;
        }

        private static void BuildSelectModule(PanelSelectModule panel, Game game)
        {
            panel.gameObject.AddComponent<DeveloperMode>();
            panel.Title = Child(panel.gameObject, "Title").AddComponent<Text>();
            var informations = ButtonWithLabel(panel.gameObject, "Informations");
            informations.GetComponent<Button>().onClick.AddListener(game.TogglePanelInfo);
            panel.InformationsText = informations.GetComponentInChildren<Text>();
            var settings = ButtonWithLabel(panel.gameObject, "Settings");
            settings.GetComponent<Button>().onClick.AddListener(panel.InitSettings);
            panel.SettingsText = settings.GetComponentInChildren<Text>();

            var row = Child(Child(panel.gameObject, "List"), "PanelModule");
            var module = row.AddComponent<PanelModule>();
            module.TextModuleName = Child(row, "TextModuleName").AddComponent<Text>();
            module.TextAdventureInfo = Child(row, "TextAdventureInfo").AddComponent<Text>();
            module.InfoButton = ButtonWithLabel(row, "InfoButton").GetComponent<Button>();
            // The version text is also the info button's label.
            module.TextVersion = module.InfoButton.GetComponentInChildren<Text>();
            module.PanelPlayBuyButtons = Child(row, "PanelPlayBuyButtons").AddComponent<PanelPlayBuyButtons>();
            module.PanelPlayBuyButtons.ButtonPlay = ButtonWithLabel(module.PanelPlayBuyButtons.gameObject, "ButtonPlay").GetComponent<Button>();
            module.PanelPlayBuyButtons.PlayText = module.PanelPlayBuyButtons.ButtonPlay.GetComponentInChildren<Text>();
            // The locked panel is itself a button and covers its row. While it is active, only it
            // can be clicked, not the row's other buttons.
            var locked = ButtonWithLabel(row, "LockedPanel");
            module.LockedPanel = locked.AddComponent<PanelModuleLocked>();
            locked.AddComponent<Covers>().Target = row;
            panel.PanelModule = row;
            panel.TextAppVersion = Child(panel.gameObject, "TextAppVersion").AddComponent<Text>();
        }

        private static void BuildStartScreen(PanelStartScreen panel, PanelSelectModule panelSelectModule, GameObject panelParameters)
        {
            panel.Image = Child(panel.gameObject, "Image");
            panel.Image.AddComponent<Image>();
            panel.Text = Child(panel.gameObject, "Text");
            panel.Text.AddComponent<Text>();
            var informations = Child(panel.gameObject, "Informations");
            informations.AddComponent<Button>();
            Child(informations, "FinishedText").AddComponent<Text>();
            panel.Button = ButtonWithLabel(panel.gameObject, "Continue");
            panel.Button.GetComponent<Button>().onClick.AddListener(panel.ButtonNextClicked);
            panel.ContinueButtonText = panel.Button.GetComponentInChildren<Text>();
            panel.PanelSelectModule = panelSelectModule;
            panel.PanelParameters = panelParameters;
            // Starts hidden; of the panels, only PanelSelectModule is active when the canvas comes
            // up.
            panel.gameObject.SetActive(false);
        }

        private static void BuildParameters(PanelParameters panel, PanelSelectModule panelSelectModule, GameObject panelDialogue)
        {
            panel.Title = Child(panel.gameObject, "TextTitle").AddComponent<Text>();
            var row = Child(Child(panel.gameObject, "List"), "PanelOneParam");
            var oneParam = row.AddComponent<PanelOneParam>();
            oneParam.Image = Child(row, "Image");
            oneParam.Image.AddComponent<Image>();
            oneParam.Text = Child(row, "Text");
            oneParam.Text.AddComponent<Text>();
            // Without a text the button would print with an empty label, because an empty string
            // is not replaced by the object's name.
            ButtonWithLabel(row, "Informations").GetComponentInChildren<Text>().text = "(i)";
            panel.PanelOneParam = row;
            var reset = ButtonWithLabel(panel.gameObject, "ButtonReset");
            // The label is renamed from "Text" to "ButtonResetText"; any lookup by name must use
            // the new name.
            reset.GetComponentInChildren<Text>().name = "ButtonResetText";
            reset.GetComponent<Button>().onClick.AddListener(panel.ResetProgress);
            var resetInformations = ButtonWithLabel(panel.gameObject, "ButtonResetInformations");
            // A fixed label, for the same reason as "(i)" above.
            resetInformations.GetComponentInChildren<Text>().text = "(?)";
            resetInformations.GetComponent<Button>().onClick.AddListener(panel.ResetInformationsClicked);
            var next = ButtonWithLabel(panel.gameObject, "Continue");
            next.GetComponent<Button>().onClick.AddListener(panel.ButtonNextClicked);
            panel.ContinueButtonText = next.GetComponentInChildren<Text>();
            panel.PanelSelectModule = panelSelectModule;
            panel.PanelDialogue = panelDialogue;
            panel.gameObject.SetActive(false);
        }

        private static void BuildDialogue(PanelDialogue panel, PanelSelectModule panelSelectModule)
        {
            panel.gameObject.AddComponent<AudioSource>();
            var animator = panel.gameObject.AddComponent<Animator>();
            animator.Events["ShowFromRight"] = "ShowFromRightAnimationFinished";
            animator.Events["HideToLeft"] = "HideToLeftAnimationFinished";
            panel.PanelStatuses = Child(panel.gameObject, "PanelStatuses");
            var status = Child(panel.PanelStatuses, "PanelStatus").AddComponent<PanelStatus>();
            status.Image = Child(status.gameObject, "Image");
            status.Image.AddComponent<Image>();
            status.TextName = Child(status.gameObject, "TextName").AddComponent<Text>();
            status.Text = Child(status.gameObject, "Text");
            status.Text.AddComponent<Text>();
            panel.PanelStatuses.AddComponent<PanelStatuses>().PanelStatus = status.gameObject;

            panel.ScrollRect = Child(panel.gameObject, "ScrollRect").AddComponent<ScrollRect>();
            panel.Image = Child(panel.ScrollRect.gameObject, "Image");
            panel.Image.AddComponent<Image>();
            panel.Text = Child(panel.ScrollRect.gameObject, "Text");
            panel.Text.AddComponent<Text>();
            panel.PanelAnswers = Child(panel.ScrollRect.gameObject, "PanelAnswers");
            var answers = panel.PanelAnswers.AddComponent<PanelAnswers>();
            // PanelAnswer is both the button and the answer script; its label is the Text child.
            var answer = ButtonWithLabel(panel.PanelAnswers, "PanelAnswer").AddComponent<PanelAnswer>();
            answer.Text = answer.GetComponentInChildren<Text>();
            answer.PanelAnswers = answers;
            answers.PanelAnswer = answer.gameObject;
            panel.ShadowBottom = Child(panel.gameObject, "ShadowBottom").AddComponent<RectTransform>();
            panel.PanelSelectModule = panelSelectModule;
            panel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Runs frames until the screen has not changed for a while and nothing is pending.
        /// </summary>
        public void Settle()
        {
            var last = Screen();
            // Stops after 10 unchanged frames with nothing busy, after 3000 frames (at least 3 s
            // with the 1 ms sleep), or on a quit request.
            for (int frames = 0, still = 0; (still < 10 || Engine.Busy) && frames < 3000 && !Application.quitRequested; frames++)
            {
                Engine.Frame();
                // Gives worker threads and real time a chance to move on between frames.
                Thread.Sleep(1);
                var now = Screen();
                // Any change resets the count, so 10 still frames must follow the last change.
                still = now == last ? still + 1 : 0;
                last = now;
            }
        }

        /// <summary>
        /// The texts of the active Text components in scene order and the buttons that can be
        /// clicked, numbered; a covered button shows without a number.
        /// </summary>
        public string Screen()
        {
            var screen = new StringBuilder();
            // Buttons is worked out once so the numbers printed match the ones Command computes,
            // as long as the scene has not changed in between.
            var buttons = Buttons();
            foreach (var root in Engine.Scene)
            {
                Print(root, buttons, screen);
            }
            return screen.ToString();
        }

        private static void Print(GameObject gameObject, List<Button> buttons, StringBuilder screen)
        {
            // Inactive subtrees print nothing, and their buttons get no number.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            var button = gameObject.GetComponent<Button>();
            if (button != null)
            {
                // An empty label text stays empty; the name is used only when the button has no
                // Text below it.
                var label = Plain(gameObject.GetComponentInChildren<Text>()?.text ?? gameObject.name);
                // A button that is covered or disabled is missing from the list, so it prints in
                // parentheses without a number.
                var number = buttons.IndexOf(button);
                screen.AppendLine(number < 0 ? "( " + label + " )" : "[" + (number + 1) + "] " + label);
                // A button's children are not printed on their own, so its label appears once.
                return;
            }
            var text = gameObject.GetComponent<Text>();
            if (text != null && text.enabled && text.text != "")
            {
                screen.AppendLine(Plain(text.text));
            }
            // Marks where this object's children start, for the selection marker below.
            var start = screen.Length;
            foreach (Transform child in gameObject.transform)
            {
                Print(child.gameObject, buttons, screen);
            }
            // A popup item's selection wrapper shows its highlight image when the item is selected.
            if (gameObject.name == "Selection" && screen.Length > start && gameObject.GetComponent<Image>().enabled)
            {
                // The marker goes before the first line the item printed.
                screen.Insert(start, "> ");
            }
        }

        private static string Plain(string richText)
        {
            // Only color tags are removed: "<color=red>Hi</color>" gives "Hi", while other tags
            // such as <b> stay.
            return Regex.Replace(richText, "</?color[^>]*>", "");
        }

        public List<Button> Buttons()
        {
            // Pre-order, the order Print walks, so the numbers run down the screen.
            var all = Engine.Scene.SelectMany(Descendants).Where(t => t.activeInHierarchy).ToList();
            // A cover counts only while it is active and has a Target.
            var covers = all.Select(t => t.GetComponent<Covers>()).Where(c => c != null && c.Target != null).ToList();
            return all.Select(t => t.GetComponent<Button>())
                .Where(b => b != null && b.enabled && !covers.Any(c => Within(b.gameObject, c.Target) && !Within(b.gameObject, c.gameObject)))
                .ToList();
        }

        public void Command(string command)
        {
            // Integer division: a width of 1920 gives a center x of 960.
            var center = new Vector3(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2, 0);
            var swipes = new Dictionary<string, Vector3> {
                { "swipe up", new Vector3(0, 400, 0) }, { "swipe down", new Vector3(0, -400, 0) },
                { "swipe left", new Vector3(-400, 0, 0) }, { "swipe right", new Vector3(400, 0, 0) },
            };
            var buttons = Buttons();
            // Numbers are 1-based as printed. An out-of-range number or unknown text matches
            // nothing below and only runs frames.
            if (int.TryParse(command, out var number) && number >= 1 && number <= buttons.Count)
            {
                var button = buttons[number - 1];
                try
                {
                    button.onClick.Invoke();
                }
                catch (Exception e)
                {
                    // A throwing listener is recorded and logged instead of ending the command
                    // loop.
                    Engine.Errors.Add(e);
                    Debug.LogError(e);
                }
            }
            else if (command == "esc")
            {
                // Takes effect in the frames Settle runs below.
                Input.KeysDown.Add(KeyCode.Escape);
            }
            else if (swipes.ContainsKey(command))
            {
                // Press and release are one frame apart, at the center and then 400 pixels off in
                // the given direction. A script reading the mouse sees them as separate events.
                Input.mousePosition = center;
                Input.MouseButtonsDown.Add(0);
                Engine.Frame();
                Input.mousePosition = center + swipes[command];
                Input.MouseButtonsUp.Add(0);
            }
            else if (command.StartsWith("type "))
            {
                // Everything after "type " counts as typed text for the next frames.
                Input.inputString = command.Substring(5);
            }
            else if (command == "quit")
            {
                Application.Quit();
                // Skips Settle, which would stop at once on the quit request; Main's loop then
                // ends.
                return;
            }
            Settle();
        }

        /// <summary>
        /// Ends the run as quitting the application does: the whole scene is destroyed.
        /// </summary>
        public void Quit()
        {
            Engine.Shutdown();
        }

        public static IEnumerable<GameObject> Descendants(GameObject gameObject)
        {
            // The object first, then each child's subtree in order.
            return new[] { gameObject }.Concat(gameObject.transform.Cast<Transform>().SelectMany(t => Descendants(t.gameObject)));
        }

        private static bool Within(GameObject gameObject, GameObject ancestor)
        {
            // The object itself counts as within.
            for (var t = gameObject.transform; t != null; t = t.parent)
            {
                if (t.gameObject == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        private static GameObject Inactive(string name)
        {
            var gameObject = new GameObject(name);
            gameObject.SetActive(false);
            return gameObject;
        }

        private static GameObject Asset(string name)
        {
            var gameObject = new GameObject(name);
            Engine.MakeAsset(gameObject);
            return gameObject;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child;
        }

        private static GameObject ButtonWithLabel(GameObject parent, string name)
        {
            // With no name, the Button is added to parent itself.
            var button = name == null ? parent : Child(parent, name);
            button.AddComponent<Button>();
            Child(button, "Text").AddComponent<Text>();
            return button;
        }

        private static Sprite BlankSprite()
        {
            return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        }

        private static void Set(object target, string field, object value)
        {
            // Throws a NullReferenceException when Game has no non-public instance field with that
            // name.
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }

    /// <summary>
    /// Marks what an object's background covers while it is shown: the buttons there can't be
    /// clicked.
    /// </summary>
    public class Covers : MonoBehaviour
    {
        /// <summary>
        /// When null, the cover is ignored.
        /// </summary>
        public GameObject Target;
    }
}
