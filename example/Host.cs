/*
 * Drives the game's scripts from typed console commands: it builds prefabs and scenes in code,
 * turns each command into keys, mouse movement, button clicks or typed text, and runs frames. The
 * constructor resets the engine, builds the prefabs outside any scene, registers one build method
 * per scene name, loads "UI" and runs one frame. Main reads lines until input ends or Quit is set,
 * and passes each to Run. Run changes input, advances frames of FrameTime and returns what the
 * command printed followed by Status. Objects are looked up by name among the engine's active
 * objects, and private serialized fields are filled through Set.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Does the engine's part for the game's scripts: makes the prefabs, builds the scenes in code with
/// every object placed as the editor would have, runs frames of 0.02 s and takes typed commands.
/// </summary>
public class Host
{
    /// <summary>
    /// Matches Time.fixedDeltaTime's 0.02 as long as that keeps its value, so each frame runs
    /// exactly one FixedUpdate and one physics step.
    /// </summary>
    public const float FrameTime = 0.02f;

    public bool Quit { get; private set; }

    /// <summary>
    /// Templates made once in MakePrefabs; they belong to no scene, so they never get messages
    /// themselves and only serve as the prefab fields the scene builders hand to components.
    /// </summary>
    GameObject rope, bubble, floatingBubble, row;

    public Host(string prefsFile = "playerprefs.txt")
    {
        // Reset comes first so a second Host in the same process starts empty; PrefsFile is set
        // after because Reset drops cached PlayerPrefs, which reload from the new file on first
        // use.
        Engine.Reset();
        Engine.PrefsFile = prefsFile;
        // Application.Quit raises quitting, whether a game script or Main calls it, and Main's
        // loop stops on the resulting flag.
        Application.quitting += () => Quit = true;
        MakePrefabs();
        Engine.RegisterScene("UI", BuildUI);
        // Builds nothing, so loading MainMenu gives an empty scene.
        Engine.RegisterScene("MainMenu", () => { });
        Engine.RegisterScene("City", BuildCity);
        Engine.RegisterScene("SampleScene", BuildSampleScene);
        // Single mode unloads every loaded scene first; the build runs at once and, with no scene
        // left, UI becomes the active scene.
        SceneManager.LoadSceneAsync("UI", LoadSceneMode.Single);
        // The engine shows a first frame before the player can act.
        Engine.Frame(FrameTime);
    }

    public static void Main()
    {
        var host = new Host();
        Console.WriteLine(host.Status());
        // Ends on end of input (ReadLine gives null) or once a command has set Quit.
        for (string line; !host.Quit && (line = Console.ReadLine()) != null;)
        {
            try
            {
                Console.WriteLine(host.Run(line));
            }
            catch (Exception e)
            {
                // A bad key name, a missing word or an object that is not found throws, and the
                // loop goes on; Click's method.Invoke wraps a script's exception, so the inner one
                // carries its message.
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
        }
        // At end of input Quit still runs, so PlayerPrefs are saved.
        if (!host.Quit) Application.Quit();
    }

    /// <summary>Carries out one typed command and answers with what it printed and what the player sees.</summary>
    public string Run(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Everything after the first word, inner spaces kept: "type NameInput  Ann Lee" gives
        // "NameInput  Ann Lee", and the type case then cuts that to "Ann Lee".
        string rest = words.Length > 1 ? line.Trim().Substring(words[0].Length).Trim() : "";
        var output = new StringBuilder();
        void SetKeys(bool down)
        {
            // Names must match KeyCode members exactly, such as "Space" or "W", because Enum.Parse
            // is case-sensitive here.
            foreach (var key in words.Skip(1)) Engine.SetKey(Enum.Parse<KeyCode>(key), down);
        }
        switch (words.FirstOrDefault())
        {
            case "hold":
            case "release":
                // No frame runs, so effects show at the next press, wait or click; a newly held
                // key also counts as pressed for that next frame only.
                SetKeys(words[0] == "hold");
                break;
            case "press":
                // The key is down for exactly one frame, and a key that was already held is
                // released too.
                SetKeys(true);
                Engine.Frame(FrameTime);
                SetKeys(false);
                break;
            case "mouse":
                // Deltas add up until the next frame ends and then reset, so scripts read them as
                // the mouse axes for one frame only.
                Engine.MoveMouse(Number(words[1]), Number(words[2]));
                break;
            case "wait":
                // Seconds are rounded to whole frames: "wait 1" runs 50 frames, "wait 0.001" runs
                // none.
                for (int i = (int)Math.Round(Number(words[1]) / FrameTime); i > 0; i--) Engine.Frame(FrameTime);
                break;
            case "click":
                // A button's OnClick runs inside a frame, and what it destroys is gone when the frame ends.
                Click(words[1], words[2], words.Length > 3 ? words[3] : null);
                Engine.Frame(FrameTime);
                break;
            case "type":
                // Only the first object with that name is used; First throws when there is none.
                Find(words[1]).First().GetComponent<TMP_InputField>().text = rest.Substring(words[1].Length).Trim();
                break;
            case "show":
                // Matches the whole rest of the line, so names with spaces such as "Main Camera"
                // work.
                foreach (var o in Find(rest))
                {
                    var body = o.GetComponent<Rigidbody>();
                    output.AppendLine($"{o.name} at {o.transform.position}" + (body ? $" moving {body.linearVelocity}" : ""));
                }
                break;
            case null:
                break;
            default:
                output.AppendLine("commands: hold, release, press KEY...; mouse DX DY; wait SECONDS; click OBJECT METHOD [ARG]; type OBJECT TEXT; show NAME");
                break;
        }
        return output + Status();
    }

    /// <summary>The game time, the loaded scenes (* marks the active one), the cursor, and each panel shown with its texts.</summary>
    public string Status()
    {
        var scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt)
            .Select(s => s.name + (s == SceneManager.GetActiveScene() ? "*" : ""));
        // Only root objects whose CanvasGroup alpha is above zero count; with no CanvasGroup the
        // comparison is null > 0, which is false.
        var panels = Engine.Objects.Where(o => o.GetComponent<CanvasGroup>()?.alpha > 0 && !o.transform.parent)
            .Select(o => o.name + Texts(o.transform));
        return $"{Time.time:0.00}s | scenes {string.Join(", ", scenes)} | cursor {Cursor.lockState} | " + string.Join(" | ", panels);
    }

    static string Texts(Transform parent)
    {
        var texts = new StringBuilder();
        for (int i = 0; i < parent.childCount; i++)
        {
            var child = parent.GetChild(i).gameObject;
            // A child without a CanvasGroup counts as alpha 1 and is shown; an inactive or hidden
            // child is skipped along with its subtree.
            if (!child.activeSelf || (child.GetComponent<CanvasGroup>()?.alpha ?? 1) <= 0) continue;
            // A label's text wins over an input field's when a child has both.
            string text = child.GetComponent<TextMeshProUGUI>()?.text ?? child.GetComponent<TMP_InputField>()?.text;
            if (text != null) texts.Append($" {child.name}={text}");
            texts.Append(Texts(child.transform));
        }
        return texts.ToString();
    }

    /// <summary>Calls a public method of a behaviour on the named object, as a UI button's OnClick does.</summary>
    static void Click(string objectName, string methodName, string argument)
    {
        // The first match in object order, then component order, wins; its parameter count must be
        // 0 without an argument and 1 with one. GetMethod throws AmbiguousMatchException when the
        // name is overloaded.
        var (behaviour, method) = Find(objectName).SelectMany(o => o.GetComponents<MonoBehaviour>())
            .Select(b => (b, b.GetType().GetMethod(methodName)))
            .First(p => p.Item2 != null && p.Item2.GetParameters().Length == (argument == null ? 0 : 1));
        object[] args = argument == null
            ? new object[0]
            : new[] { Convert.ChangeType(argument, method.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) };
        method.Invoke(behaviour, args);
    }

    /// <summary>
    /// ToList fixes the result when it is called; prefabs have no scene, so they are never found.
    /// </summary>
    static System.Collections.Generic.IEnumerable<GameObject> Find(string name) => Engine.Objects.Where(o => o.name == name).ToList();

    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    static GameObject Make(string name, Vector3 localPosition = default, Transform parent = null, string tag = "Untagged")
    {
        // During a scene build the GameObject joins that scene in its constructor, before the tag
        // is set.
        var o = new GameObject(name) { tag = tag };
        // The position is set after parenting, so it is local to the parent.
        if (parent) o.transform.SetParent(parent, false);
        o.transform.localPosition = localPosition;
        return o;
    }

    static TextMeshProUGUI Text(string name, Transform parent) => Make(name, parent: parent).AddComponent<TextMeshProUGUI>();

    static T Collider<T>(GameObject o, bool isTrigger) where T : Collider, new()
    {
        var collider = o.AddComponent<T>();
        collider.isTrigger = isTrigger;
        return collider;
    }

    /// <summary>Sets a private [SerializeField] field, as the engine's scene loader does.</summary>
    static void Set(object component, string field, object value) =>
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);

    /// <summary>
    /// Called while no scene is building, so Wake returns early and these components get no Awake
    /// until a clone joins a loaded scene.
    /// </summary>
    void MakePrefabs()
    {
        rope = Make("Rope");
        rope.AddComponent<RopeControllerRealistic>();
        rope.AddComponent<LineRenderer>();

        bubble = Make("Bubble");
        bubble.AddComponent<BubbleBehaviour>();
        bubble.AddComponent<Rigidbody>();
        Collider<SphereCollider>(bubble, true);
        bubble.AddComponent<AudioSource>();

        floatingBubble = Make("FloatingBubble");
        floatingBubble.AddComponent<RandomBubbleBehaviour>();
        floatingBubble.AddComponent<AudioSource>();

        row = Make("Row");
        var entry = row.AddComponent<HighScoreEntry>();
        // The texts are children of the row, so cloning a row points each entry's fields at the
        // clone's own children.
        entry.highScorePosition = Text("Position", row.transform);
        entry.highScoreName = Text("Name", row.transform);
        entry.highScoreScore = Text("Score", row.transform);
    }

    void BuildUI()
    {
        var ui = Make("UI");
        ui.AddComponent<UIManager>();
        ui.AddComponent<SoundManager>();

        var menu = Make("Menu");
        menu.AddComponent<CanvasGroup>();
        menu.AddComponent<MenuUIManager>();

        var inGame = Make("InGame");
        // InGame and Highscore start at alpha 0, so Status lists them only once a script raises
        // their alpha.
        inGame.AddComponent<CanvasGroup>().alpha = 0;
        var inGameUI = inGame.AddComponent<InGameUIManager>();
        // scoreText is private and serialized, so it is set through reflection; timerText is
        // public.
        Set(inGameUI, "scoreText", Text("Score", inGame.transform));
        inGameUI.timerText = Text("Timer", inGame.transform);

        var highscore = Make("Highscore");
        highscore.AddComponent<CanvasGroup>().alpha = 0;
        var highscoreUI = highscore.AddComponent<HighScoreUIManager>();
        var nameInput = Make("NameInput", parent: highscore.transform);
        // NameInput's own CanvasGroup lets it be hidden on its own while Highscore is visible.
        nameInput.AddComponent<CanvasGroup>();
        highscoreUI.highScoreUIEntryPrefab = row;
        highscoreUI.highScoreInput = nameInput;
        highscoreUI.highScoreUIEntryText = nameInput.AddComponent<TMP_InputField>();
        highscoreUI.highScoreUIEntryParent = Make("Rows", parent: highscore.transform).transform;
    }

    static GameObject Ground()
    {
        // The centre is at y -0.5 and the height is 1, so the top surface lies at y 0.
        var ground = Make("Ground", new Vector3(0, -0.5f, 0));
        ground.AddComponent<BoxCollider>().size = new Vector3(400, 1, 400);
        return ground;
    }

    /// <summary>
    /// Runs inside Engine.Load before the scene is marked loaded, so nothing made here gets Awake
    /// or OnEnable until the whole scene is built; then the roots wake in the order they were made.
    /// </summary>
    void BuildCity()
    {
        Ground();
        var drone = Make("Drone", new Vector3(0, 20, 0), tag: "Player");
        drone.AddComponent<Rigidbody>();
        drone.AddComponent<BoxCollider>();
        var droneController = drone.AddComponent<DroneController>();
        droneController.hoverHeight = 20;
        droneController.raycastLength = 40;
        droneController.hovercraftVisual = Make("Visual", parent: drone.transform).transform;

        // Starts inactive and as a root object, so ConnectedBubble gets no Awake until something
        // activates it.
        var hangingBubble = Make("HangingBubble", tag: "Player");
        hangingBubble.AddComponent<ConnectedBubble>();
        hangingBubble.AddComponent<Rigidbody>().useGravity = false;
        Collider<SphereCollider>(hangingBubble, true);
        hangingBubble.SetActive(false);

        var bubbleController = drone.AddComponent<BubbleController>();
        Set(bubbleController, "ropeControllerPrefab", rope);
        bubbleController.bubblePrefab = bubble;
        // A child half a unit below the drone's centre, so it moves with the drone.
        bubbleController.whatRopeIsConnectedTo = Make("RopeAnchor", new Vector3(0, -0.5f, 0), drone.transform).transform;
        bubbleController.whatIsConnectedToRope = hangingBubble.transform;

        // The PickUpZone trigger, 40 tall and centred at y 20, covers y 0 to 40 at z 15; the
        // DropZone covers y 0 to 1 at z -15.
        Collider<BoxCollider>(Make("PickUpZone", new Vector3(0, 20, 15), tag: "PickUpZone"), true).size = new Vector3(8, 40, 8);
        Collider<BoxCollider>(Make("DropZone", new Vector3(0, 0.5f, -15), tag: "DropZone"), true).size = new Vector3(8, 1, 8);

        var camera = Make("Main Camera", tag: "MainCamera");
        camera.AddComponent<Camera>();
        camera.AddComponent<ThirdPersonCameraFollow>().bubbleTransform = drone.transform;

        Set(Make("BubbleSpawner").AddComponent<BubbleSpawner>(), "bubble", floatingBubble);
    }

    void BuildSampleScene()
    {
        // Layer 6 is what the mask 1 << 6 (64) below selects.
        Ground().layer = 6;

        // The centre starts half a unit above the ground's top at y 0.
        var ball = Make("Ball", new Vector3(0, 0.5f, 0));
        ball.AddComponent<Rigidbody>();
        ball.AddComponent<SphereCollider>();
        ball.AddComponent<RollingBallController>().cameraFollowTarget = Make("CameraTarget", parent: ball.transform).transform;
        Make("Main Camera", tag: "MainCamera").AddComponent<Camera>();

        var platform = Make("Platform").AddComponent<PlatformFollowTarget>();
        Set(platform, "target", ball.transform);
        platform.yOffset = -0.1f;

        var hoverBubble = Make("HoverBubble", new Vector3(5, 2, 0));
        hoverBubble.AddComponent<Rigidbody>().mass = 0.2f;
        hoverBubble.AddComponent<SphereCollider>();
        var bubbleCamera = Make("Bubble Camera");
        bubbleCamera.AddComponent<Camera>();
        bubbleCamera.AddComponent<ThirdPersonCameraFollow>().bubbleTransform = hoverBubble.transform;
        var hover = hoverBubble.AddComponent<HoveringBubbleController>();
        hover.groundLayer = 1 << 6;
        hover.cameraTransform = bubbleCamera.transform;

        var pivot = Make("Pivot", new Vector3(-5, 5, 0));
        var pendulum = Make("Bob").AddComponent<SimplePendulum>();
        pendulum.pivot = pivot.transform;
        pendulum.initialAngleDeg = 30;
    }
}
