/*
 * Handles per-frame interaction with the spawned terminal. While the menu is closed and the main
 * camera is within 2 units and aims within 15 degrees of the collider's center, it highlights the
 * model, shows the interact prompt and opens the menu on the interact key. Each LateUpdate it
 * re-places the terminal relative to its anchor.
 */
#nullable enable
using UnityEngine;

namespace AF_TaxTerminal.Terminal;

internal class TerminalFollower : MonoBehaviour
{
    private TerminalModel? model;
    private Collider? box;

    private const float MaxDistance = 2f;
    private const float MaxAngle = 15f;

    private void Start()
    {
        model = GetComponent<TerminalModel>();
        box = GetComponent<Collider>();
    }

    private void Update()
    {
        bool looked = IsLookedAt();
        // Treating the terminal as not looked at while the menu is open also keeps the interact
        // key from opening a second menu on top.
        if (TerminalMenu.IsOpen) looked = false;
        if (model != null) model.SetHighlight(looked);
        if (!looked) return;

        SemiFunc.UIItemInfoText(null,
            SemiFunc.InputDisplayReplaceTags(Texts.Get("Open"), "<u><b>", "</b></u>"));
        if (SemiFunc.InputDown(InputKey.Interact))
        {
            AF_TaxTerminal.Logger.LogInfo("[Terminal] Opened");
            TerminalMenu.Open();
        }
    }

    private void LateUpdate() => TerminalObject.UpdatePosition();

    private bool IsLookedAt()
    {
        Camera cam = Camera.main;
        if (cam == null) return false;
        Vector3 toTerminal = Center() - cam.transform.position;
        if (toTerminal.magnitude > MaxDistance) return false;
        return Vector3.Angle(cam.transform.forward, toTerminal) < MaxAngle;
    }

    private Vector3 Center()
    {
        if (box != null) return box.bounds.center;
        return transform.position;
    }
}
