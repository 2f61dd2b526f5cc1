// Starts Choozy on the stand-in for the Unity engine (stubs/UnityEngine): it does the engine's part, building the scene
// that the scripts expect, then plays it from typed commands read from standard input.
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Example
{
    /// <summary>
    /// Printed once at start-up and again for any unknown command, wrong argument count or
    /// unparsable number.
    /// </summary>
    private const string help = "commands: wait S | down X Y | move X Y | up | key NAME | click NAME | show";

    public static void Main()
    {
        build();
        Console.WriteLine(help);
        string line;
        // Host.quit is checked before each read, so a command that ends in Application.Quit stops
        // the loop without waiting for another line; end of input (ReadLine returning null) also
        // stops it.
        while (!Host.quit && (line = Console.ReadLine()) != null)
        {
            command(line);
        }
    }

    /// <summary>
    /// Builds the scene as Unity loads it: every field is filled before the objects wake.
    /// </summary>
    public static void build()
    {
        // Host.load holds back Awake while the lambda runs, then wakes every root object and its
        // children. The scripts' Awake methods therefore see the fields filled below; otherwise
        // each AddComponent would wake its object at once, with those fields still empty.
        Host.load(() =>
        {
            // Camera.main returns the first enabled Camera, which is this one.
            place("Main Camera", null, 0, 0, -10).AddComponent<Camera>().gameObject.AddComponent<ScreenShotter>();
            var board = quad("Board", null, 0).gameObject.AddComponent<A_GridSnap>();
            board.size = new Vector2(6, 6);

            var controller = place("Controller", null, 0, 0, 0).AddComponent<A_Controller>();
            controller.preGenerate = true;
            controller.blockDataSet = new[]
            {
                round(A_Controller.TOD.Morning, "Morning: how to get to work?", "Car", "Bus", "Bike"),
                round(A_Controller.TOD.Noon, "Noon: what is for lunch?", "Steak", "Sandwich", "Salad"),
                round(A_Controller.TOD.Afternoon, "Afternoon: a break", "Shopping", "Coffee", "Walk"),
                round(A_Controller.TOD.Evening, "Evening: what is for dinner?", "Takeaway", "Cook", "Leftovers"),
                round(A_Controller.TOD.Night, "Night: how to wind down?", "Gaming", "Film", "Book")
            };
            // Becomes the controller's genericBlock. When Instantiate copies it, the unit and bg
            // fields pointing into its hierarchy are remapped to the copy's own children. Its
            // BoxCollider (one unit square by default) is what the mouse messages hit.
            var block = place("Block", null, 0, 0, 0).AddComponent<A_Block>();
            block.randomizeBlock = true;
            block.gameObject.AddComponent<BoxCollider>();
            // TileOut at z -0.01 sits in front of the unit and Bg at 0.01 behind it, because the
            // text map keeps the lowest z in each cell.
            var unit = quad("Unit", block.transform, 0).gameObject.AddComponent<A_Unit>();
            unit.parentBlock = block;
            set(unit, "tileOut", quad("TileOut", unit.transform, -0.01f));
            set(block, "unit", unit.transform);
            set(block, "bg", quad("Bg", block.transform, 0.01f).transform);
            set(controller, "genericBlock", block);
            set(controller, "boundary", board);
            set(controller, "blockSpawn1", place("Spawn1", null, 9, 6, 0).transform);
            set(controller, "blockSpawn2", place("Spawn2", null, 9, 0, 0).transform);
            set(controller, "blockSpawn3", place("Spawn3", null, 9, -6, 0).transform);

            // Each pair gives an object name and the controller field that receives an empty Text
            // of that name.
            foreach (var (name, field) in new[] { ("Score", "t_Score"), ("HighScore", "t_HighScore"), ("LastScore", "t_LastScore"),
                ("RoundTitle", "t_roundTitle"), ("Title1", "t_Title1"), ("Title2", "t_Title2"), ("Title3", "t_Title3"),
                ("Carbon", "t_iCarbon"), ("Energy", "t_iEnergy"), ("Waste", "t_iWaste") })
            {
                set(controller, field, text(name, null, ""));
            }
            set(controller, "t_Win", text("Win", null, "You win: no waste on the last day!"));
            set(controller, "t_Lose", text("Lose", null, "You lose: the last day left waste."));
            set(controller, "t_iWasteWarning", text("WasteWarning", null, "Too much waste!"));
            // Tokens sit at y = 12 - 6i, so y is 6, 0 and -6, level with Spawn1 to Spawn3.
            for (int i = 1; i <= 3; i++)
            {
                set(controller, "t_Cost" + i, text("Cost" + i, place("Token" + i, null, 9, 12 - 6 * i, 0).transform, ""));
                set(controller, "medal" + i, place("Medal" + i, null, 0, 0, 0).AddComponent<Image>());
            }
            // Adding a RectTransform replaces the object's default Transform, so the position set
            // next applies to it.
            var budget = new GameObject("Budget").AddComponent<RectTransform>();
            budget.localPosition = new Vector3(-10, 8, 0);
            set(controller, "rt_budget", budget);
            // The typed "click EndDay" reaches endRound only while this button is interactable.
            var endDay = place("EndDay", null, 0, 0, 0).AddComponent<Button>();
            endDay.onClick.AddListener(controller.endRound);
            set(controller, "b_actionButton", endDay);
            place("Exit", null, 0, 0, 0).AddComponent<Button>().onClick.AddListener(controller.exitGame);
            set(controller, "s_timeline", place("Timeline", null, 0, 0, 0).AddComponent<Slider>());
            set(controller, "blueSparkles", place("BlueSparkles", null, 0, 0, 0).AddComponent<ParticleSystem>());

            var popup = place("Popup", null, 0, 0, 0).AddComponent<Popup>();
            set(popup, "cg", popup.gameObject.AddComponent<CanvasGroup>());
            set(popup, "cgText", popup.gameObject.AddComponent<Text>());

            var audio = place("Audio", null, 0, 0, 0).AddComponent<A_AudioController>();
            audio.gameObject.AddComponent<AudioSource>();
            // Each clip fills the field ac_ plus its name; AudioSource.Play prints that name.
            foreach (var clip in new[] { "click", "select", "place", "rotate", "success", "failure" })
            {
                set(audio, "ac_" + clip, new AudioClip { name = clip });
            }

            // The intro text is a child, so the screen's alpha for it is multiplied by this
            // CanvasGroup's alpha.
            var intro = place("Intro", null, 0, 0, 0).AddComponent<TimedFade>();
            set(intro, "cg", intro.gameObject.AddComponent<CanvasGroup>());
            set(intro, "delay", 5f);
            intro.gameObject.AddComponent<AudioSource>();
            text("IntroText", intro.transform, "CHOOZY: a week of choices, one block at a time\npress any key");
        });
    }

    /// <summary>
    /// Runs one typed command; each but show runs the engine one frame at least.
    /// </summary>
    public static void command(string line)
    {
        // Empty entries are dropped, so repeated spaces between words are ignored.
        var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float x = 0, y = 0, s = 0;
        // This is true only for exactly three words whose last two both parse; otherwise number is
        // never called and x and y stay 0.
        bool point = w.Length == 3 && number(w[1], out x) && number(w[2], out y);
        // An empty line switches on "" and falls to the help text.
        switch (w.Length > 0 ? w[0] : "")
        {
            // Runs S×60 frames, rounded and at least one: "wait 0.5" gives 30 frames and "wait 0"
            // gives 1.
            case "wait" when w.Length == 2 && number(w[1], out s):
                Host.run(s);
                break;
            // Sets pressed only if the button was not already held; the frame then sends
            // OnMouseDown to the lowest-z collider under the point.
            case "down" when point:
                Host.mouse(x, y);
                Host.button(true);
                Host.frame();
                break;
            // While the button is held, the frame sends OnMouseDrag to the object that was
            // pressed, not to the one under the mouse.
            case "move" when point:
                Host.mouse(x, y);
                Host.frame();
                break;
            // Sets released only if the button was held, and OnMouseUp goes to the pressed object.
            case "up":
                Host.button(false);
                Host.frame();
                break;
            // The key is held for one frame only, because frame clears the keys at its end.
            // GetKeyDown matches the lower-cased KeyCode name.
            case "key" when w.Length == 2:
                Host.key(w[1]);
                Host.frame();
                break;
            // onClick runs at once, before the frame that follows.
            case "click" when w.Length == 2:
                Host.click(w[1]);
                Host.frame();
                break;
            // Prints without running a frame.
            case "show":
                Console.Write(Host.screen());
                break;
            default:
                Console.WriteLine(help);
                break;
        }
    }

    /// <summary>
    /// With the invariant culture, "1.5" parses whatever the machine's locale is.
    /// </summary>
    private static bool number(string s, out float f) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f);

    /// <summary>
    /// Each round gets a single option set of three names.
    /// </summary>
    private static A_Controller.blockData round(A_Controller.TOD tod, string title, string o1, string o2, string o3) =>
        new A_Controller.blockData { roundDescription = tod, roundTitle = title, options = new[] { new A_Controller.optionSet { o1 = o1, o2 = o2, o3 = o3 } } };

    // Fills a field as Unity's serializer does.
    private static void set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// The parent is set before localPosition because the parent setter keeps the world place.
    /// Setting them the other way round would leave x, y and z relative to the world instead of to
    /// the parent.
    /// </summary>
    private static GameObject place(string name, Transform parent, float x, float y, float z)
    {
        var g = new GameObject(name);
        g.transform.parent = parent;
        g.transform.localPosition = new Vector3(x, y, z);
        return g;
    }

    // A quad with a blank placeholder material.
    private static MeshRenderer quad(string name, Transform parent, float z)
    {
        var r = place(name, parent, 0, 0, z).AddComponent<MeshRenderer>();
        // A new Material is white, so the screen map draws it as W.
        r.material = new Material();
        return r;
    }

    private static Text text(string name, Transform parent, string content)
    {
        var t = place(name, parent, 0, 0, 0).AddComponent<Text>();
        t.text = content;
        return t;
    }
}
