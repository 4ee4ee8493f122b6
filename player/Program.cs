/*
 * Runs the game from a script: Main reads the optional data folder and seed, calls Start once to
 * set the host values and build the scene, then feeds each input line to Command and prints its
 * reply. Command turns a line either into input for the engine (a touch, a click, a key, pause or
 * resume) or into time passing. The screen command reads back, through ScreenText, what GameState
 * and the live objects show. Start has to run before any command, because Command and ScreenText
 * work on the objects of the scene it builds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The start: plays the engine's host part. It sets the host values, builds the scene, then runs
/// the typed commands, one a line on standard input, until the input ends.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        // The default data folder is ballscontrol under the user's local application data; --data
        // replaces it, and Start makes the path Application.persistentDataPath.
        var data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ballscontrol");
        var seed = 0;
        // Arguments are read as flag-value pairs in any order, so "--seed 7 --data out" sets both;
        // any other flag stops the run with exit code 2 before a scene exists.
        for (var i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--data") data = args[i + 1];
            else if (args[i] == "--seed") seed = int.Parse(args[i + 1]);
            else
            {
                Console.Error.WriteLine("usage: Player [--data DIR] [--seed N]");
                return 2;
            }
        }
        Start(data, seed);
        string line;
        // Reads until standard input closes. Each reply follows its echoed command, so the output
        // pairs every command with what it printed, and the exit code is 0 whatever the commands
        // answered.
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are neither echoed nor run, so a script can
            // carry notes.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            Console.Write(Command(line));
        }
        return 0;
    }

    /// <summary>Sets the host values and wakes a new scene.</summary>
    public static GameState Start(string data, int seed)
    {
        Engine.Reset();
        // The host values are set before Scene.Build because the scene's objects wake when Build
        // activates its root; the tap catcher's size, for one, is taken from Screen.width and
        // Screen.height during Build.
        Application.identifier = "com.brararel.ballscontrol";
        Application.version = "1.0";
        Application.platform = RuntimePlatform.Android;
        Application.persistentDataPath = data;
        Screen.width = 750;
        Screen.height = 1334;
        // Seeding Unity's generator gives the same sequence of Random values for the same seed.
        UnityEngine.Random.InitState(seed);
        return Scene.Build();
    }

    /// <summary>Runs one command and returns what it prints.</summary>
    public static string Command(string line)
    {
        // Words are split on spaces with empty entries dropped, so repeated spaces do not matter.
        // Each of these cases ends in the unknown-command reply at the bottom: a missing argument,
        // which indexes past the array; an empty line, which has no words[0]; a number that will
        // not parse and throws FormatException; and a word the switch does not list.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words[0])
            {
                case "wait":
                    Engine.Run(Number(words[1]));
                    return "";
                case "touch":
                    // The touch is given in world units and turned into a screen point through the
                    // main camera. It is held while the engine runs for the third number's amount,
                    // as wait does, then cleared, and one more frame lets the game see the
                    // release; example: touch 0 2.5 0.2.
                    Input.SetTouches(Camera.main.WorldToScreenPoint(new Vector3(Number(words[1]), Number(words[2]))));
                    Engine.Run(Number(words[3]));
                    Input.SetTouches();
                    Engine.Frame();
                    return "";
                case "click":
                    // The optional second word picks among active objects of the same name,
                    // counting from 1.
                    return Click(words[1], words.Length > 2 ? int.Parse(words[2]) : 1) + "\n";
                // Only "key space" matches; any other key falls through to the unknown-command
                // reply.
                case "key" when words.Length == 2 && words[1] == "space":
                    Input.PressKey(KeyCode.Space);
                    Engine.Frame();
                    return "";
                case "pause":
                case "resume":
                    // pause sends true and resume sends false, as Unity does to OnApplicationPause
                    // when the app leaves and returns.
                    Engine.Send("OnApplicationPause", words[0] == "pause");
                    Engine.Frame();
                    return "";
                case "screen":
                    return ScreenText();
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
        {
        }
        return "unknown command: " + line + "\n";
    }

    static float Number(string word)
    {
        // The invariant culture keeps the dot as the decimal sign whatever the machine's locale.
        return float.Parse(word, System.Globalization.CultureInfo.InvariantCulture);
    }

    static IEnumerable<GameObject> Active()
    {
        // Objects under an inactive parent, such as everything under the prefab holder, are not
        // activeInHierarchy and so never show here.
        return Engine.All().Where(g => g.activeInHierarchy);
    }

    static bool Clickable(GameObject g)
    {
        return g.GetComponent<Button>() != null || g.GetComponent<Toggle>() != null || g.GetComponent<IPointerDownHandler>() != null;
    }

    static string Click(string name, int n)
    {
        // Skip(n - 1) takes the n-th match in Engine.All order. An n of 0 or below skips nothing
        // and gives the first match, and no match gives null.
        var target = Active().Where(g => g.name == name).Skip(n - 1).FirstOrDefault();
        if (target == null) return "no active object " + name + (n > 1 ? " #" + n : "");
        var button = target.GetComponent<Button>();
        var toggle = target.GetComponent<Toggle>();
        var handler = target.GetComponent<IPointerDownHandler>();
        // A Button comes before a Toggle or a pointer handler on the same object, and a disabled
        // Button refuses the click without trying them.
        if (button != null && !button.interactable) return name + " is not interactable";
        // Only one action runs. Flipping isOn on a Unity Toggle raises its onValueChanged, which
        // is how the settings toggles' listeners run, and a pointer-down handler gets an empty
        // event.
        if (button != null) button.onClick.Invoke();
        else if (toggle != null) toggle.isOn = !toggle.isOn;
        else if (handler != null) handler.OnPointerDown(new PointerEventData());
        else return name + " takes no click";
        // A frame runs only when a click was carried out; refused clicks leave the engine as it
        // was.
        Engine.Frame();
        return "clicked " + name;
    }

    static string Plain(string text)
    {
        // Strips rich-text tags and turns newlines into " / " so each entry stays on one line:
        // "<b>12</b>\nlevel" gives "12 / level", and null gives an empty string.
        return Regex.Replace(text ?? "", "<[^>]+>", "").Replace("\n", " / ");
    }

    static string Texts(GameObject g)
    {
        // Joins every Text on the object and under it with " | ", dropping texts that are empty
        // after Plain.
        return string.Join(" | ", g.GetComponentsInChildren<Text>().Select(t => Plain(t.text)).Where(t => t.Length > 0));
    }

    /// <summary>What the screen shows, as text.</summary>
    public static string ScreenText()
    {
        var gs = GameState.instance;
        var s = new System.Text.StringBuilder();
        if (gs.uiLoading.activeSelf) s.AppendLine("loading");
        // The world line names the world id, whether it is the first world or the planets one, and
        // the game state.
        if (gs.world != null) s.AppendLine("world " + gs.world.id + (gs.world.isFirst() ? " (first)" : " (planets)") + ", state " + gs.state);
        s.AppendLine("score: " + Plain(gs.scoreText.text) + "   " + Plain(gs.levelText.text));
        Line(s, "message", gs.messageText.text);
        Line(s, "big text", gs.uiBigText.GetComponent<Text>().text);
        Line(s, "bottom message", gs.uiBottomMessage.GetComponent<Text>().text);
        Line(s, "tutorial", gs.uiTutorialUpgrade.GetComponentInChildren<Text>().text);
        if (gs.uiFinger.activeSelf) s.AppendLine("finger at " + gs.uiFinger.GetComponent<RectTransform>().anchoredPosition);
        // uiTimerPanel has no Image of its own, so this finds the uiTimerFill child; its fill is
        // printed with two decimals.
        if (gs.uiTimerPanel.activeSelf) s.AppendLine("timer: " + gs.uiTimerPanel.GetComponentInChildren<Image>().fillAmount.ToString("0.00"));
        foreach (var popup in new[] { gs.uiPopup, gs.uiDailyBonusPopup, gs.uiLevelBonusPopup, gs.uiLevelTimePopup, gs.uiWorldPopup,
                     gs.uiSettingsPopup, gs.uiAchievementPopup, gs.uiRatePopup })
        {
            // Only active popups are listed, each followed by all of its texts.
            if (popup.activeSelf) s.AppendLine("popup " + popup.name + ": " + Texts(popup));
        }
        // Ball and booster panels are both looked for under UIBallsPanel, because Scene.Build
        // gives the ball and booster scroll views the same object.
        var bar = GameObject.Find("UIBallsPanel");
        foreach (var panel in bar.GetComponentsInChildren<UIBoosterPanelScript>())
        {
            // A panel whose Button is not interactable is marked locked (booster) or can't buy
            // (ball).
            s.AppendLine("booster " + panel.booster.settings.code + ": " + Texts(panel.gameObject) +
                         (panel.GetComponent<Button>().interactable ? "" : " (locked)"));
        }
        foreach (var panel in bar.GetComponentsInChildren<UIBallPanelScript>())
        {
            s.AppendLine("ball panel " + panel.ball + ": " + Texts(panel.gameObject) +
                         (panel.GetComponent<Button>().interactable ? "" : " (can't buy)"));
        }
        // Null entries in spots are skipped. The position is cast to Vector2, so z is dropped, and
        // a spot is shown as active or bursting according to isActive.
        foreach (var spot in gs.spots.Where(sp => sp != null))
        {
            s.AppendLine("spot ball " + spot.ball.id + (spot.isAutoSpot ? " auto" : "") + " at " + (Vector2)spot.transform.position + ": " +
                         Plain(spot.GetComponentInChildren<TextMeshPro>().text) + " (" + (spot.isActive() ? "active" : "bursting") + ")");
        }
        // Enabled balls are counted per settings id, in id order: three of id 1 and one of id 2
        // give "balls: 3 of ball 1, 1 of ball 2".
        var balls = gs.balls.Where(b => b.ballEnabled).GroupBy(b => b.settings.id).OrderBy(g => g.Key);
        s.AppendLine("balls: " + string.Join(", ", balls.Select(g => g.Count() + " of ball " + g.Key)));
        s.AppendLine("banner: " + (AdsManager.isBannerHidden ? "hidden" : "up"));
        // Each name appears once even when several active clickable objects share it; "click NAME
        // N" reaches the later ones.
        s.AppendLine("clickable: " + string.Join(", ", Active().Where(Clickable).Select(g => g.name).Distinct()));
        return s.ToString();
    }

    static void Line(System.Text.StringBuilder s, string label, string text)
    {
        // A null or empty text adds no line.
        if (!string.IsNullOrEmpty(text)) s.AppendLine(label + ": " + Plain(text));
    }
}
