/*
 * Tracks the player's goals and feeds the in-game resource panel. The scenario and sandbox entry
 * points configure TerrainManager and InputEventManager and rebuild Objectives. GatherStats
 * shrinks the terrain and water render textures on the GPU through three reusable textures to
 * per-channel totals, and samples the texel under the cursor. Each frame in GAME, Update shows
 * these values, marks objectives met by the latest totals, and moves Master to POSTGAME once all
 * are complete. Start must run before any Gather call.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

[Serializable]
public class Objective
{
    /// <summary>
    /// COUNT is not a real item; GenerateObjective uses it as the exclusive upper bound when
    /// picking a random one.
    /// </summary>
    public enum Item
    {
        ROCK,
        SOIL, 
        LAVA, 
        ICE, 
        WATER,
        PLANT,
        HARVEST,
        COUNT
    };

    /// <summary>
    /// COUNT bounds the random pick, and TestObjective returns false for it.
    /// </summary>
    public enum Op
    {
        GREATER,
        LESS,
        COUNT
    };

    public Item item;
    public Op op;
    public float value;
    /// <summary>
    /// Set by TestObjectives once the test passes and never cleared, so reaching a target once is
    /// enough.
    /// </summary>
    public bool completed;
};

public class ObjectiveManager : MonoBehaviour
{
    public static ObjectiveManager Instance;

    public GameObject ObjectiveHUD;

    public Objective[] Objectives;

    public GameObject TaskList;
    public GameObject Resources;

    private Material Accumulate4xMaterial;
    private Material Min4xMaterial;
    private Material Max4xMaterial;

    // 4x accumulate bins
    private RenderTexture[] AccumulateTexture = new RenderTexture[3];

    private int acc_dim; // minimum dimension of 4x accumulation passes

    /// <summary>
    /// Summed channels written by GatherStats and read by Update and TestObjective. Terrain x, y, z
    /// and w are rock, soil, lava and ice; water x is water and water w is plant.
    /// </summary>
    private Vector4 terrainTotal;
    private Vector4 waterTotal;

    /// <summary>
    /// Texels under the cursor from the last in-range GatherStats call; they keep their old values
    /// while the cursor is outside the terrain.
    /// </summary>
    private Vector4 terrainCursor;
    private Vector4 waterCursor;

    void Awake()
    {
        if(Instance == null)
            Instance = this;
        else
            throw new ApplicationException("Expected singleton: " + GetType());
    }

    // Use this for initialization
    void Start ()
    {
        Accumulate4xMaterial = new Material(Shader.Find("Hidden/Accumulate4xShader"));
        Min4xMaterial = new Material(Shader.Find("Hidden/Min4xShader"));
        Max4xMaterial = new Material(Shader.Find("Hidden/Max4xShader"));

        // Each texture is a quarter as wide as the one before. With dim 1024 they are 256, 64 and
        // 16 wide, and acc_dim ends at 4, which is the size the last reduction pass writes and
        // reads back.
        acc_dim = TerrainManager.dim / 4;
        for(int i = 0; i < AccumulateTexture.Length; ++i)
        {
            AccumulateTexture[i] = new RenderTexture(acc_dim, acc_dim, 0, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear);
            acc_dim /= 4;
        }
    }

    public void InitScenario()
    {
        // Starts the scenario run at the first entry of Scenarios.
        CurrentScenario = 0;
        SetScenario(CurrentScenario);
    }

    public void ResetScenario()
    {
        SetScenario(CurrentScenario);
    }

    public void InitSandbox()
    {
        TerrainManager terrain = TerrainManager.Instance;
        InputEventManager ev = InputEventManager.Instance;

        terrain.TerrainSettings = new TerrainManager.TerrainGen();
        // Each sandbox gets fresh random noise settings and newly generated terrain.
        terrain.TerrainSettings.Amp = UnityEngine.Random.Range(64f, 128f);
        terrain.TerrainSettings.Freq = UnityEngine.Random.Range(4f, 8f);
        terrain.TerrainSettings.Pers = UnityEngine.Random.Range(0.1f, 0.9f);
        terrain.TerrainSettings.Lac = UnityEngine.Random.Range(0.5f, 2);
        // Int Range excludes its max, so Oct is 4 to 11.
        terrain.TerrainSettings.Oct = UnityEngine.Random.Range(4, 12);
        terrain.GenerateTerrain();

        terrain.InitSandbox();
        // The totals are zeroed, and objectives see these zeros until GatherStats runs again.
        terrainTotal = Vector4.zero;
        waterTotal = Vector4.zero;

        ev.ClearAmounts();
        // Infinite amounts lift every placement limit in the sandbox.
        ev.SetAmount(InputEventManager.Selection.ROCK, float.PositiveInfinity);
        ev.SetAmount(InputEventManager.Selection.SOIL, float.PositiveInfinity);
        ev.SetAmount(InputEventManager.Selection.LAVA, float.PositiveInfinity);
        ev.SetAmount(InputEventManager.Selection.ICE, float.PositiveInfinity);
        ev.SetAmount(InputEventManager.Selection.WATER, float.PositiveInfinity);
        ev.SetAmount(InputEventManager.Selection.PLANT, float.PositiveInfinity);

        Objectives = new Objective[1];
        Objectives[0] = new Objective();
        Objectives[0].item = Objective.Item.ROCK;
        Objectives[0].op = Objective.Op.GREATER;
        // No float is greater than positive infinity, so this objective never completes. A sandbox
        // game only reaches POSTGAME through the key shortcut in ObjectivesComplete.
        Objectives[0].value = float.PositiveInfinity;
    }

    [Serializable]
    public class Scenario
    {
        public TerrainManager.TerrainGen Terrain;
        public float Rock;
        public float Soil;
        public float Lava;
        public float Ice;
        public float Water;
        public float Plant;
        public float HarvestTarget;
        [TextArea(1,9)]
        public string Intro;
    }

    public Scenario[] Scenarios;

    private int CurrentScenario;

    public bool SetNextScenario()
    {
        // At the last scenario this returns false without changing CurrentScenario, and Master
        // then enters ENDGAME.
        if(CurrentScenario == Scenarios.Length - 1)
        {
            return false;
        }

        SetScenario(++CurrentScenario);

        return true;
    }

    private void SetScenario(int index)
    {
        Scenario s = Scenarios[index];

        TerrainManager terrain = TerrainManager.Instance;
        InputEventManager ev = InputEventManager.Instance;

        terrain.TerrainSettings = s.Terrain;
        terrain.GenerateTerrain();

        // The intro appears in the objective dialog that Master pushes for PREGAME.
        Master.Instance.ObjectiveDialog.GetComponentInChildren<Text>().text = s.Intro;

        // terrain
        terrain.InitScenario();
        // As in InitSandbox, objectives test zero totals until the next GatherStats.
        terrainTotal = Vector4.zero;
        waterTotal = Vector4.zero;

        ev.ClearAmounts();
        ev.SetAmount(InputEventManager.Selection.ROCK, s.Rock);
        ev.SetAmount(InputEventManager.Selection.SOIL, s.Soil);
        ev.SetAmount(InputEventManager.Selection.LAVA, s.Lava);
        ev.SetAmount(InputEventManager.Selection.ICE, s.Ice);
        ev.SetAmount(InputEventManager.Selection.WATER, s.Water);
        ev.SetAmount(InputEventManager.Selection.PLANT, s.Plant);

        // Objectives are chosen by index rather than read from the Scenario; only HarvestTarget is
        // taken from it, in cases 0, 3 and 4.
        switch(index)
        {
            case 0:
            Objectives = new Objective[1];
            Objectives[0] = new Objective();
            Objectives[0].item = Objective.Item.SOIL;
            Objectives[0].op = Objective.Op.GREATER;
            Objectives[0].value = s.HarvestTarget;
            break;
            case 1:
            Objectives = new Objective[1];
            Objectives[0] = new Objective();
            Objectives[0].item = Objective.Item.SOIL;
            Objectives[0].op = Objective.Op.GREATER;
            // This scenario uses a fixed soil target and ignores HarvestTarget.
            Objectives[0].value = 100000;
            break;
            case 2:
            // Scenario 2 asks for the soil, water and plant totals each to fall below 1.
            Objectives = new Objective[3];
            for(int i = 0; i < 3; ++i)
            {
                Objectives[i] = new Objective();
                Objectives[i].op = Objective.Op.LESS;
                Objectives[i].value = 1.0f;
            }
            Objectives[0].item = Objective.Item.SOIL;
            Objectives[1].item = Objective.Item.WATER;
            Objectives[2].item = Objective.Item.PLANT;
            break;
            case 3:
            Objectives = new Objective[1];
            Objectives[0] = new Objective();
            Objectives[0].item = Objective.Item.PLANT;
            Objectives[0].op = Objective.Op.GREATER;
            Objectives[0].value = s.HarvestTarget;
            break;
            case 4:
            Objectives = new Objective[1];
            Objectives[0] = new Objective();
            Objectives[0].item = Objective.Item.PLANT;
            Objectives[0].op = Objective.Op.GREATER;
            Objectives[0].value = s.HarvestTarget;
            break;
        }
    }

    private void SetDebug(string key, string subkey, float value)
    {
        Transform trans;
        Transform subTrans;
        Text text;

        // key names a child of Resources and subkey a child of that; if either is missing, Find
        // returns null and the next line throws.
        trans = Resources.transform.Find(key);
        subTrans = trans.Find(subkey);
        text = subTrans.GetComponent<Text>();

        // Shows two decimal places, so 3.14159 displays as 3.14.
        text.text = value.ToString("F2");
    }

    private void SetDebug(string key, string subkey, string value)
    {
        Transform trans;
        Transform subTrans;
        Text text;

        trans = Resources.transform.Find(key);
        subTrans = trans.Find(subkey);
        text = subTrans.GetComponent<Text>();

        text.text = value;
    }

    // Update is called once per frame
    void Update ()
    {
        // Pausing only pushes a menu and leaves the state at GAME, so the readouts and objective
        // checks keep running while paused.
        if(Master.Instance.CurrentState == Master.State.GAME)
        {
            SetDebug("Rock", "Total", terrainTotal.x);
            SetDebug("Soil", "Total", terrainTotal.y);
            SetDebug("Lava", "Total", terrainTotal.z);
            SetDebug("Ice", "Total", terrainTotal.w);
            SetDebug("Water", "Total", waterTotal.x);
            SetDebug("Plant", "Total", waterTotal.w);

            SetDebug("Rock", "Cursor", terrainCursor.x);
            SetDebug("Soil", "Cursor", terrainCursor.y);
            SetDebug("Lava", "Cursor", terrainCursor.z);
            SetDebug("Ice", "Cursor", terrainCursor.w);
            SetDebug("Water", "Cursor", waterCursor.x);
            SetDebug("Plant", "Cursor", waterCursor.w);

            // Elevation is the sum of the four terrain channels under the cursor; for example,
            // rock 10, soil 5, lava 0 and ice 1 give 16. TerrainManager then converts this to
            // meters and a temperature.
            float Elevation = Vector4.Dot(terrainCursor, Vector4.one);
            float Meters = TerrainManager.Instance.ElevationToMeters(Elevation);
            float Temperature = TerrainManager.MetersToTemperature(Meters);
            SetDebug("Elev", "Cursor", Elevation.ToString("F0") + "(" + Meters.ToString("F0") + "m)");
            SetDebug("Temp", "Cursor", Temperature.ToString("F0") + "C");

            // check for completed objectives
            TestObjectives();

            // All task rows are hidden, then the first Objectives.Length rows are filled and
            // shown. TaskList therefore needs at least as many children as there are objectives,
            // or GetChild throws.
            foreach(Transform go in TaskList.transform)
                go.gameObject.SetActive(false);

            for(int i = 0; i < Objectives.Length; ++i)
            {
                Objective obj = Objectives[i];
                Transform go = TaskList.transform.GetChild(i);

                Text text = go.GetComponentInChildren<Text>();
                // Reads like "SOIL GREATER than 100000", using the enum names.
                text.text = obj.item.ToString() + " " + obj.op.ToString() + " than " +obj.value.ToString("F0");
                text.color = obj.completed ? Color.green : Color.red;
                go.gameObject.SetActive(true);
            }

            // complete objective and show completion dialog
            if(Instance.ObjectivesComplete())
            {
                // POSTGAME pushes the completion dialog; once it is closed, Master's Update loads
                // the next scenario.
                Master.Instance.SetState(Master.State.POSTGAME);
            }
        }
    }

    public Vector4 GatherTotal(RenderTexture source)
    {
        // A pooled texture for the last pass, sized acc_dim like the final stage set up in Start,
        // and released once its pixels are copied.
        RenderTexture temp = RenderTexture.GetTemporary(acc_dim, acc_dim, 0, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear);
                        
        // Each Blit writes into a texture a quarter as wide per axis, so a 1024 source passes
        // through 256, 64 and 16 and ends as 4 by 4 in temp.
        Graphics.Blit(source, AccumulateTexture[0], Accumulate4xMaterial);
        Graphics.Blit(AccumulateTexture[0], AccumulateTexture[1], Accumulate4xMaterial);
        Graphics.Blit(AccumulateTexture[1], AccumulateTexture[2], Accumulate4xMaterial);
        Graphics.Blit(AccumulateTexture[2], temp, Accumulate4xMaterial);

        // ReadPixels copies from RenderTexture.active, so temp is made active for the read and the
        // previous target is restored afterwards.
        RenderTexture saveActiveTexture = RenderTexture.active;
        RenderTexture.active = temp;
        Texture2D tx = new Texture2D(acc_dim, acc_dim, TextureFormat.RGBAFloat, false);
        tx.ReadPixels(new Rect(0.0f, 0.0f, acc_dim, acc_dim), 0, 0);
        tx.Apply();
        RenderTexture.active = saveActiveTexture;

        RenderTexture.ReleaseTemporary(temp);

        Color[] pixels = tx.GetPixels();
        // The pixels have already been copied out, so the texture is destroyed here instead of one
        // being left behind on every call.
        Destroy(tx);
        Vector4 sum = Vector4.zero;
        // The few remaining texels are summed on the CPU to give one total per channel.
        foreach(var pixel in pixels)
        {
            sum += (Vector4)pixel;
        }

        return sum;
    }

    public Vector4 GatherMin(RenderTexture source)
    {
        RenderTexture temp = RenderTexture.GetTemporary(acc_dim, acc_dim, 0, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear);
                        
        Graphics.Blit(source, AccumulateTexture[0], Min4xMaterial);
        Graphics.Blit(AccumulateTexture[0], AccumulateTexture[1], Min4xMaterial);
        Graphics.Blit(AccumulateTexture[1], AccumulateTexture[2], Min4xMaterial);
        Graphics.Blit(AccumulateTexture[2], temp, Min4xMaterial);

        RenderTexture saveActiveTexture = RenderTexture.active;
        RenderTexture.active = temp;
        Texture2D tx = new Texture2D(acc_dim, acc_dim, TextureFormat.RGBAFloat, false);
        tx.ReadPixels(new Rect(0.0f, 0.0f, acc_dim, acc_dim), 0, 0);
        tx.Apply();
        RenderTexture.active = saveActiveTexture;

        RenderTexture.ReleaseTemporary(temp);

        Color[] pixels = tx.GetPixels();
        Destroy(tx);
        // Seeded at 512, so a channel's result is never above 512, even if every texel is.
        Vector4 min = new Vector4(512, 512, 512, 512);
        foreach(var pixel in pixels)
        {
            min = Vector4.Min(min, pixel);
        }

        return min;
    }

    public Vector4 GatherMax(RenderTexture source)
    {
        RenderTexture temp = RenderTexture.GetTemporary(acc_dim, acc_dim, 0, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear);
                        
        Graphics.Blit(source, AccumulateTexture[0], Max4xMaterial);
        Graphics.Blit(AccumulateTexture[0], AccumulateTexture[1], Max4xMaterial);
        Graphics.Blit(AccumulateTexture[1], AccumulateTexture[2], Max4xMaterial);
        Graphics.Blit(AccumulateTexture[2], temp, Max4xMaterial);

        RenderTexture saveActiveTexture = RenderTexture.active;
        RenderTexture.active = temp;
        Texture2D tx = new Texture2D(acc_dim, acc_dim, TextureFormat.RGBAFloat, false);
        tx.ReadPixels(new Rect(0.0f, 0.0f, acc_dim, acc_dim), 0, 0);
        tx.Apply();
        RenderTexture.active = saveActiveTexture;

        RenderTexture.ReleaseTemporary(temp);

        Color[] pixels = tx.GetPixels();
        Destroy(tx);
        // Seeded at -512, so a channel's result is never below -512.
        Vector4 max = new Vector4(-512, -512, -512, -512);
        foreach(var pixel in pixels)
        {
            max = Vector4.Max(max, pixel);
        }

        return max;
    }

    public void GatherStats(RenderTexture terrain, RenderTexture water, Vector4 mouseState)
    {
        // These are relatively expensive passes
        terrainTotal = GatherTotal(terrain);
        // Both totals are refreshed on every call, whether or not the cursor is over the terrain.
        waterTotal = GatherTotal(water);

        // mouseState x and y are treated as 0..1 across the terrain, with y flipped to texture
        // rows. With dim 512, x 0.5 and y 0.25 read texel (256, 384). The test rejects positions
        // outside the texture as well as the last column and row.
        if(mouseState.x >= 0 && mouseState.x * TerrainManager.dim < TerrainManager.dim-1 && 
           (1 - mouseState.y) >= 0 && (1 - mouseState.y) * TerrainManager.dim < TerrainManager.dim-1)
        {
            RenderTexture saveActiveTexture = RenderTexture.active;
            RenderTexture.active = terrain;
            Texture2D tex = new Texture2D(1, 1, TextureFormat.RGBAFloat, false);
            tex.ReadPixels(new Rect(mouseState.x * TerrainManager.dim, 
                                    (1 - mouseState.y) * TerrainManager.dim, 
                                    1, 1), 0, 0);
            // Color converts implicitly to Vector4, keeping r, g, b and a as x, y, z and w.
            terrainCursor = tex.GetPixel(0, 0);

            // The same 1x1 texture is reused for the water read and is destroyed afterwards.
            RenderTexture.active = water;
            tex.ReadPixels(new Rect(mouseState.x * TerrainManager.dim, 
                                    (1 - mouseState.y) * TerrainManager.dim, 
                                    1, 1), 0, 0);
            RenderTexture.active = saveActiveTexture;
            waterCursor = tex.GetPixel(0, 0);
            Destroy(tex);
        }
    }

    public void GenerateObjective()
    {
        // Gives 1 to 5 objectives, with float values from 10 to 100.
        int count = UnityEngine.Random.Range(1, 6);
        Objectives = new Objective[count];
        for(int i = 0; i < count; ++i)
        {
            Objectives[i] = new Objective();
            // Range(int, int) excludes the max, so COUNT itself is never chosen.
            Objectives[i].item = (Objective.Item)UnityEngine.Random.Range(0, (int)Objective.Item.COUNT);
            Objectives[i].op = (Objective.Op)UnityEngine.Random.Range(0, (int)Objective.Op.COUNT);
            Objectives[i].value = UnityEngine.Random.Range(10.0f, 100.0f);
        }

        // pretend unlimited available resources
        InputEventManager ev = InputEventManager.Instance;
        // These are set without calling ClearAmounts, and HARVEST is left as it was.
        ev.SetAmount(InputEventManager.Selection.ROCK, 1000000);
        ev.SetAmount(InputEventManager.Selection.SOIL, 1000000);
        ev.SetAmount(InputEventManager.Selection.LAVA, 1000000);
        ev.SetAmount(InputEventManager.Selection.ICE, 1000000);
        ev.SetAmount(InputEventManager.Selection.WATER, 1000000);
        ev.SetAmount(InputEventManager.Selection.PLANT, 1000);
    }

    private bool TestObjective(Objective o)
    {
        // An item with no case, such as COUNT, is tested as 0.
        float test = 0;

        switch(o.item)
        {
            case Objective.Item.ROCK:
            test = terrainTotal.x;
            break;
            case Objective.Item.SOIL:
            test = terrainTotal.y;
            break;
            case Objective.Item.LAVA:
            test = terrainTotal.z;
            break;
            case Objective.Item.ICE:
            test = terrainTotal.w;
            break;
            case Objective.Item.WATER:
            test = waterTotal.x;
            break;
            case Objective.Item.PLANT:
            test = waterTotal.w;
            break;
            case Objective.Item.HARVEST:
            test = InputEventManager.Instance.Amount(InputEventManager.Selection.HARVEST);
            break;
        }

        switch(o.op)
        {
            case Objective.Op.GREATER:
            // The comparisons are strict: a total exactly equal to value does not complete the
            // objective.
            return test > o.value;
            case Objective.Op.LESS:
            return test < o.value;
        }

        // Reached only for Op.COUNT.
        return false;
    }

    private void TestObjectives()
    {
        // This only ever sets completed; a total that later falls back does not undo it.
        for(int i = 0; i < Objectives.Length; ++i)
            if(TestObjective(Objectives[i]))
                Objectives[i].completed = true;
    }

    public bool ObjectivesComplete()
    {
        // Holding both Shift keys and pressing F5 counts every objective as complete at once.
        if(Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.RightShift) && Input.GetKeyDown(KeyCode.F5))
            return true;

        // An empty Objectives array counts as complete.
        for(int i = 0; i < Objectives.Length; ++i)
            if(!Objectives[i].completed)
                return false;

        return true;
    }
}
