using PortalPlane.YAML;
using UnityEngine;

namespace PortalPlane.Core;

/// <summary>
/// Live mode sends the destination portal's camera output into this plane's RenderTexture.
/// Renderer.Update renders the target camera every frame and calls UpdateMode on a timer.
/// </summary>
public class Live : MonoBehaviour
{
    private PortalConfig config = null;
    private ZDOID lastLiveConnectionZDOID = ZDOID.None;
    private float liveUpdateCounter = 0f;
    private MeshRenderer planeRenderer = null;
    private Camera portalCamera = null;
    private TeleportWorld teleportWorld = null;
    private Camera targetCamera;

    public void Initialize(Camera camera, TeleportWorld portal, MeshRenderer renderer, PortalConfig portalConfig)
    {
        portalCamera = camera;
        teleportWorld = portal;
        planeRenderer = renderer;
        config = portalConfig;
    }

    public Camera GetTargetCamera()
    {
        return targetCamera;
    }

    /// <summary>
    /// Runs at most once per LivePortalUpdateRate seconds, which defaults to 1. The player's
    /// distance is checked first, and the destination camera is rebound only when the link target
    /// changes.
    /// </summary>
    public void UpdateMode()
    {
        liveUpdateCounter += Time.deltaTime;
        float liveUpdateRate = config.LivePortalUpdateRate ?? 1f;
        if (liveUpdateCounter < liveUpdateRate)
        {
            return;
        }
        liveUpdateCounter = 0f;

        if (!Player.m_localPlayer)
        {
            return;
        }

        float distance = Vector3.Distance(
            Player.m_localPlayer.transform.position,
            planeRenderer.transform.position
        );

        float maxLiveDistance = config.LivePortalDistance ?? 10f;
        if (distance > maxLiveDistance)
        {
            // Clearing the target stops the per-frame Render in Renderer.Update while the player
            // is out of range. The last link is cleared too, so coming back in range rebinds the
            // camera and the per-frame Render starts again.
            targetCamera = null;
            lastLiveConnectionZDOID = ZDOID.None;
            return;
        }

        // Find target portal
        ZDOID targetZDOID = teleportWorld.m_nview.GetZDO().GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal);
        if (targetZDOID == ZDOID.None)
        {
            planeRenderer.gameObject.SetActive(false);
            targetCamera = null;
            lastLiveConnectionZDOID = ZDOID.None;
            return;
        }

        // Binding happens once per target. The destination camera stays enabled and aimed at this
        // texture until the link changes; then it is switched off, so only the new one draws here.
        if (targetZDOID != lastLiveConnectionZDOID)
        {
            if (targetCamera != null) targetCamera.enabled = false;
            ZDO targetZdo = ZDOMan.instance.GetZDO(targetZDOID);
            if (targetZdo == null)
            {
                planeRenderer.gameObject.SetActive(false);
                targetCamera = null;
                lastLiveConnectionZDOID = ZDOID.None;
                return;
            }

            // Get target portal
            ZNetView targetInstance = ZNetScene.instance.FindInstance(targetZdo);
            // Renderer here is this mod's portal component, not Unity's Renderer. The destination
            // must be instantiated nearby to have one.
            if (targetInstance != null && targetInstance.TryGetComponent(out Renderer targetRenderer))
            {
                // Only a plane whose material already uses a RenderTexture can show the live view.
                // Otherwise the plane stays hidden.
                if (planeRenderer.material.mainTexture is RenderTexture rendererTexture && rendererTexture != null)
                {
                    planeRenderer.gameObject.SetActive(true);

                    // Assign the RenderTexture
                    targetRenderer.portalCamera.enabled = true; // Start rendering target portal
                    targetRenderer.portalCamera.targetTexture = rendererTexture;
                    targetCamera = targetRenderer.portalCamera;
                    // The link is recorded only after a successful bind, so a failed attempt is
                    // retried on the next tick.
                    lastLiveConnectionZDOID = targetZDOID;
                }
                else
                {
                    planeRenderer.gameObject.SetActive(false);
                    targetCamera = null;
                }
            }
            else
            {
                planeRenderer.gameObject.SetActive(false);
                targetCamera = null;
            }
        }
    }
}
