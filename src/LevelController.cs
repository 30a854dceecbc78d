/*
 * Builds the level when the scene loads. Awake applies the fog, ambient light, lightmap, light
 * probes and shader globals of the WeatherData that matches the current weather type, and toggles
 * night-only objects. It then lays out the road by cloning LevelTile children along +z. Start
 * begins a repeating loop that, on winter daytime levels with fog, drifts the fog density toward
 * random targets.
 */
using UnityEngine;

public class LevelController : MonoBehaviour {
    public AnimationCurve roadCurve;
    public WeatherData[] weatherDatas;
    [System.NonSerialized]
    public float levelLength;
    [System.NonSerialized]
    public WeatherData currentWeatherData;

    private static LevelController _instance;
    
    public static LevelController instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<LevelController>();
            }
            
            return _instance;
        }
    }
    
    private void Awake() {
        _instance = this;

        currentWeatherData = getWeatherForType(ApplicationController.currentWeatherType);
        
        RenderSettings.fogColor = currentWeatherData.fogColor;
        RenderSettings.fogMode = currentWeatherData.fogMode;
        RenderSettings.fogDensity = currentWeatherData.fogDensity;
        RenderSettings.ambientLight = currentWeatherData.ambientColor;
        
        LightmapData[] data = new LightmapData[1];
        data[0] = new LightmapData { lightmapFar = currentWeatherData.lightmapTexture };
        
        LightmapSettings.lightProbes = currentWeatherData.lightprobes;
        LightmapSettings.lightmapsMode = LightmapsMode.Single;
        LightmapSettings.lightmaps = data;
        
        Shader.SetGlobalTexture("_ReflectionTex", currentWeatherData.ambientReflection);
        Shader.SetGlobalTexture("_TrafficReflectionTex", currentWeatherData.trafficReflection);

        // Any weather other than Day turns on the light shader flags and, below, the halo and glow
        // objects.
        Shader.SetGlobalFloat("_Lights", ApplicationController.currentWeatherType != WeatherType.Day ? 1 : 0);
        Shader.SetGlobalFloat("_TrafficLights", ApplicationController.currentWeatherType != WeatherType.Day ? 1 : 0);
        
        foreach (WeatherData wd in weatherDatas) {
            wd.skyLight.gameObject.SetActive(wd.weatherType == currentWeatherData.weatherType);
        }

        // Matches children by name, inactive ones included.
        foreach (Transform tr in transform.GetComponentsInChildren(typeof(Transform), true)) {
            if (tr.name.Contains("halo") || tr.name.Contains("glow")) {
                tr.gameObject.SetActive(ApplicationController.currentWeatherType != WeatherType.Day );
            }
        }

        // Locomotives are detached before prepareTiles clones the tiles, so a locomotive nested
        // inside a tile is not copied with it.
        foreach (LocomotiveController go in transform.GetComponentsInChildren(typeof(LocomotiveController), true)) {
            go.transform.SetParent(null);
        }

        prepareTiles();
        
        gameObject.isStatic = true;
    }

    private void Start() {
        changeFogDensity();
    }

    private void changeFogDensity() {
        StartCoroutine(changeFogDensityCoroutine());
    }

    /// <summary>
    /// Drifting happens only on winter daytime levels with fog enabled. The target is the weather's
    /// base density plus up to 0.05, reached at 0.0001 to 0.005 units per second; for example, base
    /// 0.01, target 0.035 and speed 0.002 take 12.5 s. Targets always start from the base, so the
    /// density wanders instead of climbing. Every run, drifting or not, schedules the next run 3 to
    /// 10 s later.
    /// </summary>
    private System.Collections.IEnumerator changeFogDensityCoroutine() {
        if (ApplicationController.currentLevelType == LevelType.Winter && ApplicationController.currentWeatherType == WeatherType.Day && RenderSettings.fog) {
            var newDensity = currentWeatherData.fogDensity + Random.Range(0.0f, 0.05f);
            var changingSpeed = Random.Range(0.0001f, 0.005f);
            while (Mathf.Abs(RenderSettings.fogDensity - newDensity) > 0.0001f) {
                RenderSettings.fogDensity = Mathf.MoveTowards(RenderSettings.fogDensity, newDensity, Time.deltaTime * changingSpeed);
                yield return new WaitForEndOfFrame();
            }
        }
        
        Invoke("changeFogDensity", Random.Range(3f, 10f));
    }

    /// <summary>
    /// Walks a chain of tile templates. nextTileTypes holds indices into the getTiles array, and
    /// each template's currentNextTileId steps through that list on successive visits. On its first
    /// visit a template is itself moved into place as one segment, and repeat clones follow it.
    /// </summary>
    private void prepareTiles() {
        LevelTile[] tiles = getTiles();
        
        // Mid road creation
        bool needRepeatTiles = false;
        int nextTileId = 0;
        float pos = 0;
        
        // An extra clone of tile 0 sits just behind the origin and ends at z 0.
        GameObject startTile = Instantiate(tiles[0].gameObject) as GameObject;
        startTile.isStatic = true;
        startTile.name = tiles[0].name;
        startTile.transform.SetParent(transform, true);
        startTile.transform.position = new Vector3(0, 0, -tiles[0].tileLength);
        
        // Example: tile 0 (length 10, repeat 2, next {1}) and tile 1 (length 10, repeat 0, next
        // {0}). Pass one places tile 0 at 0 with clones at 10 and 20, then tile 1 at 30, so
        // levelLength is 40. Pass two adds tile-0 clones at 40 and 50, and because tile 0's list
        // is used up, the walk stops.
        while (true) {
            int repeatTile = 0;
            
            LevelTile tile = tiles[nextTileId];
            if (tile.currentNextTileId == 0) {
                tile.transform.position = new Vector3(0, 0, pos);
                pos += tile.tileLength;
            } else if (tile.repeat == 0) {
                repeatTile = 1; // repeat a road tile one more time 
            }

            if (nextTileId == 0 && needRepeatTiles) {
                // The cap is written into the template, so it limits the closing run of tile 0 on
                // the second pass.
                if (tile.repeat > 10) {
                    tile.repeat = 10;
                }
            }

            for (int rep = 0; rep < tile.repeat + repeatTile; rep++) {
                GameObject go = Instantiate(tile.gameObject) as GameObject;
                go.isStatic = true;
                go.name = tile.name;
                go.transform.SetParent(transform, true);
                go.transform.position = new Vector3(0, 0, pos);
                pos += tile.tileLength;
            }

            if (tile.currentNextTileId < tile.nextTileTypes.Length) {
                nextTileId = tile.nextTileTypes[tile.currentNextTileId];
                tile.currentNextTileId++;
            } else if (nextTileId != 0) {
                nextTileId = tile.nextTileTypes[0];
                tile.currentNextTileId = 1;
            }

            if (nextTileId != 0) continue;
            if (!needRepeatTiles) {
                needRepeatTiles = true;
                levelLength = pos;
                continue;
            }

            break;
        }
    }
    
    #region Pro

    public LevelTile[] getTiles() {
        return GetComponentsInChildren<LevelTile>();
    }
    
    /// <summary>
    /// Returns the first match, or weatherDatas[0] if none matches; an empty array throws.
    /// </summary>
    public WeatherData getWeatherForType(WeatherType type) {
        foreach (WeatherData wd in weatherDatas) {
            if (wd.weatherType == type) {
                return wd;
            }
        }
        
        return weatherDatas[0];
    }
    
    #endregion
}
