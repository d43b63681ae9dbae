/*
 * Builds a 6x6 labyrinth of 7 m cells in front of an origin, turned by a yaw angle. The
 * constructor starts with every wall standing. A seeded depth-first search from the door cell
 * (3,0) then removes one wall per newly visited cell, so all 36 cells are linked by exactly one
 * path. Finally it opens the door in the outer edge. Distances runs a BFS over the open walls from
 * the door cell. Build removes earlier objects, then places six green lights and the standing
 * walls. Built is static, so building or clearing any Maze removes the objects of every other one.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using RagnarokValheim.UI;

namespace RagnarokValheim.Core;

// Labirinto: grade 6x6 de células de 7 m, gerado por busca em profundidade a partir da porta,
// com paredes de pedra vanilla e luzes verdes.
public class Maze
{
    /// <summary>
    /// The door cell (3,0) is fixed, so N must stay at least 4. With N = 6, column 3 is just right
    /// of centre.
    /// </summary>
    public const int N = 6;
    public const float Cell = 7f;
    /// <summary>
    /// Origin is the middle of the door edge. Column i spreads sideways around it and row j runs
    /// forward from it.
    /// </summary>
    public Vector3 Origin;
    public Vector3 Right, Fwd;
    public bool[,] HWall = new bool[N, N + 1];  // (i,j) separando (i,j-1) e (i,j)
    public bool[,] VWall = new bool[N + 1, N];  // (i,j) separando (i-1,j) e (i,j)
    private static readonly List<GameObject> Built = new();

    public Maze(Vector3 origin, float yaw, int seed)
    {
        Origin = origin;
        var rot = Quaternion.Euler(0f, yaw, 0f);
        Fwd = rot * Vector3.forward;
        Right = rot * Vector3.right;
        // Both arrays include the outer border. Carving only removes inner walls, and the border
        // stays closed except at the door.
        for (int i = 0; i < N; i++) for (int j = 0; j <= N; j++) HWall[i, j] = true;
        for (int i = 0; i <= N; i++) for (int j = 0; j < N; j++) VWall[i, j] = true;
        // Busca em profundidade a partir da célula (3,0), junto à porta.
        var rand = new System.Random(seed);
        var visited = new bool[N, N];
        var stack = new Stack<int[]>();
        stack.Push(new[] { 3, 0 });
        visited[3, 0] = true;
        while (stack.Count > 0)
        {
            int[] c = stack.Peek();
            var opts = new List<int[]>();
            if (c[0] > 0 && !visited[c[0] - 1, c[1]]) opts.Add(new[] { c[0] - 1, c[1] });
            if (c[0] < N - 1 && !visited[c[0] + 1, c[1]]) opts.Add(new[] { c[0] + 1, c[1] });
            if (c[1] > 0 && !visited[c[0], c[1] - 1]) opts.Add(new[] { c[0], c[1] - 1 });
            if (c[1] < N - 1 && !visited[c[0], c[1] + 1]) opts.Add(new[] { c[0], c[1] + 1 });
            if (opts.Count == 0) { stack.Pop(); continue; }
            int[] nx = opts[rand.Next(opts.Count)];
            // A step in i clears the VWall at the larger column, a step in j the HWall at the
            // larger row. Example: from (3,0) to (2,0) clears VWall[3,0], the wall between columns
            // 2 and 3.
            if (nx[0] != c[0]) VWall[Mathf.Max(nx[0], c[0]), c[1]] = false;
            else HWall[c[0], Mathf.Max(nx[1], c[1])] = false;
            visited[nx[0], nx[1]] = true;
            stack.Push(nx);
        }
        // HWall[3,0] is the j = 0 outer edge of the door cell. Distances never crosses it, because
        // it checks j > 0.
        HWall[3, 0] = false;  // porta de entrada e de saída
    }

    /// <summary>
    /// Example: i = 0 gives (0 - 3 + 0.5) * 7 = -17.5 m sideways and i = 5 gives +17.5 m. j = 0
    /// gives 3.5 m forward.
    /// </summary>
    public Vector3 CellCenter(int i, int j) => Origin + Right * ((i - N / 2.0f + 0.5f) * Cell) + Fwd * ((j + 0.5f) * Cell);
    public Vector3 Center => Origin + Fwd * (N / 2f * Cell);
    /// <summary>
    /// 6 * 7 / 2 * 1.5 = 31.5 m, which is half the maze width times 1.5.
    /// </summary>
    public float Radius => N * Cell / 2f * 1.5f;

    // Distância (BFS) de cada célula até (3,0), a célula da porta.
    public int[,] Distances()
    {
        var d = new int[N, N];
        for (int i = 0; i < N; i++) for (int j = 0; j < N; j++) d[i, j] = -1;
        var q = new Queue<int[]>();
        q.Enqueue(new[] { 3, 0 });
        // -1 marks an unreached cell. Every cell is carved into the tree, so all cells end with a
        // distance.
        d[3, 0] = 0;
        while (q.Count > 0)
        {
            int[] c = q.Dequeue();
            int i = c[0], j = c[1], dd = d[i, j];
            if (i > 0 && !VWall[i, j] && d[i - 1, j] < 0) { d[i - 1, j] = dd + 1; q.Enqueue(new[] { i - 1, j }); }
            if (i < N - 1 && !VWall[i + 1, j] && d[i + 1, j] < 0) { d[i + 1, j] = dd + 1; q.Enqueue(new[] { i + 1, j }); }
            if (j > 0 && !HWall[i, j] && d[i, j - 1] < 0) { d[i, j - 1] = dd + 1; q.Enqueue(new[] { i, j - 1 }); }
            if (j < N - 1 && !HWall[i, j + 1] && d[i, j + 1] < 0) { d[i, j + 1] = dd + 1; q.Enqueue(new[] { i, j + 1 }); }
        }
        return d;
    }

    public void Build()
    {
        Clear();
        // The fixed seed 186 puts the lights in the same cells in every maze. Two lights can share
        // a cell.
        var rnd = new System.Random(186);
        for (int k = 0; k < 6; k++)
        {
            var go = new GameObject("RO_MazeGlow");
            go.transform.position = CellCenter(rnd.Next(N), rnd.Next(N)) + Vector3.up * 0.8f;
            if (ZoneSystem.instance != null && ZoneSystem.instance.GetGroundHeight(go.transform.position, out float gh))
                go.transform.position = new Vector3(go.transform.position.x, gh + 0.8f, go.transform.position.z);
            Light l = go.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = new Color(0.40f, 1.00f, 0.30f);
            l.range = 7f;
            l.intensity = 1.6f;
            l.shadows = LightShadows.None;
            Built.Add(go);
        }
        // Material das paredes: o da primeira peça de pedra vanilla encontrada.
        Material mat = null;
        // The material is only used by the cube fallback in Wall. The stone-piece path ignores it.
        if (ZNetScene.instance != null)
        {
            foreach (string n in new[] { "stone_wall_4x2", "stone_wall_2x1", "stone_floor_2x2" })
            {
                GameObject pf = ZNetScene.instance.GetPrefab(n);
                var mr = pf != null ? pf.GetComponentInChildren<MeshRenderer>(true) : null;
                if (mr != null && mr.sharedMaterial != null) { mat = mr.sharedMaterial; break; }
            }
        }
        for (int i = 0; i < N; i++)
            for (int j = 0; j <= N; j++)
                if (HWall[i, j]) Wall(Origin + Right * ((i - N / 2.0f + 0.5f) * Cell) + Fwd * (j * Cell), Right, mat);
        for (int i = 0; i <= N; i++)
            for (int j = 0; j < N; j++)
                if (VWall[i, j]) Wall(Origin + Right * ((i - N / 2.0f) * Cell) + Fwd * ((j + 0.5f) * Cell), Fwd, mat);
    }

    // Parede de uma célula: duas colunas de peças de pedra vanilla em cópia local; sem o prefab, um cubo.
    private static void Wall(Vector3 center, Vector3 along, Material mat)
    {
        if (ZNetScene.instance != null && ZNetScene.instance.GetPrefab("stone_wall_4x2") != null)
        {
            // Turns the piece to face across the wall's length.
            var rot = Quaternion.LookRotation(Vector3.Cross(along, Vector3.up));
            for (int side = -1; side <= 1; side += 2)
            {
                // Two columns sit ±Cell/4 = ±1.75 m from the wall centre. Each is sunk 0.3 m below
                // the ground found there.
                Vector3 pos = center + along * (side * (Cell / 4));
                if (ZoneSystem.instance != null && ZoneSystem.instance.GetGroundHeight(pos, out float gh))
                    pos.y = gh - 0.3f;
                // Two rows stacked 2 m apart. A null copy is skipped and not tracked.
                for (int h = 0; h < 2; h++)
                {
                    GameObject go = DungeonSystem.LocalCopy("stone_wall_4x2", pos + Vector3.up * (2f * h), rot);
                    if (go != null) Built.Add(go);
                }
            }
            return;
        }
        if (ZoneSystem.instance != null && ZoneSystem.instance.GetGroundHeight(center, out float g))
            center.y = g;
        var w = GameObject.CreatePrimitive(PrimitiveType.Cube);
        w.name = "RO_MazeWall";
        w.transform.position = center + Vector3.up * 1.5f;
        w.transform.rotation = Quaternion.LookRotation(Vector3.Cross(along, Vector3.up));
        // The cube is 7.8 m long, 5 m tall and 0.8 m thick. Its centre is 1.5 m above the ground,
        // so it spans from 1 m below the ground to 4 m above it.
        w.transform.localScale = new Vector3(Cell + 0.8f, 5f, 0.8f);
        // NameToLayer returns -1 for an unknown name. The cube then keeps its default layer.
        int sl = LayerMask.NameToLayer("static_solid");
        if (sl >= 0) w.layer = sl;
        if (mat != null) w.GetComponent<MeshRenderer>().sharedMaterial = mat;
        Built.Add(w);
    }

    public static void Clear()
    {
        foreach (GameObject go in Built)
            if (go != null) UnityEngine.Object.Destroy(go);
        Built.Clear();
    }
}
