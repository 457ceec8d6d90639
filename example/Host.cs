// Stand-in for Unity's part as host: builds a scene as its scene file would hold it, runs the
// player loop, passes input typed on standard input and prints the screen.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using PlanetSphere;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// Each entry becomes one slide object under Intro, with the string as its Text and a Continue
    /// button that calls intro.Click.
    /// </summary>
    private static readonly string[] Slides =
    {
        "A bare world turns below you.",
        "Shape it with rock, soil, lava, ice, water and plants, as far as your allotments go.",
        "Meet each scenario's objectives to move on to the next."
    };

    /// <summary>
    /// Set by Game and Planet and read by Screen to choose between the UI listing and the mesh and
    /// elevation summary.
    /// </summary>
    private static bool planet;

    /// <summary>
    /// Any first argument other than "planet", or none at all, builds the game scene.
    /// </summary>
    public static int Main(string[] args)
    {
        if(args.Length > 0 && args[0] == "planet")
            Planet();
        else
            Game();
        // One frame runs before the first screen, so Awake, Start and one Update have already run
        // for every component that is active at that point.
        PlayerLoop.Frame();
        Console.Write(Screen());

        string line;
        // Stops at the end of standard input, or as soon as a frame has called Application.Quit.
        while(!PlayerLoop.QuitRequested && (line = Console.ReadLine()) != null)
            Console.Write(Run(line));
        return 0;
    }

    /// <summary>
    /// Runs one command, then one frame (or N for "frames N"), and returns the screen.
    /// </summary>
    public static string Run(string line)
    {
        // Runs of spaces collapse, so an empty or blank line leaves words empty; FirstOrDefault
        // then gives null, which reaches the default case and returns the help text without
        // running a frame.
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string rest = string.Join(' ', words.Skip(1));
        // A word that does not parse becomes 0, so "mouse 10 x" puts the mouse at (10, 0).
        float[] numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0).ToArray();
        int frames = 1;
        switch(words.FirstOrDefault())
        {
            case "click":
            // rest rejoins the words with single spaces, so "click Main Menu" matches the object
            // named "Main Menu"; the first active match in creation order wins.
            Button button = PlayerLoop.Objects.Where(o => o.name == rest && o.activeInHierarchy).Select(o => o.GetComponent<Button>()).FirstOrDefault(b => b != null);
            if(button == null)
                return "no active button " + rest + "\n";
            // Listeners run directly, in the order they were added, without going through the
            // EventSystem.
            button.onClick.Invoke();
            break;
            case "cancel":
            Input.PressCancel();
            break;
            case "mouse":
            Input.mousePosition = new Vector3(numbers[0], numbers[1], 0);
            break;
            case "down":
            case "up":
            // The button stays held across frames until "up", while cancel and key presses are
            // cleared at the end of the next frame.
            Input.SetMouseButton(words[0] == "down");
            break;
            case "keys":
            Input.PressKeys(words.Skip(1).Select(Enum.Parse<KeyCode>));
            break;
            case "frames":
            // The count is truncated, so "frames 2.7" runs 2 frames; "frames 0" runs none but
            // still prints the screen.
            frames = (int)numbers[0];
            break;
            case "camera":
            Camera.main.transform.position = new Vector3(numbers[0], numbers[1], numbers[2]);
            break;
            default:
            return "commands: click NAME, cancel, mouse X Y, down, up, keys K..., frames N, camera X Y Z\n";
        }
        // If a frame requests quit, the remaining frames are skipped and Screen prints only
        // "quit".
        for(int i = 0; i < frames && !PlayerLoop.QuitRequested; ++i)
            PlayerLoop.Frame();
        return Screen();
    }

    /// <summary>
    /// Game: every active Text and Button as "path: text", with its colour when not white.
    /// Planet: the mesh's counts and the highest elevation on each cubemap face.
    /// </summary>
    public static string Screen()
    {
        StringBuilder sb = new StringBuilder("----\n");
        if(PlayerLoop.QuitRequested)
            return sb.Append("quit\n").ToString();
        if(planet)
        {
            GameObject sphere = PlayerLoop.Objects.First(o => o.name == "Planet");
            Mesh mesh = sphere.GetComponent<MeshFilter>().mesh;
            sb.AppendLine($"mesh: {mesh.vertices.Length} vertices, {mesh.triangles.Length / 3} triangles");
            // Reads the cubemap stored under "_Elevation" on the planet's material and scans every
            // texel of each face.
            Cubemap elevation = (Cubemap)sphere.GetComponent<MeshRenderer>().material.GetTexture("_Elevation");
            foreach(CubemapFace face in Enum.GetValues<CubemapFace>())
            {
                // Starting at 0 means a face whose red values are all at or below 0 prints 0.000.
                float max = 0;
                for(int y = 0; y < elevation.height; ++y)
                    for(int x = 0; x < elevation.width; ++x)
                        max = Math.Max(max, elevation.GetPixel(face, x, y).r);
                sb.AppendLine($"elevation {face}: {max:F3}");
            }
        }
        else
        {
            // Roots are taken in creation order and each subtree is printed depth first.
            foreach(GameObject root in PlayerLoop.Objects.Where(o => o.transform.parent == null))
                Print(sb, root.transform, "");
        }
        return sb.ToString();
    }

    private static void Print(StringBuilder sb, Transform t, string path)
    {
        // Returning here hides the whole subtree, so an inactive HUD also hides its Resources and
        // TaskList rows.
        if(!t.gameObject.activeSelf)
            return;
        // Paths join names with "/", for example "Canvas/MainMenu/Exit".
        path += t.gameObject.name;
        Text text = t.GetComponent<Text>();
        if(text != null)
            sb.AppendLine(path + ": " + text.text + Hex(text.color));
        if(t.GetComponent<Button>() != null)
            sb.AppendLine(path + ": [button]" + Hex(t.GetComponent<Image>()?.color ?? new Color(1, 1, 1)));
        foreach(Transform child in t)
            Print(sb, child, path + "/");
    }

    private static string Hex(Color c)
    {
        // Alpha is ignored. Each channel is scaled to 0..255 and rounded to even on ties, so (1,
        // 0.5, 0) gives " #FF8000", since 127.5 rounds to 128.
        return c.r == 1 && c.g == 1 && c.b == 1 ? "" : $" #{(int)MathF.Round(c.r * 255):X2}{(int)MathF.Round(c.g * 255):X2}{(int)MathF.Round(c.b * 255):X2}";
    }

    /// <summary>
    /// The game scene: camera, event system, the managers on one object, and the canvas's panels.
    /// </summary>
    public static void Game()
    {
        // The previous scene's objects become equal to null here, and the frame bookkeeping starts
        // over.
        PlayerLoop.NewScene();
        planet = false;
        new GameObject("Main Camera").AddComponent<Camera>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        GameObject managers = new GameObject("Game");
        Master master = managers.AddComponent<Master>();
        ObjectiveManager objectives = managers.AddComponent<ObjectiveManager>();
        InputEventManager input = managers.AddComponent<InputEventManager>();
        managers.AddComponent<TerrainManager>().Material = new Material(Shader.Find("Standard"));
        // IncludeFields lets the serializer fill Scenario's public fields as well as its
        // properties; the file is read from the program's own folder.
        objectives.Scenarios = JsonSerializer.Deserialize<ObjectiveManager.Scenario[]>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Scenarios.json")), new JsonSerializerOptions { IncludeFields = true });
        GameObject canvas = new GameObject("Canvas");

        master.Title = Child(canvas, "Title");
        // Declared before the Begin lambda that captures it and assigned on the next line, so the
        // listener sees the controller when it is clicked.
        IntroductionController intro = null;
        Button(master.Title, "Begin", () => { intro.gameObject.SetActive(true); intro.Init(); });
        intro = Child(master.Title, "Intro").AddComponent<IntroductionController>();
        intro.Sequence = new GameObject[Slides.Length];
        for(int i = 0; i < Slides.Length; ++i)
        {
            intro.Sequence[i] = Child(intro.gameObject, "Slide" + (i + 1), Slides[i]);
            Button(intro.Sequence[i], "Continue", intro.Click);
        }
        // Start is a sibling of Intro under Title and begins hidden; the controller keeps it in
        // Next.
        intro.Next = Button(master.Title, "Start", master.PopMenu);
        intro.Next.SetActive(false);
        intro.gameObject.SetActive(false);

        master.MainMenu = Child(canvas, "MainMenu");
        // ClickScenario runs first, then ClickNextState.
        Button(master.MainMenu, "Scenario", master.ClickScenario, master.ClickNextState);
        Button(master.MainMenu, "Sandbox", master.ClickSandbox, master.ClickNextState);
        Button(master.MainMenu, "Exit", master.ClickExit);

        master.ObjectiveDialog = Child(canvas, "ObjectiveDialog", "");
        Button(master.ObjectiveDialog, "OK", master.ClickNextState);

        master.PauseMenu = Child(canvas, "PauseMenu");
        Button(master.PauseMenu, "Resume", master.PopMenu);
        Button(master.PauseMenu, "Restart", master.ClickRestart);
        Button(master.PauseMenu, "Main Menu", master.ClickMainMenu);

        master.CompletionDialog = Child(canvas, "CompletionDialog", "Objectives complete!");
        Button(master.CompletionDialog, "Next", master.PopMenu);
        master.EndgameDialog = Child(canvas, "EndgameDialog", "Every scenario is complete.");
        Button(master.EndgameDialog, "Title", master.PopMenu);

        // The same HUD object serves both as Master's HUD and as ObjectiveManager's ObjectiveHUD.
        master.HUD = objectives.ObjectiveHUD = Child(canvas, "HUD");
        objectives.Resources = Child(master.HUD, "Resources");
        foreach(string row in new[] { "Rock", "Soil", "Lava", "Ice", "Water", "Plant", "Elev", "Temp" })
        {
            GameObject r = Child(objectives.Resources, row);
            // Elev and Temp rows only get a Cursor text, with no Total.
            if(row != "Elev" && row != "Temp")
                Child(r, "Total", "");
            Child(r, "Cursor", "");
        }
        objectives.TaskList = Child(master.HUD, "TaskList");
        for(int i = 1; i <= 5; ++i)
            Child(objectives.TaskList, "Task" + i, "").SetActive(false);
        Button(master.HUD, "Pause", master.Pause);

        input.Resources = Child(canvas, "BuildMenu");
        string[] materials = { "Rock", "Soil", "Lava", "Ice", "Water", "Plant", "Harvest" };
        for(int i = 0; i < materials.Length; ++i)
        {
            // Copies the index so that each lambda keeps its own value, 0 for Rock through 6 for
            // Harvest.
            int selection = i;
            GameObject row = Button(input.Resources, materials[i], () => input.OnMaterialClicked(selection));
            row.AddComponent<Image>();
            Child(row, "Amount", "");
        }

        // Deactivating the panels only after they are built means their components get no Awake
        // until the panel is first shown, because Frame only wakes components on active objects.
        foreach(GameObject panel in new[] { master.Title, master.MainMenu, master.ObjectiveDialog, master.PauseMenu, master.CompletionDialog, master.EndgameDialog, master.HUD })
            panel.SetActive(false);
    }

    /// <summary>
    /// The planet scene; OnValidate runs as the editor runs it once the values are set.
    /// </summary>
    public static void Planet()
    {
        PlayerLoop.NewScene();
        planet = true;
        new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0, 0, -3);
        GameObject go = new GameObject("Planet");
        GenerateSphere sphere = go.AddComponent<GenerateSphere>();
        // Tesselation is set before OnValidate is sent below, since that call is the one that
        // reads it.
        sphere.Tesselation = 16;
        sphere.Material = new Material(Shader.Find("Standard"));
        go.AddComponent<Elevation>();
        // Sent before any frame, so OnValidate runs ahead of Awake and Start.
        PlayerLoop.Send(sphere, "OnValidate");
    }

    /// <summary>
    /// A child object, with a Text when text is given.
    /// </summary>
    private static GameObject Child(GameObject parent, string name, string text = null)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        // An empty string still adds a Text, which Print shows as "path: " with nothing after it.
        if(text != null)
            go.AddComponent<Text>().text = text;
        return go;
    }

    /// <summary>
    /// Listeners are added in the order given; with none, the button does nothing when clicked.
    /// </summary>
    private static GameObject Button(GameObject parent, string name, params UnityEngine.Events.UnityAction[] onClick)
    {
        GameObject go = Child(parent, name);
        Button button = go.AddComponent<Button>();
        foreach(UnityEngine.Events.UnityAction action in onClick)
            button.onClick.AddListener(action);
        return go;
    }
}
