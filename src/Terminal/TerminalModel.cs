/*
 * Creates the terminal game object from the embedded mesh and textures, then animates it. Assets
 * are loaded once into static fields and shared by every instance. Materials are built per
 * instance in the mesh's material-name order, and the screen and lamp materials are kept so Update
 * can blink them. TerminalFollower sets the highlight through SetHighlight.
 */
#nullable enable
using System.Collections.Generic;
using UnityEngine;

namespace AF_TaxTerminal.Terminal;

internal class TerminalModel : MonoBehaviour
{
    private static Mesh? mesh;
    private static Texture2D? bodyTex, screenOn, screenOff;
    private static readonly Color Amber = new Color(1f, 0.55f, 0.1f);
    /// <summary>
    /// Filled by LoadMesh, where entry i names the material of submesh i.
    /// </summary>
    private static readonly List<string> matNames = new();
    private Material? screenMat, lampMat;
    private Light? glowLight;
    private bool highlight;

    internal static GameObject Create()
    {
        LoadAssets();
        GameObject go = new GameObject("AF_TaxTerminal");
        TerminalModel model = go.AddComponent<TerminalModel>();

        // When the mesh is missing, the object is still returned, but it has no renderer, collider
        // or light.
        if (mesh == null) { AF_TaxTerminal.Logger.LogError("[Model] Terminal model is missing"); return go; }

        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        Material[] mats = new Material[matNames.Count];
        // Names other than Body, Screen and Lamp get a plain Standard material.
        for (int i = 0; i < mats.Length; i++) mats[i] = model.CreateMaterial(matNames[i]);
        go.AddComponent<MeshRenderer>().sharedMaterials = mats;
        // The collider matches the mesh bounds, and TerminalFollower uses its center for the
        // look-at test.
        BoxCollider c = go.AddComponent<BoxCollider>();
        c.center = mesh.bounds.center;
        c.size = mesh.bounds.size;

        GameObject lightObj = new GameObject("Glow");
        lightObj.transform.SetParent(go.transform, false);
        lightObj.transform.localPosition = new Vector3(0, 0.2f, 0.3f);
        Light l = lightObj.AddComponent<Light>();
        l.type = LightType.Point;
        l.color = Amber;
        l.range = 1f;
        l.intensity = 0.4f;
        model.glowLight = l;

        return go;
    }

    private void Update()
    {
        // Taking the fractional second gives half a second on and half off, for example on at
        // t=3.2 and off at t=3.7.
        bool on = Time.time % 1f < 0.5f; // 画面と赤ランプは同じ点滅
        if (lampMat != null) lampMat.SetColor("_EmissionColor", on ? Color.red * 2.0f : Color.black);
        if (screenMat != null)
        {
            Texture2D tex = on ? screenOn! : screenOff!;
            screenMat.mainTexture = tex;
            screenMat.SetTexture("_EmissionMap", tex);
            // Looking at the terminal raises the screen emission from 0.7 to 1.2.
            screenMat.SetColor("_EmissionColor", Color.white * (highlight ? 1.2f : 0.7f));
        }
        // The light range follows the object's X scale, so at the spawn scale of 3 it reaches 3
        // units.
        if (glowLight != null) glowLight.range = 1f * transform.lossyScale.x;
    }

    internal void SetHighlight(bool looked) => highlight = looked;

    private Material CreateMaterial(string name)
    {
        Material mat = new Material(Shader.Find("Standard"));
        switch (name)
        {
            case "Body":
                mat.mainTexture = bodyTex;
                mat.SetFloat("_Glossiness", 0.3f);
                break;
            case "Screen":
                mat.mainTexture = screenOn;
                mat.SetFloat("_Glossiness", 0.85f);
                mat.EnableKeyword("_EMISSION");
                mat.SetTexture("_EmissionMap", screenOn);
                mat.SetColor("_EmissionColor", Color.white * 0.9f);
                screenMat = mat;
                break;
            case "Lamp":
                mat.color = new Color(0.6f, 0.05f, 0.03f);
                mat.EnableKeyword("_EMISSION");
                mat.SetColor("_EmissionColor", Color.red * 2.0f);
                lampMat = mat;
                break;
        }
        return mat;
    }

    private static void LoadAssets()
    {
        // A non-null mesh marks the assets as loaded. If the mesh failed to load, every Create
        // reloads all assets.
        if (mesh != null) return;
        bodyTex = ModelLoader.LoadTexture("body_albedo.png");
        screenOn = ModelLoader.LoadTexture("screen_on.png");
        screenOff = ModelLoader.LoadTexture("screen_off.png");
        // 画面の白枠をフチで伸ばさない
        if (screenOn != null) screenOn.wrapMode = TextureWrapMode.Clamp;
        if (screenOff != null) screenOff.wrapMode = TextureWrapMode.Clamp;
        // The list is cleared first, so a reload does not append names onto those from a previous
        // attempt.
        matNames.Clear();
        mesh = ModelLoader.LoadMesh("terminal.obj", matNames);
    }
}
