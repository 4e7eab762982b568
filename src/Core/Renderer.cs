/*
 * Each portal gets one of these components. It finds the portal's View plane and that plane's
 * Camera child, hides both, and registers itself in the shared ActivePortals list. After SetConfig
 * and then InitializeModes, it adds Image and/or Live components and drives them: Image from
 * FixedUpdate and LateUpdate, Live from Update. The static queries search the registered portals
 * for the one nearest the local player within its live distance and return where that portal's
 * linked partner is.
 */
using System.Collections.Generic;
using PortalPlane.YAML;
using UnityEngine;
using UnityEngine.Rendering;

namespace PortalPlane.Core;

public class Renderer : MonoBehaviour
{
    public Camera portalCamera = null;
    private MeshRenderer planeRenderer = null;
    private TeleportWorld teleportWorld = null;
    private PortalConfig config;
    private Image imageMode;
    private Live liveMode;
    /// <summary>
    /// Shared by every portal. An entry is added in Awake only when the network view is valid and
    /// removed in OnDestroy, so the static queries see live, registered portals only.
    /// </summary>
    public static List<Renderer> ActivePortals = new List<Renderer>();

    private void Awake()
    {
        teleportWorld = GetComponent<TeleportWorld>();

        Transform view = global::Utils.FindChild(transform, "View");
        if (view == null)
        {
            // Any missing piece disables the component before registration, so none of the update
            // methods run and the static queries never see it.
            enabled = false;
            return;
        }

        planeRenderer = view.GetComponent<MeshRenderer>();
        if (planeRenderer == null)
        {
            enabled = false;
            return;
        }

        Transform camera = global::Utils.FindChild(view, "Camera");
        if (camera == null)
        {
            enabled = false;
            return;
        }

        portalCamera = camera.GetComponent<Camera>();
        if (portalCamera == null)
        {
            enabled = false;
            return;
        }

        // The camera is turned off so it draws only on explicit Render calls. The plane stays
        // hidden until a mode turns it on.
        portalCamera.enabled = false;
        planeRenderer.gameObject.SetActive(false);

        if (teleportWorld.m_nview.IsValid())
        {
            ActivePortals.Add(this);
        }
    }

    private void Update()
    {
        // When live mode is active, re-render target every frame to keep its texture fresh.
        if (liveMode != null)
        {
            Camera targetCamera = liveMode.GetTargetCamera();
            if (targetCamera != null)
            {
                // The camera belongs to the linked portal and was pointed at this plane's texture
                // by Live. Rendering it here each frame keeps that texture current.
                targetCamera.Render();
            }
        }

        if (config == null)
        {
            return;
        }

        bool enableImagePortal = config.EnableImagePortal == true;
        bool enableLivePortal = config.EnableLivePortal == true;
        // Image mode takes precedence: Live's UpdateMode runs only when image mode is off and live
        // mode is on. Image mode runs its own checks in its update methods.
        if (!enableImagePortal && !enableLivePortal)
        {
            if(planeRenderer != null && planeRenderer.gameObject.activeSelf)
            {
                planeRenderer.gameObject.SetActive(false);
            }
        }
        else if(!enableImagePortal && enableLivePortal)
        {
            if (liveMode != null)
            {
                liveMode.UpdateMode();
            }
        }
    }
    
    private void FixedUpdate()
    {
        if (imageMode != null)
        {
            imageMode.UpdateFixed();
        }
    }

    private void LateUpdate()
    {
        if (imageMode != null)
        {
            imageMode.UpdateLate();
        }
    }

    private void OnDestroy()
    {
        ActivePortals.Remove(this);
    }

    public void SetConfig(PortalConfig portalConfig)
    {
        config = portalConfig;
    }

    /// <summary>
    /// SetConfig must be called first; otherwise no mode is added.
    /// </summary>
    public void InitializeModes()
    {
        if (config == null)
        {
            return;
        }

        if (config.EnableImagePortal == true)
        {
            imageMode = gameObject.AddComponent<PortalPlane.Core.Image>();
            imageMode.Initialize(portalCamera, teleportWorld, planeRenderer, config);
        }
        if (config.EnableLivePortal == true)
        {
            liveMode = gameObject.AddComponent<Live>();
            liveMode.Initialize(portalCamera, teleportWorld, planeRenderer, config);
        }
    }

    public static Vector2i? GetClosestLoadZone()
    {
        if (!Player.m_localPlayer)
        {
            return null;
        }

        Vector2i? closestZone = null;
        float bestDistance = float.MaxValue;

        // The nearest qualifying portal wins. For example, with portals at 4 m and 8 m that are
        // both within range and linked, the 4 m one is used. If none qualify, null is returned.
        foreach (Renderer r in ActivePortals)
        {
            if (r.config == null)
            {
                continue;
            }

            float distance = Vector3.Distance(
                Player.m_localPlayer.transform.position,
                r.transform.position
            );

            // Portals that have no LivePortalDistance set use 10.
            float maxLiveDistance = r.config.LivePortalDistance ?? 10f;
            if (distance > maxLiveDistance)
            {
                continue;
            }

            // Portals whose partner is not known locally are skipped. This call also requests the
            // partner, so a later query can include it.
            ZDO targetTP = r.GetForceLoadZDO();
            if (targetTP == null)
            {
                continue;
            }

            if (distance < bestDistance)
            {
                bestDistance = distance;
                // The zone is taken from the linked portal's position, not from this portal's
                // position.
                closestZone = ZoneSystem.GetZone(targetTP.m_position);
            }
        }

        return closestZone;
    }

    public static Vector3? GetClosestLoadPosition()
    {
        if (!Player.m_localPlayer)
        {
            return null;
        }

        Vector3? closestPosition = null;
        float bestDistance = float.MaxValue;

        // Same selection as GetClosestLoadZone, but it returns the linked portal's world position.
        foreach (Renderer r in ActivePortals)
        {
            if (r.config == null)
            {
                continue;
            }

            float distance = Vector3.Distance(
                Player.m_localPlayer.transform.position,
                r.transform.position
            );

            float maxLiveDistance = r.config.LivePortalDistance ?? 10f;
            if (distance > maxLiveDistance)
            {
                continue;
            }

            ZDO targetTP = r.GetForceLoadZDO();
            if (targetTP == null)
            {
                continue;
            }

            if (distance < bestDistance)
            {
                bestDistance = distance;
                closestPosition = targetTP.m_position;
            }
        }

        return closestPosition;
    }

    public ZDO GetForceLoadZDO()
    {
        // Reads the link from this portal's own ZDO.
        ZDOID targetZDOID = teleportWorld.m_nview.GetZDO().GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal);
        if (targetZDOID == ZDOID.None)
        {
            return null;
        }

        ZDO targetZDO = ZDOMan.instance.GetZDO(targetZDOID);
        if (targetZDO == null)
        {
            // An unknown partner is requested from ZDOMan and null is returned. Callers retry on a
            // later call once the ZDO has arrived.
            ZDOMan.instance.RequestZDO(targetZDOID);
            return null;
        }

        return targetZDO;
    }
}
