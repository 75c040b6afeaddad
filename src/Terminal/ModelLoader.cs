/*
 * Reads embedded assembly resources and turns them into Unity assets. PNG bytes become a texture,
 * and a subset of Wavefront OBJ text becomes a mesh with one submesh per material. The caller
 * passes a material name list that LoadMesh fills in first-seen order, so entry i of that list
 * names submesh i. When a resource is absent, ReadResource logs an error and both loaders return
 * null. Loaded assets are marked DontUnloadUnusedAsset.
 */
#nullable enable
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace AF_TaxTerminal.Terminal;

// .obj/.png 形式でバンドルされたモデルの読み込み。
// usemtl ごとにサブメッシュを分け、マテリアル名の順と一致させる。
internal static class ModelLoader
{
    internal static Texture2D? LoadTexture(string name)
    {
        byte[]? bytes = ReadResource(name);
        if (bytes == null) return null;
        // The 2x2 size is only initial, because LoadImage resizes the texture to the decoded
        // image.
        Texture2D tex = new Texture2D(2, 2) { name = name };
        ImageConversion.LoadImage(tex, bytes);
        tex.hideFlags = HideFlags.DontUnloadUnusedAsset;
        return tex;
    }

    internal static Mesh? LoadMesh(string name, List<string> materialNames)
    {
        byte[]? bytes = ReadResource(name);
        if (bytes == null) return null;

        // The src lists hold OBJ data as read. pos, nrm and uv hold the output vertices, one per
        // distinct face-corner string.
        List<Vector3> srcPos = new(), srcNrm = new();
        List<Vector2> srcUv = new();
        List<Vector3> pos = new(), nrm = new();
        List<Vector2> uv = new();
        Dictionary<string, int> cache = new();

        // Maps an OBJ corner string to an output vertex index, creating the vertex only the first
        // time that exact string appears. OBJ indices are 1-based, so "3/1/2" takes position 2, uv
        // 0 and normal 1 from the source lists. A missing uv falls back to zero and a missing
        // normal falls back to up.
        int GetVertex(string key)
        {
            if (cache.TryGetValue(key, out int i)) return i;
            string[] p = key.Split('/');
            pos.Add(srcPos[int.Parse(p[0]) - 1]);
            uv.Add(p.Length > 1 && p[1].Length > 0 ? srcUv[int.Parse(p[1]) - 1] : Vector2.zero);
            nrm.Add(p.Length > 2 && p[2].Length > 0 ? srcNrm[int.Parse(p[2]) - 1] : Vector3.up);
            cache[key] = pos.Count - 1;
            return pos.Count - 1;
        }

        List<List<int>> tris = new();
        List<int>? cur = null;
        using var reader = new StringReader(Encoding.UTF8.GetString(bytes));
        string? line;
        while ((line = reader.ReadLine()) != null)
        {
            string[] t = line.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            if (t.Length == 0) continue;
            switch (t[0])
            {
                case "v":
                    // X is negated to mirror OBJ coordinates into Unity's left-handed space, and
                    // normals get the same flip on the next case.
                    srcPos.Add(new Vector3(-ParseFloat(t[1]), ParseFloat(t[2]), ParseFloat(t[3])));
                    break;
                case "vn":
                    srcNrm.Add(new Vector3(-ParseFloat(t[1]), ParseFloat(t[2]), ParseFloat(t[3])));
                    break;
                case "vt":
                    srcUv.Add(new Vector2(ParseFloat(t[1]), ParseFloat(t[2])));
                    break;
                case "usemtl":
                    int idx = materialNames.IndexOf(t[1]);
                    // A material seen for the first time gets a new triangle list appended in step
                    // with its name. A repeated usemtl switches back to that material's existing
                    // list.
                    if (idx < 0) { materialNames.Add(t[1]); tris.Add(new List<int>()); idx = tris.Count - 1; }
                    cur = tris[idx];
                    break;
                case "f":
                    // Faces that come before any usemtl go into an extra submesh named "Default".
                    if (cur == null) { materialNames.Add("Default"); cur = new List<int>(); tris.Add(cur); }
                    int[] v = new int[t.Length - 1];
                    for (int i = 1; i < t.Length; i++) v[i - 1] = GetVertex(t[i]);
                    // Fans the polygon from its first corner, so a quad a,b,c,d gives triangles
                    // (a,c,b) and (a,d,c). The reversed winding offsets the mirrored X axis, so
                    // faces keep their outward side.
                    for (int i = 1; i < v.Length - 1; i++) { cur.Add(v[0]); cur.Add(v[i + 1]); cur.Add(v[i]); }
                    break;
            }
        }

        Mesh mesh = new Mesh { name = name, hideFlags = HideFlags.DontUnloadUnusedAsset };
        // Above 65535 vertices, 16-bit indices cannot address every vertex, so the mesh switches
        // to 32-bit indices.
        if (pos.Count > ushort.MaxValue) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        mesh.SetVertices(pos);
        mesh.SetUVs(0, uv);
        mesh.SetNormals(nrm);
        mesh.subMeshCount = tris.Count;
        for (int i = 0; i < tris.Count; i++) mesh.SetTriangles(tris[i], i);
        mesh.RecalculateBounds();
        AF_TaxTerminal.Logger.LogInfo($"[Model] Loaded {name} (vertices: {pos.Count}, submeshes: {tris.Count})");
        return mesh;
    }

    private static byte[]? ReadResource(string name)
    {
        using Stream? stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
        if (stream == null) { AF_TaxTerminal.Logger.LogError("[Model] Resource not found: " + name); return null; }
        using MemoryStream ms = new MemoryStream();
        stream.CopyTo(ms);
        return ms.ToArray();
    }

    private static float ParseFloat(string s) => float.Parse(s, CultureInfo.InvariantCulture);
}
