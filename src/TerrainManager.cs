using UnityEngine;

using System;

/// <summary>
/// Singleton holding the map's layers as render textures with CPU copies, the terrain chunks that
/// show them, and the building done with the mouse during the game.
/// </summary>
public class TerrainManager : MonoBehaviour
{
    public static TerrainManager Instance;

    // 1024 gives reduction bins of 256, 64 and 16; it must stay divisible by 4^4.
    public const int dim = 1024;

    /// <summary>
    /// Fractal noise: Oct octaves, the first of amplitude Amp and Freq cycles across the map, each
    /// next one's amplitude times Pers and frequency times Lac.
    /// </summary>
    [Serializable]
    public class TerrainGen
    {
        public float Amp;
        public float Freq;
        public float Pers;
        public float Lac;
        public int Oct;
    }

    public TerrainGen TerrainSettings;

    public Material Material;

    private const int BrushRadius = 8;
    private const float MetersPerUnit = 10;

    // rock, soil, lava and ice in r, g, b, a
    private RenderTexture terrain;
    // water in r, plant in a
    private RenderTexture water;
    private Color[] terrainData = new Color[dim * dim];
    private Color[] waterData = new Color[dim * dim];
    private Texture2D upload;

    private Vector4 mouseState;

    void Awake()
    {
        if(Instance == null)
            Instance = this;
        else
            throw new ApplicationException("Expected singleton: " + GetType());
    }

    void Start()
    {
        terrain = new RenderTexture(dim, dim, 0, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear);
        water = new RenderTexture(dim, dim, 0, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.Linear);
        upload = new Texture2D(dim, dim, TextureFormat.RGBAFloat, false);

        foreach(GameObject chunk in GenerateMesh.Generate("Terrain", dim, 128))
        {
            chunk.transform.SetParent(transform);
            chunk.GetComponent<MeshRenderer>().material = Material;
        }
        Material.SetTexture("_Terrain", terrain);
        Material.SetTexture("_Water", water);
    }

    private void Upload(Color[] data, RenderTexture target)
    {
        upload.SetPixels(data);
        upload.Apply();
        Graphics.Blit(upload, target);
    }

    /// <summary>
    /// Rock from TerrainSettings; soil, lava and ice are emptied.
    /// </summary>
    public void GenerateTerrain()
    {
        TerrainGen s = TerrainSettings;
        for(int y = 0; y < dim; ++y)
        {
            for(int x = 0; x < dim; ++x)
            {
                float rock = 0;
                float amp = s.Amp;
                float freq = s.Freq;
                for(int o = 0; o < s.Oct; ++o)
                {
                    rock += amp * Mathf.PerlinNoise(x * freq / dim, y * freq / dim);
                    amp *= s.Pers;
                    freq *= s.Lac;
                }
                terrainData[x + y * dim] = new Color(rock, 0, 0, 0);
            }
        }
        Upload(terrainData, terrain);
    }

    /// <summary>
    /// A round starts with no water and no plants.
    /// </summary>
    public void InitScenario()
    {
        Array.Clear(waterData);
        Upload(waterData, water);
    }

    public void InitSandbox()
    {
        InitScenario();
    }

    public void ClearTerrain()
    {
        Array.Clear(terrainData);
        Array.Clear(waterData);
        Upload(terrainData, terrain);
        Upload(waterData, water);
    }

    public float ElevationToMeters(float elevation)
    {
        return elevation * MetersPerUnit;
    }

    /// <summary>
    /// The standard atmosphere: 15 C at sea level, 6.5 C colder per 1000 m.
    /// </summary>
    public static float MetersToTemperature(float meters)
    {
        return 15 - 6.5f * meters / 1000;
    }

    void Update()
    {
        if(Master.Instance.CurrentState != Master.State.GAME || Master.Instance.paused)
            return;

        mouseState = new Vector4(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height, 0, 0);
        int cx = (int)(mouseState.x * dim);
        int cy = (int)((1 - mouseState.y) * dim);
        if(Input.GetMouseButton(0) && cx >= 0 && cx < dim && cy >= 0 && cy < dim)
            Build(cx, cy);

        ObjectiveManager.Instance.GatherStats(terrain, water, mouseState);
    }

    /// <summary>
    /// One frame of building on the brush around texel (cx, cy): each texel gets the fill rate of
    /// the selected layer while the allotment covers it, or gives up to PlantHarvest of plant.
    /// </summary>
    private void Build(int cx, int cy)
    {
        InputEventManager ev = InputEventManager.Instance;
        InputEventManager.Selection s = ev.Selected;
        bool harvest = s == InputEventManager.Selection.HARVEST;
        // ROCK to ICE are terrain channels 0 to 3; WATER is water's r, PLANT and HARVEST its a.
        bool onWater = s >= InputEventManager.Selection.WATER;
        Color[] data = onWater ? waterData : terrainData;
        int channel = onWater ? (s == InputEventManager.Selection.WATER ? 0 : 3) : (int)s;
        float rate = ev.SelectedFillRate();
        float total = 0;

        for(int y = cy - BrushRadius; y <= cy + BrushRadius; ++y)
        {
            for(int x = cx - BrushRadius; x <= cx + BrushRadius; ++x)
            {
                if(x < 0 || x >= dim || y < 0 || y >= dim)
                    continue;

                int i = x + y * dim;
                if(harvest)
                {
                    float taken = Mathf.Min(rate, data[i].a);
                    data[i].a -= taken;
                    total += taken;
                }
                else if(total + rate <= ev.SelectedAmount())
                {
                    data[i][channel] += rate;
                    total += rate;
                }
            }
        }

        if(harvest)
            ev.IncAmount(s, total);
        else
            ev.DecAmount(s, total);
        Upload(data, onWater ? water : terrain);
    }
}
