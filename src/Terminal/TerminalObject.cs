/*
 * Keeps a single terminal instance placed relative to a screen transform. Spawn destroys any
 * previous terminal and records the screen as the anchor. UpdatePosition runs once on spawn and
 * then every LateUpdate through the follower; it recomputes position, yaw and scale, and destroys
 * the terminal once the anchor is gone.
 */
#nullable enable
using UnityEngine;

namespace AF_TaxTerminal.Terminal;

internal static class TerminalObject
{
    private static GameObject? terminal;
    private static Transform? anchor;

    private const float RotY = 0f;

    private const float Scale = 3f;

    private static readonly Vector3 Offset = new Vector3(-5, -3.2f, -2.1f);

    internal static void Spawn(Transform screen)
    {
        if (terminal != null) Object.Destroy(terminal);
        anchor = screen;
        terminal = TerminalModel.Create();
        terminal.AddComponent<TerminalFollower>();
        UpdatePosition();
        AF_TaxTerminal.Logger.LogInfo($"[Terminal] Spawned at {terminal.transform.position} (screen: {screen.position}, rot: {screen.eulerAngles})");
    }

    internal static void UpdatePosition()
    {
        if (terminal == null) return;
        if (anchor == null) { Object.Destroy(terminal); terminal = null; return; }
        // Only the anchor's horizontal heading is used, so a tilted screen does not tilt the
        // terminal. If the screen's forward points nearly straight up or down, its up vector
        // supplies the heading instead.
        Vector3 forward = Vector3.ProjectOnPlane(anchor.forward, Vector3.up);
        if (forward.sqrMagnitude < 0.001f) forward = Vector3.ProjectOnPlane(anchor.up, Vector3.up);
        Quaternion rot = Quaternion.LookRotation(forward, Vector3.up);
        Vector3 settle = Vector3.up * 0.6f; // モデル原点→底面までのオフセット
        // Offset is applied in the anchor's yaw frame. With heading +Z, the terminal lands 5 units
        // left, 3.2 down and 2.1 behind the anchor, before the 0.6 lift.
        terminal.transform.position = anchor.position + rot * Offset + settle;
        terminal.transform.rotation = rot * Quaternion.Euler(0, RotY, 0);
        terminal.transform.localScale = Vector3.one * Scale;
    }
}
