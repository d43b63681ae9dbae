// Stand-in for the game's world: a plain ring rule for biome and height, zones and global keys, day/night, Game and the player profile.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Heightmap : MonoBehaviour
{
    [Flags]
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }
}

/// <summary>The terrain's collider: a ray hits the ground where it goes below the ground height.</summary>
public class HeightmapCollider : Collider
{
    protected override bool Inside(Vector3 p) => WorldGenerator.instance != null && p.y <= WorldGenerator.instance.GetHeight(p.x, p.z);
}

/// <summary>
/// Biomes in 1000 m rings around the world centre: Meadows, BlackForest, Swamp, Mountain, Plains, Mistlands;
/// from 6000 m to the edge (10000 m) AshLands in the south (z &lt; 0) and DeepNorth in the north; Ocean beyond.
/// The height is the biome's base height (Ocean below the water level) with gentle waves.
/// </summary>
public class WorldGenerator
{
    public static WorldGenerator instance;
    public const float ringWidth = 1000f, worldRadius = 10000f;
    static readonly Heightmap.Biome[] s_rings =
    {
        Heightmap.Biome.Meadows, Heightmap.Biome.BlackForest, Heightmap.Biome.Swamp,
        Heightmap.Biome.Mountain, Heightmap.Biome.Plains, Heightmap.Biome.Mistlands
    };

    public WorldGenerator() => instance = this;

    public Heightmap.Biome GetBiome(Vector3 point) => GetBiome(point.x, point.z);
    public Heightmap.Biome GetBiome(float wx, float wy)
    {
        float r = Mathf.Sqrt(wx * wx + wy * wy);
        if (r >= worldRadius) return Heightmap.Biome.Ocean;
        int ring = (int)(r / ringWidth);
        if (ring < s_rings.Length) return s_rings[ring];
        return wy < 0f ? Heightmap.Biome.AshLands : Heightmap.Biome.DeepNorth;
    }

    public float GetHeight(float wx, float wy)
    {
        float b;
        switch (GetBiome(wx, wy))
        {
            case Heightmap.Biome.Ocean: b = 10f; break;
            case Heightmap.Biome.Swamp: b = 31.5f; break;
            case Heightmap.Biome.Mountain: b = 120f; break;
            case Heightmap.Biome.Mistlands: b = 55f; break;
            case Heightmap.Biome.DeepNorth: b = 70f; break;
            case Heightmap.Biome.AshLands: b = 45f; break;
            case Heightmap.Biome.BlackForest: b = 40f; break;
            default: b = 36f; break;
        }
        return b + Mathf.Sin(wx * 0.05f) * Mathf.Cos(wy * 0.05f);
    }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public float m_waterLevel = 30f;
    public const float zoneSize = 64f;
    public int m_activeArea = 3;
    readonly List<string> m_globalKeys = new List<string>();

    void Awake() => instance = this;

    public float GetGroundHeight(Vector3 p) => WorldGenerator.instance != null ? WorldGenerator.instance.GetHeight(p.x, p.z) : 0f;
    public bool GetGroundHeight(Vector3 p, out float height) { height = GetGroundHeight(p); return WorldGenerator.instance != null; }

    public static Vector2i GetZone(Vector3 p) => new Vector2i(Mathf.FloorToInt((p.x + zoneSize / 2f) / zoneSize), Mathf.FloorToInt((p.z + zoneSize / 2f) / zoneSize));

    /// <summary>Zones within m_activeArea zones of the local player are loaded.</summary>
    public bool IsZoneLoaded(Vector3 point)
    {
        var p = Player.m_localPlayer;
        if (p == null) return false;
        Vector2i a = GetZone(point), b = GetZone(p.transform.position);
        return Math.Abs(a.x - b.x) <= m_activeArea && Math.Abs(a.y - b.y) <= m_activeArea;
    }

    public bool GetGlobalKey(string name) => m_globalKeys.Contains(name);
    public void SetGlobalKey(string name) { if (!m_globalKeys.Contains(name)) m_globalKeys.Add(name); }
    public void RemoveGlobalKey(string name) => m_globalKeys.Remove(name);
    public List<string> GetGlobalKeys() => new List<string>(m_globalKeys);
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    bool m_night;

    void Awake() => instance = this;
    public static bool IsNight() => instance != null && instance.m_night;
    public static bool IsDay() => !IsNight();
    /// <summary>Host: makes it night (true) or day (false).</summary>
    public void SetNight(bool night) => m_night = night;
}

public class PlayerProfile
{
    public string m_playerName = "Jogador";
    long m_playerID = 1001L;
    Vector3? m_customSpawnPoint;

    public string GetName() => m_playerName;
    public long GetPlayerID() => m_playerID;
    public bool HaveCustomSpawnPoint() => m_customSpawnPoint.HasValue;
    public Vector3 GetCustomSpawnPoint() => m_customSpawnPoint ?? Vector3.zero;
    public void SetCustomSpawnPoint(Vector3 point) => m_customSpawnPoint = point;
    public Splatform.PlatformUserID GetPlatformUserID() => new Splatform.PlatformUserID("Local_" + m_playerID);
}

public class Game : MonoBehaviour
{
    public static Game instance;
    PlayerProfile m_playerProfile = new PlayerProfile();

    void Awake() => instance = this;

    // Unity's Start message: runs once, in the world's first frame. The plug-in's postfixes register their RPCs here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { }

    public PlayerProfile GetPlayerProfile() => m_playerProfile;
}
