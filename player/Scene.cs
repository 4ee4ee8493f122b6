/*
 * Builds the prefabs under a holder object that Build leaves inactive, and the scene under a root
 * that is activated only at the end. As a result, no scene component wakes until GameState's
 * references, the placeholder art and sound, and every button listener are in place. Build fills
 * the prefab fields first. BuildCanvas then lays out the canvas and hands each popup to its own
 * builder, and those builders bind buttons straight to methods of GameState and the popup scripts.
 * The helpers take component types as lists, so each object's makeup is given in a single call.
 */
using System;
using System.Linq;
using GameAnalyticsSDK;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the game's scene and prefabs in code, as the engine would load them from its asset files
/// (../shared/SCENE.md), with just the objects and components the game looks up, indexes or binds.
/// Art and sound are blank placeholders.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Parent for Prefab and UIPrefab; Build sets it first, before any prefab is made.
    /// </summary>
    static Transform prefabs;

    /// <summary>Builds the scene under an inactive root, then activates it so every object wakes.</summary>
    public static GameState Build()
    {
        // Left inactive, so prefab objects are never active in the hierarchy and their components
        // do not wake; Program's Active() never lists them either.
        var holder = new GameObject("Prefabs");
        holder.SetActive(false);
        prefabs = holder.transform;
        // The root stays inactive while it is filled, so in Unity every Awake and OnEnable in the
        // scene runs only when it is activated at the end, with references and listeners already
        // set.
        var root = new GameObject("Scene");
        root.SetActive(false);

        Obj("Main Camera", root.transform, typeof(Camera));
        var background = Obj("Background", root.transform, typeof(SpriteRenderer));
        // GameState, sound, purchasing, messages and world art share one object, so each can reach
        // the others through GetComponent on that object.
        var gameObject = Obj("GameState", root.transform, typeof(GameState), typeof(SoundManager), typeof(AudioSource),
            typeof(Purchaser), typeof(Messages), typeof(GameWorldObjects));
        var gs = gameObject.GetComponent<GameState>();
        var sound = gameObject.GetComponent<SoundManager>();
        sound.UIPanelTouch = Clip("ui_panel_touch");
        sound.Win = new[] { Clip("win") };
        var worldObjects = gameObject.GetComponent<GameWorldObjects>();
        worldObjects.firstBackground = Art("first_background");
        worldObjects.planetsBackground = Art("planets_background");
        worldObjects.firstWin = Clip("first_win");
        worldObjects.planetsWin = Clip("planets_win");
        // Twelve planet sprites, planet_1 to planet_12, in array order.
        worldObjects.planets = Enumerable.Range(1, 12).Select(i => Art("planet_" + i)).ToArray();
        worldObjects.planetLocked = Art("planet_locked");
        var kit = Obj("ElratraKit", root.transform, typeof(ElratraKit)).GetComponent<ElratraKit>();
        // The GameAnalytics component sits on a prefab under the inactive holder, so it does not
        // wake with the scene.
        kit.GameAnalyticsPrefab = Prefab("GameAnalytics", typeof(GameAnalytics)).GetComponent<GameAnalytics>();

        gs.background = background;
        // The engine makes the serialised storage field's object with the scene; InitGame replaces it
        // with the saved one.
        gs.storage = new GameStorage();
        // The scene holds the game in its playing state; popups and tutorials pause it from there.
        gs.state = GState.LevelPlaying;
        gs.uiSoundOn = Art("sound_on");
        gs.uiSoundOff = Art("sound_off");
        // Prefabs come before the canvas, and both come before the root is activated, so
        // GameState's fields are complete when it wakes.
        BuildPrefabs(gs);
        BuildCanvas(gs, UI("Canvas", root.transform).transform);
        root.SetActive(true);
        return gs;
    }

    /// <summary>
    /// Lays out the top bar, the message, big-text and timer areas, the bottom scroll view, the
    /// overlays and the debug bar, then the eight popups.
    /// </summary>
    static void BuildCanvas(GameState gs, Transform canvas)
    {
        var top = UI("uiTop", canvas);
        // Zero width in sizeDelta leaves the width to the anchors; the bar is 160 units high.
        top.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 160);
        gs.uiTop = top;
        // The score sits in the top bar, 5.9 world units up: the score balls fly there.
        UI("UIScoreText", top.transform, typeof(Text)).transform.localPosition = new Vector3(0, 5.9f);
        UI("UILevelText", top.transform, typeof(Text));
        gs.uiSoundButton = Button("uiSoundButton", top.transform, gs.ClickSound, typeof(Image));
        UI("icon", gs.uiSoundButton.transform, typeof(Image));
        gs.uiScoreButton = Button("uiScoreButton", top.transform, gs.ClickLeaderboards, typeof(Image));
        // The settings and world popups are made before the top-bar buttons, whose listeners bind
        // to the popups' Show methods; BuildWorldPopup and BuildSettingsPopup fill in their
        // contents later.
        var settingsPopup = UI("uiSettingsPopup", canvas, typeof(Image), typeof(UISettingsPopup));
        var worldPopup = UI("uiWorldPopup", canvas, typeof(Image), typeof(UIWorldPopup));
        gs.uiSettingsButton = Button("uiSettingsButton", top.transform, settingsPopup.GetComponent<UISettingsPopup>().Show, typeof(Image));
        var worldButton = Button("uiWorldButton", top.transform, worldPopup.GetComponent<UIWorldPopup>().Show, typeof(Image));
        gs.uiWorldNotification = UI("uiWorldNotification", worldButton.transform, typeof(Image));
        var icons = UI("uiIconStack", top.transform, typeof(UIIconStack));
        // Three Image children, icon0 to icon2, under the icon stack.
        for (var i = 0; i < 3; i++) UI("icon" + i, icons.transform, typeof(Image));
        // The debug button is not stored on GameState; its only link to the game is the
        // DebugToggle listener.
        Button("uiDebugButton", top.transform, gs.DebugToggle, typeof(Image));

        var message = UI("UIMessageCanvasGroup", canvas, typeof(CanvasGroup));
        // UIMessageText, like UIScoreText and UILevelText, is created here but not stored on
        // GameState by this builder.
        UI("UIMessageText", message.transform, typeof(Text));
        gs.uiBigText = UI("uiBigText", canvas, typeof(Text), typeof(CanvasGroup));
        gs.uiBottomMessage = UI("uiBottomMessage", canvas, typeof(Text));
        gs.uiTimerPanel = UI("uiTimerPanel", canvas, typeof(CanvasGroup));
        UI("uiTimerFill", gs.uiTimerPanel.transform, typeof(Image));

        gs.uiBottomPanel = UI("uiBottomPanel", canvas);
        var scroll = UI("uiBallScrollView", gs.uiBottomPanel.transform, typeof(ScrollRect));
        var viewport = UI("Viewport", scroll.transform).GetComponent<RectTransform>();
        // The viewport and its content are 750 by 310, the full width of the 750-pixel screen that
        // Program.Start sets.
        viewport.sizeDelta = new Vector2(750, 310);
        scroll.GetComponent<ScrollRect>().viewport = viewport;
        UI("UIBallsPanel", viewport.transform).GetComponent<RectTransform>().sizeDelta = new Vector2(750, 310);
        // One scroll view serves as both the ball and the booster view, which is why ScreenText
        // looks for both kinds of panel under UIBallsPanel.
        gs.uiBallScrollView = gs.uiBoosterScrollView = scroll;

        gs.uiFade = UI("uiFade", canvas, typeof(Image));
        // Fully transparent black, so the fade covers nothing until its alpha is raised.
        gs.uiFade.GetComponent<Image>().color = new Color(0, 0, 0, 0);
        gs.uiTutorialUpgrade = UI("uiTutorialUpgrade", canvas);
        UI("uiTutorialText", gs.uiTutorialUpgrade.transform, typeof(Text));
        gs.uiFinger = UI("uiFinger", canvas, typeof(Image));
        // The finger starts hidden; ScreenText reports it only while it is active.
        gs.uiFinger.SetActive(false);
        // The tap catcher takes its size from Screen.width and Screen.height, which Program.Start
        // sets before Build, so it covers the whole screen.
        UI("uiTapCatcher", canvas, typeof(Image), typeof(UIFullscreenButton)).GetComponent<RectTransform>().sizeDelta =
            new Vector2(Screen.width, Screen.height);
        // uiLoading is left active, so ScreenText prints "loading" until something hides it.
        gs.uiLoading = UI("uiLoading", canvas, typeof(Image));

        gs.uiDebugBar = UI("uiDebugBar", canvas);
        // The debug bar starts hidden, so its buttons are not active and cannot be clicked from
        // the command line until the bar is shown.
        gs.uiDebugBar.SetActive(false);
        gs.debugText1 = UI("debugText1", gs.uiDebugBar.transform, typeof(Text));
        Button("debugReset", gs.uiDebugBar.transform, gs.DebugReset);
        Button("debugNext", gs.uiDebugBar.transform, gs.DebugNext);
        Button("debugWorld", gs.uiDebugBar.transform, gs.DebugWorld);
        Button("debugScore", gs.uiDebugBar.transform, gs.DebugScore);

        // Built last, the popups come after everything else in the canvas's child order, which
        // Unity's UI draws on top.
        BuildOfflinePopup(gs, canvas);
        BuildDailyBonusPopup(gs, canvas);
        BuildLevelBonusPopup(gs, canvas);
        BuildLevelTimePopup(gs, canvas);
        BuildWorldPopup(gs, worldPopup);
        BuildSettingsPopup(gs, settingsPopup);
        BuildAchievementPopup(gs, canvas);
        BuildRatePopup(gs, canvas);
    }

    static void BuildOfflinePopup(GameState gs, Transform canvas)
    {
        // uiPopup is left active, like the level-bonus, level-time, world, settings and rate
        // popups; only the daily-bonus and achievement popups are switched off here.
        var popup = UI("uiPopup", canvas, typeof(UIPopupScript));
        var script = popup.GetComponent<UIPopupScript>();
        UI("title", popup.transform, typeof(Text));
        UI("text", popup.transform, typeof(Text));
        UI("score", popup.transform, typeof(Text));
        // collect and collectX2 each carry a Text child named label and call methods of this
        // popup's UIPopupScript.
        UI("label", Button("collect", popup.transform, script.ClickCollect, typeof(Image)).transform, typeof(Text));
        UI("label", Button("collectX2", popup.transform, script.ClickCollectX2, typeof(Image)).transform, typeof(Text));
        gs.uiPopup = popup;
    }

    static void BuildDailyBonusPopup(GameState gs, Transform canvas)
    {
        var popup = UI("uiDailyBonusPopup", canvas, typeof(Image), typeof(UIDailyBonusPopup));
        UI("title", popup.transform, typeof(Text));
        UI("label", Button("collect", popup.transform, popup.GetComponent<UIDailyBonusPopup>().ClickCollect, typeof(Image)).transform, typeof(Text));
        // Seven day slots, day1 to day7, each with a CanvasGroup and with label and value Texts.
        for (var i = 1; i <= 7; i++)
        {
            var day = UI("day" + i, popup.transform, typeof(Image), typeof(CanvasGroup));
            UI("label", day.transform, typeof(Text));
            UI("value", day.transform, typeof(Text));
        }
        // Starts hidden, unlike the offline popup.
        popup.SetActive(false);
        gs.uiDailyBonusPopup = popup;
    }

    static void BuildLevelBonusPopup(GameState gs, Transform canvas)
    {
        var popup = UI("uiLevelBonusPopup", canvas, typeof(Image), typeof(UILevelBonusPopup));
        var script = popup.GetComponent<UILevelBonusPopup>();
        UI("coins", popup.transform, typeof(Text));
        UI("bonus", popup.transform, typeof(Text), typeof(CanvasGroup));
        // Both collect buttons carry a CanvasGroup, and only collectX2 has the ad Image.
        var collect = Button("collect", popup.transform, script.ClickCollect, typeof(Image), typeof(CanvasGroup));
        UI("label", collect.transform, typeof(Text));
        var collect2 = Button("collectX2", popup.transform, script.ClickCollectX2, typeof(Image), typeof(CanvasGroup));
        UI("ad", collect2.transform, typeof(Image));
        UI("label", collect2.transform, typeof(Text));
        gs.uiLevelBonusPopup = popup;
    }

    static void BuildLevelTimePopup(GameState gs, Transform canvas)
    {
        var popup = UI("uiLevelTimePopup", canvas, typeof(Image));
        // The whole popup is the button, so a click anywhere on it runs ClickReplay.
        var script = popup.AddComponent<UILevelTimePopup>();
        // The Button must be added before Listen, which fetches it with GetComponent.
        popup.AddComponent<Button>();
        Listen(popup, script.ClickReplay);
        UI("text1", popup.transform, typeof(Text));
        UI("text2", popup.transform, typeof(Text));
        UI("bottom", popup.transform, typeof(Text));
        gs.uiLevelTimePopup = popup;
    }

    static void BuildWorldPopup(GameState gs, GameObject popup)
    {
        var panel = UI("panel", popup.transform);
        UI("title", panel.transform, typeof(Text));
        // Three world panels, world1 to world3, each with the same set of children.
        for (var i = 1; i <= 3; i++)
        {
            var world = UI("world" + i, panel.transform, typeof(UIWorldPanel), typeof(Image), typeof(Button));
            // Each panel gets three new placeholder sprites, so the panels share sprite names but
            // not sprite objects.
            world.GetComponent<UIWorldPanel>().sprites = new[] { Art("world1"), Art("world2"), Art("world3") };
            UI("title", world.transform, typeof(Text));
            UI("unlock", world.transform, typeof(Text));
            UI("selected", world.transform, typeof(Text));
            UI("frame", world.transform, typeof(Image));
            UI("label", UI("select", world.transform, typeof(Image)).transform, typeof(Text));
            UI("lock", world.transform, typeof(Image));
            UI("status", world.transform, typeof(Text));
        }
        Button("close", panel.transform, popup.GetComponent<UIWorldPopup>().Close);
        gs.uiWorldPopup = popup;
    }

    static void BuildSettingsPopup(GameState gs, GameObject popup)
    {
        var script = popup.GetComponent<UISettingsPopup>();
        var panel = UI("panel", popup.transform);
        UI("title", panel.transform, typeof(Text));
        UI("sounds", panel.transform, typeof(Text));
        UI("vibration", panel.transform, typeof(Text));
        // leaderboard, achievements and noAds are Buttons without an Image, each with a label
        // Text.
        UI("label", Button("leaderboard", panel.transform, script.ClickLeaderboard).transform, typeof(Text));
        UI("label", Button("achievements", panel.transform, script.ClickAchievements).transform, typeof(Text));
        UI("label", Button("noAds", panel.transform, script.ClickNoAds).transform, typeof(Text));
        // The toggles ignore the new value and call ClickSound or ClickVibro once per change;
        // Program's click command sets isOn, which raises this event.
        UI("soundToggle", panel.transform, typeof(Toggle)).GetComponent<Toggle>().onValueChanged.AddListener(on => script.ClickSound());
        UI("vibrationToggle", panel.transform, typeof(Toggle)).GetComponent<Toggle>().onValueChanged.AddListener(on => script.ClickVibro());
        Button("close", panel.transform, script.Close);
        gs.uiSettingsPopup = popup;
    }

    static void BuildAchievementPopup(GameState gs, Transform canvas)
    {
        // The popup has no Image of its own; its content sits under main and its CanvasGroup.
        var popup = UI("uiAchievementPopup", canvas);
        var script = popup.AddComponent<UIAchievementPopup>();
        var main = UI("main", popup.transform, typeof(CanvasGroup));
        UI("text1", main.transform, typeof(Text));
        UI("text2", main.transform, typeof(Text));
        Button("ok", main.transform, script.Close);
        // panel and booster are handed to the script directly.
        script.panel = UI("panel", main.transform);
        script.booster = UI("booster", main.transform);
        // The ball prefab is made under the prefab holder, not inside the popup, so it stays
        // inactive; its fill Image is a child.
        var ball = UIPrefab("UIAchievementBall", typeof(UIAchievementBall), typeof(Image));
        UI("fill", ball.transform, typeof(Image));
        script.ballPrefab = ball;
        popup.SetActive(false);
        gs.uiAchievementPopup = popup;
    }

    static void BuildRatePopup(GameState gs, Transform canvas)
    {
        var popup = UI("uiRatePopup", canvas, typeof(Image));
        var script = popup.AddComponent<UIRatePopup>();
        var panel = UI("panel", popup.transform);
        UI("title", panel.transform, typeof(Text));
        UI("text", panel.transform, typeof(Text));
        // rate runs UIRatePopup.Click, and close runs its Close.
        UI("label", Button("rate", panel.transform, script.Click).transform, typeof(Text));
        Button("close", panel.transform, script.Close);
        gs.uiRatePopup = popup;
    }

    /// <summary>
    /// Makes each prefab under the inactive holder and stores it on GameState.
    /// </summary>
    static void BuildPrefabs(GameState gs)
    {
        // The Ball prefab goes into planePrefab; it has a sprite, a LineRenderer, a circle
        // collider and a trail child.
        var ball = Prefab("Ball", typeof(Ball), typeof(SpriteRenderer), typeof(LineRenderer), typeof(CircleCollider2D));
        Obj("trail", ball.transform, typeof(TrailRenderer));
        gs.planePrefab = ball;

        // Both spot prefabs share Spot, a circle collider and an AudioSource; they differ in their
        // renderer script and their children.
        var spot = Prefab("SpotFirst", typeof(Spot), typeof(SpotRendererFirst), typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(AudioSource));
        var first = spot.GetComponent<SpotRendererFirst>();
        // Eighteen clips, spot_1 to spot_18, in array order.
        first.sounds = Enumerable.Range(1, 18).Select(i => Clip("spot_" + i)).ToArray();
        first.spotFinish = Clip("spot_finish");
        Obj("background", spot.transform, typeof(SpriteRenderer));
        Obj("sectors", spot.transform, typeof(SpriteRenderer));
        // This child's TextMeshPro is what ScreenText reads as a spot's label.
        Obj("text", spot.transform, typeof(TextMeshPro), typeof(MeshRenderer));
        gs.spotFirstPrefab = spot;

        spot = Prefab("SpotSpace", typeof(Spot), typeof(SpotRendererSpace), typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(AudioSource));
        var space = spot.GetComponent<SpotRendererSpace>();
        // Twenty-four clips, planet_1 to planet_24; they share names with the planet sprites but
        // are separate AudioClip objects.
        space.sounds = Enumerable.Range(1, 24).Select(i => Clip("planet_" + i)).ToArray();
        space.spotFinish = Clip("spot_finish");
        Obj("planet", spot.transform, typeof(SpriteRenderer));
        Obj("auto1", spot.transform, typeof(SpriteRenderer));
        Obj("auto2", spot.transform, typeof(SpriteRenderer));
        Obj("text", spot.transform, typeof(TextMeshPro), typeof(MeshRenderer));
        gs.spotSpacePrefab = spot;

        gs.scoreBallPrefab = Prefab("ScoreBall", typeof(ScoreBall), typeof(SpriteRenderer));
        gs.collisionParticle = Prefab("Particle", typeof(ParticleSystem));

        // Both panel prefabs carry a Button, which ScreenText needs in order to read interactable.
        var panel = UIPrefab("UIBallPanel", typeof(UIBallPanelScript), typeof(Image), typeof(Button));
        panel.GetComponent<UIBallPanelScript>().unlockedBall = Art("ball_unlocked");
        panel.GetComponent<UIBallPanelScript>().lockedBall = Art("ball_locked");
        UI("level", panel.transform, typeof(Text));
        UI("multiplier", panel.transform, typeof(Text));
        UI("ball", panel.transform, typeof(Image));
        // The cost Text sits inside costBorder, as autoText sits inside auto.
        UI("cost", UI("costBorder", panel.transform, typeof(Image)).transform, typeof(Text));
        UI("lock", panel.transform, typeof(Image));
        UI("autoText", UI("auto", panel.transform, typeof(Image)).transform, typeof(Text));
        gs.uiBallPanelPrefab = panel;

        panel = UIPrefab("UIBoosterPanel", typeof(UIBoosterPanelScript), typeof(Image), typeof(Button));
        // Six booster sprites, boost_1 to boost_6.
        panel.GetComponent<UIBoosterPanelScript>().sprites = Enumerable.Range(1, 6).Select(i => Art("boost_" + i)).ToArray();
        UI("caption", UI("border", panel.transform, typeof(Image)).transform, typeof(Text));
        UI("ads", panel.transform, typeof(Image));
        UI("lock", panel.transform, typeof(Image));
        UI("icon", panel.transform, typeof(Image));
        UI("title", panel.transform, typeof(Text));
        gs.uiBoosterPanelPrefab = panel;
    }

    static GameObject Obj(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        // Components are added in the order given.
        foreach (var type in components) go.AddComponent(type);
        return go;
    }

    static GameObject UI(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        // The RectTransform is added before the listed components; in Unity it replaces the plain
        // Transform, so every UI object has one for the sizeDelta and anchoredPosition used
        // elsewhere.
        go.AddComponent<RectTransform>();
        foreach (var type in components) go.AddComponent(type);
        return go;
    }

    static GameObject Prefab(string name, params Type[] components)
    {
        // Placed under the holder, so the prefab stays inactive.
        return Obj(name, prefabs, components);
    }

    static GameObject UIPrefab(string name, params Type[] components)
    {
        return UI(name, prefabs, components);
    }

    /// <summary>A button whose onClick calls the method, as the scene file wires it.</summary>
    static GameObject Button(string name, Transform parent, UnityAction click, params Type[] components)
    {
        var go = UI(name, parent, components);
        go.AddComponent<Button>();
        Listen(go, click);
        return go;
    }

    static void Listen(GameObject go, UnityAction click)
    {
        // Needs a Button already on the object; GetComponent gives null otherwise.
        go.GetComponent<Button>().onClick.AddListener(click);
    }

    static Sprite Art(string name)
    {
        // Each call makes a new object, so two calls with one name give two distinct sprites.
        return new Sprite { name = name };
    }

    static AudioClip Clip(string name)
    {
        return new AudioClip { name = name };
    }
}
