/*
 * Integration tests that build the game scene through Host, send it text commands such as "click",
 * "mouse", "down", "up", "frames" and "cancel", and check the screen dump it returns. Each line of
 * that dump reads "path: value", and some lines end with a colour tag such as #FF0000. Most tests
 * start at the main menu through Play. They then mix commands with direct calls on singletons such
 * as ObjectiveManager.Instance and TerrainManager.Instance. The tests run one at a time because
 * they all share those static instances and the one scene Host builds.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game scene that the host builds, with the host's commands, and reads its screen.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Key chord sent after closing each objective dialog; the flow test expects the completion
    /// dialog to appear straight after it.
    /// </summary>
    private const string F5 = "keys LeftShift RightShift F5";

    /// <summary>
    /// Runs the commands in a new game scene, from the main menu, and returns the last screen.
    /// </summary>
    private static string Play(params string[] commands)
    {
        // Building the scene and running one frame shows the title screen.
        Host.Game();
        PlayerLoop.Frame();
        // The leading "cancel" moves from the title to the main menu, as the flow test checks, so
        // every Play caller starts there.
        return Run(new[] { "cancel" }.Concat(commands).ToArray());
    }

    private static string Run(params string[] commands)
    {
        // Stays null when no commands are given; otherwise only the screen after the last command
        // is kept.
        string screen = null;
        foreach(string command in commands)
            screen = Host.Run(command);
        return screen;
    }

    private static string Value(string screen, string path)
    {
        // For the line "Canvas/BuildMenu/Soil/Amount: 5000", Substring skips the path and ": " and
        // yields "5000"; a path with no matching line gives null, which tests use to assert that a
        // task is absent.
        return screen.Split('\n').FirstOrDefault(l => l.StartsWith(path + ": "))?.Substring(path.Length + 2);
    }

    [Fact]
    public void FlowRunsFromTitleThroughEveryScenarioToTheEndAndBack()
    {
        Host.Game();
        PlayerLoop.Frame();
        Assert.Contains("Title/Begin", Host.Screen());
        Assert.Contains("MainMenu/Scenario", Host.Run("cancel"));
        Assert.Contains("ObjectiveDialog/OK", Host.Run("click Scenario"));
        Assert.Contains("HUD/Pause", Host.Run("click OK"));
        Assert.Contains("PauseMenu/Resume", Host.Run("cancel"));
        Assert.DoesNotContain("PauseMenu", Host.Run("click Resume"));
        Host.Run("click Pause");
        Assert.Contains("HUD/Pause", Host.Run("click Restart"));
        Host.Run("cancel");
        Assert.Contains("MainMenu/Scenario", Host.Run("click Main Menu"));
        Host.Run("click Scenario");
        // Five scenarios in a row: the first four end on the next scenario's objective dialog, and
        // the fifth on the endgame dialog.
        for(int i = 0; i < 5; ++i)
        {
            Host.Run("click OK");
            Assert.Contains("CompletionDialog/Next", Host.Run(F5));
            Assert.Contains(i < 4 ? "ObjectiveDialog/OK" : "EndgameDialog/Title", Host.Run("click Next"));
        }
        Assert.Contains("Title/Begin", Host.Run("click Title"));
        // Leaves the title for the main menu, where Exit is.
        Host.Run("cancel");
        Assert.Contains("quit", Host.Run("click Exit"));
    }

    [Fact]
    public void IntroSlideshowEndsOnStart()
    {
        Host.Game();
        PlayerLoop.Frame();
        // Begin shows only the first slide; two presses of Continue reach Slide3, and a third
        // press leaves the intro.
        string screen = Host.Run("click Begin");
        Assert.Contains("Slide1: ", screen);
        Assert.DoesNotContain("Slide2", screen);
        Host.Run("click Continue");
        Assert.Contains("Slide3: ", Host.Run("click Continue"));
        screen = Host.Run("click Continue");
        Assert.DoesNotContain("Intro", screen);
        // After the intro the title offers Start in place of Begin.
        Assert.Contains("Title/Start", screen);
        Assert.Contains("MainMenu/Scenario", Host.Run("click Start"));
    }

    [Fact]
    public void ScenarioShowsIntroAllotmentsAndObjectivesAndRestartsClean()
    {
        string screen = Play("click Scenario");
        Assert.Equal(ObjectiveManager.Instance.Scenarios[0].Intro, Value(screen, "Canvas/ObjectiveDialog"));
        Assert.Equal("5000", Value(screen, "Canvas/BuildMenu/Soil/Amount"));
        Assert.Equal("0", Value(screen, "Canvas/BuildMenu/Rock/Amount"));
        // The task text carries #FF0000 while the soil target of 1000 is unmet.
        Assert.Equal("SOIL GREATER than 1000 #FF0000", Value(Host.Run("click OK"), "Canvas/HUD/TaskList/Task1"));
        // Builds soil, opens the pause menu with cancel and restarts; the restart must reset the
        // allotment to 5000, zero the soil layer and leave a single task.
        screen = Run("click Soil", "mouse 512 384", "down", "up", "cancel", "click Restart", "frames 1");
        Assert.Equal("5000", Value(screen, "Canvas/BuildMenu/Soil/Amount"));
        Assert.Equal("0.00", Value(screen, "Canvas/HUD/Resources/Soil/Total"));
        Assert.Null(Value(screen, "Canvas/HUD/TaskList/Task2"));
    }

    [Fact]
    public void SandboxHasInfiniteAllotmentsAndNeverCompletes()
    {
        // Three frames of holding the button with lava selected put down 867.00 units, and the
        // allotment stays Infinity.
        string screen = Play("click Sandbox", "click OK", "click Lava", "mouse 100 100", "down", "frames 3");
        Assert.Equal("Infinity", Value(screen, "Canvas/BuildMenu/Lava/Amount"));
        Assert.Equal("867.00", Value(screen, "Canvas/HUD/Resources/Lava/Total"));
        // A target of Infinity can never be exceeded, so the HUD stays up and no completion dialog
        // appears.
        Assert.Equal("ROCK GREATER than Infinity #FF0000", Value(screen, "Canvas/HUD/TaskList/Task1"));
        Assert.Contains("HUD/Pause", screen);
    }

    [Fact]
    public void HudReadsOutTheCursorAndCompletesTheObjective()
    {
        string screen = Play("click Scenario", "click OK", "click Soil", "mouse 512 384", "down", "up");
        // One press and release puts down 289 units of soil in total, with 1.00 under the cursor.
        Assert.Equal("289.00", Value(screen, "Canvas/HUD/Resources/Soil/Total"));
        Assert.Equal("1.00", Value(screen, "Canvas/HUD/Resources/Soil/Cursor"));
        float rock = float.Parse(Value(screen, "Canvas/HUD/Resources/Rock/Cursor"));
        // The elevation cell shows rock plus the one soil unit, both raw and in metres.
        float meters = TerrainManager.Instance.ElevationToMeters(rock + 1);
        Assert.Equal($"{rock + 1:F0}({meters:F0}m)", Value(screen, "Canvas/HUD/Resources/Elev/Cursor"));
        // The temperature falls 6.5 degrees per kilometre from 15, so 2000 m would read "2C".
        Assert.Equal($"{15 - meters * 0.0065f:F0}C", Value(screen, "Canvas/HUD/Resources/Temp/Cursor"));
        Assert.Contains("#FF0000", Value(screen, "Canvas/HUD/TaskList/Task1"));

        // Holding for three more frames passes the 1000 target, and the first task turns green.
        Assert.Contains("CompletionDialog", Run("down", "frames 3"));
        Assert.Equal(Color.green, Master.Instance.HUD.transform.Find("TaskList").GetChild(0).GetComponent<Text>().color);
    }

    [Fact]
    public void ReductionsGiveSumMinAndMaxOfEachChannel()
    {
        // Play is called only so that the singletons exist.
        Play();
        // Every texel has a red value of 0.5; two texels carry the extremes of the other channels.
        Color[] pixels = Enumerable.Repeat(new Color(0.5f, 0, 0, 0), TerrainManager.dim * TerrainManager.dim).ToArray();
        pixels[10 + 20 * TerrainManager.dim] = new Color(0.5f, 5, -3, 0);
        pixels[1000 + 999 * TerrainManager.dim] = new Color(0.5f, 0, 7, 2);
        Texture2D source = new Texture2D(TerrainManager.dim, TerrainManager.dim, TextureFormat.RGBAFloat, false);
        source.SetPixels(pixels);
        RenderTexture texture = new RenderTexture(TerrainManager.dim, TerrainManager.dim, 0, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear);
        // Source and target are the same size, so the nearest-texel copy is texel for texel.
        Graphics.Blit(source, texture);

        // Red sums to 0.5 * 1024 * 1024 = 524288; green to 5; blue to -3 + 7 = 4; alpha to 2.
        Assert.Equal(new Vector4(524288, 5, 4, 2), ObjectiveManager.Instance.GatherTotal(texture));
        // All other texels are 0 in green, blue and alpha, so those zeros bound the minimums and
        // maximums along with the two set texels.
        Assert.Equal(new Vector4(0.5f, 0, -3, 0), ObjectiveManager.Instance.GatherMin(texture));
        Assert.Equal(new Vector4(0.5f, 5, 7, 2), ObjectiveManager.Instance.GatherMax(texture));
    }

    [Fact]
    public void GenerateObjectivePicksObjectivesInRangeAndLargeAllotments()
    {
        Play();
        ObjectiveManager.Instance.GenerateObjective();
        Objective[] objectives = ObjectiveManager.Instance.Objectives;
        // Each objective is checked for a valid item and op and a value from 10 to 100.
        Assert.InRange(objectives.Length, 1, 5);
        Assert.All(objectives, o => Assert.True(o.item < Objective.Item.COUNT && o.op < Objective.Op.COUNT && o.value >= 10 && o.value <= 100));
        string screen = Host.Screen();
        // Generated objectives come with allotments of 1000000 water and 1000 plants.
        Assert.Equal("1000000", Value(screen, "Canvas/BuildMenu/Water/Amount"));
        Assert.Equal("1000", Value(screen, "Canvas/BuildMenu/Plant/Amount"));
    }

    [Fact]
    public void SelectingAMaterialHighlightsItsButtonAlone()
    {
        string[] buttons = Play("click Ice").Split('\n').Where(l => l.StartsWith("Canvas/BuildMenu/") && l.Contains("[button]")).ToArray();
        // All seven build menu buttons are listed; only Ice lacks the grey #808080 tag.
        Assert.Equal(7, buttons.Length);
        Assert.Equal(new[] { "Canvas/BuildMenu/Ice: [button]" }, buttons.Where(b => !b.EndsWith("#808080")));
    }

    [Fact]
    public void BuildingSpendsTheAllotmentAndStopsWhenItIsSpentOrPaused()
    {
        Play("click Scenario", "click OK", "click Soil", "mouse 512 384");
        // The allotment is set to 300; the first press spends 289, which leaves 11.
        InputEventManager.Instance.SetAmount(InputEventManager.Selection.SOIL, 300);
        string screen = Host.Run("down");
        Assert.Equal("11", Value(screen, "Canvas/BuildMenu/Soil/Amount"));
        // Three more frames spend only the remaining 11, so the soil total is exactly 300.
        screen = Run("frames 3", "up");
        Assert.Equal("0", Value(screen, "Canvas/BuildMenu/Soil/Amount"));
        Assert.Equal("300.00", Value(screen, "Canvas/HUD/Resources/Soil/Total"));

        InputEventManager.Instance.SetAmount(InputEventManager.Selection.SOIL, 300);
        // While paused, pressing and releasing spends nothing and adds no soil.
        screen = Run("click Pause", "down", "up", "click Resume");
        Assert.Equal("300", Value(screen, "Canvas/BuildMenu/Soil/Amount"));
        Assert.Equal("300.00", Value(screen, "Canvas/HUD/Resources/Soil/Total"));
    }

    [Fact]
    public void HarvestTakesPlantsAndCountsThem()
    {
        Play("click Scenario");
        // The test expects the scenario reached after three calls to offer Plant and Harvest.
        ObjectiveManager.Instance.SetNextScenario();
        ObjectiveManager.Instance.SetNextScenario();
        ObjectiveManager.Instance.SetNextScenario();
        // Plants placed on the press (3000 - 289 = 2711 left) are taken back by selecting Harvest
        // before release, so the harvest count is 289 and the plant layer reads 0.00.
        string screen = Run("click OK", "click Plant", "mouse 512 384", "down", "click Harvest", "up", "frames 1");
        Assert.Equal("289", Value(screen, "Canvas/BuildMenu/Harvest/Amount"));
        Assert.Equal("2711", Value(screen, "Canvas/BuildMenu/Plant/Amount"));
        Assert.Equal("0.00", Value(screen, "Canvas/HUD/Resources/Plant/Total"));
        // A harvest target of 100 is already passed by 289, so one frame completes it.
        ObjectiveManager.Instance.Objectives = new[] { new Objective { item = Objective.Item.HARVEST, op = Objective.Op.GREATER, value = 100 } };
        Assert.Contains("CompletionDialog", Host.Run("frames 1"));
    }

    [Fact]
    public void GenerateTerrainGivesRockAloneAndClearTerrainEmptiesBothLayers()
    {
        string screen = Play("click Scenario", "click OK", "click Water", "mouse 512 384", "frames 1");
        // At the start only the rock layer holds anything.
        Assert.NotEqual("0.00", Value(screen, "Canvas/HUD/Resources/Rock/Total"));
        foreach(string layer in new[] { "Soil", "Lava", "Ice", "Water", "Plant" })
            Assert.Equal("0.00", Value(screen, "Canvas/HUD/Resources/" + layer + "/Total"));

        InputEventManager.Instance.SetAmount(InputEventManager.Selection.WATER, 100);
        // An allotment of 100 caps the water placed at 100.00.
        Assert.Equal("100.00", Value(Run("down", "up", "frames 1"), "Canvas/HUD/Resources/Water/Total"));
        // After ClearTerrain, two frames are enough for the HUD to show both rock and water at
        // zero.
        TerrainManager.Instance.ClearTerrain();
        screen = Host.Run("frames 2");
        Assert.Equal("0.00", Value(screen, "Canvas/HUD/Resources/Rock/Total"));
        Assert.Equal("0.00", Value(screen, "Canvas/HUD/Resources/Water/Total"));
    }

    [Fact]
    public void TerrainChunksTileTheMapInOffsetRows()
    {
        Play();
        Transform chunks = TerrainManager.Instance.transform;
        // 64 chunks form an 8 by 8 grid; "Terrain 1,2" is child 1 + 2 * 8 = 17 and shares
        // TerrainManager's material.
        Assert.Equal(64, chunks.childCount);
        Mesh mesh = chunks.Find("Terrain 1,2").GetComponent<MeshFilter>().mesh;
        Assert.Same(TerrainManager.Instance.Material, chunks.GetChild(1 + 2 * 8).GetComponent<MeshRenderer>().material);
        // 129 by 129 vertices give 128 by 128 quads of two triangles each.
        Assert.Equal(129 * 129, mesh.vertices.Length);
        Assert.Equal(128 * 128 * 6, mesh.triangles.Length);
        // Chunk 1,2 starts at x 128 and z 256, so each chunk spans 128 units.
        Assert.Equal(new Vector3(128, 0, 256), mesh.vertices[0]);
        Assert.Equal(new Vector3(129, 0, 256), mesh.vertices[1]);
        // Row 1 is shifted half a unit (vertex 130 sits at x 129.5), but its last vertex stays at
        // 256 rather than 256.5, so the chunk edge stays straight.
        Assert.Equal(new Vector3(129.5f, 0, 257), mesh.vertices[129 + 1]);
        Assert.Equal(new Vector3(256, 0, 257), mesh.vertices[129 + 128]);
    }
}
