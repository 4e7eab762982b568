/*
 * Each portal captures a fan of snapshots from its camera once it gets linked and stores them
 * through Cache under its own ZDO. It then shows the linked portal's stored set, so each side
 * displays what the other side captured. Renderer calls UpdateFixed from FixedUpdate, which starts
 * the capture coroutine and reloads targetPortalTextures from the cache once per interval.
 * UpdateLate, called from LateUpdate, reads that list and puts the image matching the viewer's
 * horizontal angle on the plane. Initialize must run before either update.
 */
using System.Collections;
using System.Collections.Generic;
using PortalPlane.YAML;
using UnityEngine;

namespace PortalPlane.Core;

public class Image : MonoBehaviour
{
    /// <summary>
    /// Allows one capture per link: it is set when a capture starts and cleared only when the
    /// portal loses its link.
    /// </summary>
    private bool hasStartedImageCapture = false;
    private float imageUpdateCounter = 0f;
    /// <summary>
    /// Null until the first cache load, so UpdateLate keeps the plane hidden until then.
    /// </summary>
    private List<Texture2D> targetPortalTextures;

    private PortalConfig config = null;
    /// <summary>
    /// Compared with the current link so that only a new or changed target starts a capture.
    /// </summary>
    private ZDOID lastConnectionZDOID = ZDOID.None;
    private MeshRenderer planeRenderer = null;
    private Camera portalCamera = null;
    private TeleportWorld teleportWorld = null;
    private RenderTexture captureTexture = null;

    public void Initialize(Camera camera, TeleportWorld portal, MeshRenderer renderer, PortalConfig portalConfig)
    {
        portalCamera = camera;
        teleportWorld = portal;
        planeRenderer = renderer;
        config = portalConfig;
    }

    /// <summary>
    /// Called from FixedUpdate. It starts a capture when the link appears or changes, then reloads
    /// the cached textures once per ImagePortalUpdateInterval seconds of fixed time (default 1).
    /// </summary>
    public void UpdateFixed()
    {
        if (config == null || config.EnableImagePortal != true)
        {
            return;
        }

        ZDOID connectionZdoid = teleportWorld.m_nview.GetZDO().GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal);
        // Without a link both flags reset, so relinking later starts a fresh capture.
        if (connectionZdoid == ZDOID.None)
        {
            hasStartedImageCapture = false;
            lastConnectionZDOID = ZDOID.None;
            return;
        }

        if (!hasStartedImageCapture && connectionZdoid != lastConnectionZDOID)
        {
            hasStartedImageCapture = true;
            lastConnectionZDOID = connectionZdoid;
            StartCoroutine(CaptureSnapshotsRoutine());
        }

        // Accumulates fixed time so the cache lookup below runs once per update interval rather
        // than every physics step.
        imageUpdateCounter += Time.fixedDeltaTime;
        // An unset interval falls back to 1 second, so with a 0.02 s fixed step the reload runs
        // about every 50 steps.
        if (imageUpdateCounter < (config.ImagePortalUpdateInterval ?? 1f))
        {
            return;
        }

        imageUpdateCounter = 0f;

        // The linked ZDO may not be known locally yet. The counter is already reset, so the lookup
        // is retried one interval later.
        ZDO connectionZDO = ZDOMan.instance.GetZDO(connectionZdoid);
        if (connectionZDO == null)
        {
            return;
        }

        // Temporarily enable the camera to load correct chunk
        portalCamera.enabled = true;
        targetPortalTextures = Cache.GetPortalImage(ZNet.m_world, connectionZDO);
        portalCamera.enabled = false;
    }

    public void UpdateLate()
    {
        if (config == null || config.EnableImagePortal != true)
        {
            return;
        }

        // Until the cache has returned at least one image there is nothing to show.
        if (targetPortalTextures is null || targetPortalTextures.Count == 0)
        {
            planeRenderer.gameObject.SetActive(false);
            return;
        }

        if (!Player.m_localPlayer)
        {
            planeRenderer.gameObject.SetActive(false);
            return;
        }

        float distance = Vector3.Distance(
            Player.m_localPlayer.transform.position,
            planeRenderer.transform.position
        );
        float maxImageVisibilityDistance = config.ImagePortalDistance ?? 15f;
        if (distance > maxImageVisibilityDistance)
        {
            planeRenderer.gameObject.SetActive(false);
            return;
        }

        planeRenderer.gameObject.SetActive(true);
        Transform playerTransform = Camera.main.transform;
        Vector3 dirToPlayer = playerTransform.position - planeRenderer.transform.position;
        // The height difference is dropped so that only yaw picks the image and looking up or down
        // changes nothing.
        dirToPlayer.y = 0f;

        Vector3 portalForward = planeRenderer.transform.forward;
        portalForward.y = 0f;

        float maxAngle = config.ImagePortalMaxAngle ?? 60f;
        float angleStep = config.ImagePortalAngleStep ?? 2f;
        float signedAngle = Vector3.SignedAngle(portalForward, dirToPlayer, Vector3.up);
        signedAngle = Mathf.Clamp(signedAngle, -maxAngle, maxAngle);

        // The clamped angle is mapped onto the capture fan. With the defaults of 60 and 2, an
        // angle of -60 gives index 0, 0 gives 30 and 14 gives (14+60)/2 = 37, the same slot the
        // capture loop took at -60 + 37·2 = 14 degrees.
        int imageIndex = Mathf.RoundToInt((signedAngle + maxAngle) / angleStep);
        // Keeps the index in range when the cached set has fewer images than the current angle
        // settings imply.
        imageIndex = Mathf.Clamp(imageIndex, 0, targetPortalTextures.Count - 1);
        Texture2D selectedTexture = targetPortalTextures[imageIndex];
        planeRenderer.material.mainTexture = selectedTexture;
    }

    private IEnumerator CaptureSnapshotsRoutine()
    {
        // Capturing waits until the surrounding area is loaded and then for another 5 real
        // seconds, so the snapshots show loaded terrain.
        while (!ZoneSystem.instance.IsActiveAreaLoaded())
        {
            yield return null;
        }
        yield return new WaitForSecondsRealtime(5f);

        // The link is read again because it may have been removed during the wait.
        ZDOID connectionZDOID = teleportWorld.m_nview.GetZDO().GetConnectionZDOID(ZDOExtraData.ConnectionType.Portal);
        if (connectionZDOID == ZDOID.None) yield break;

        float maxAngle = config.ImagePortalMaxAngle ?? 60f;
        float angleStep = config.ImagePortalAngleStep ?? 2f;
        // One image per step plus one more so both ends are included; the defaults give 120/2 + 1
        // = 61 images.
        int steps = Mathf.RoundToInt(maxAngle * 2f / angleStep) + 1;
        Texture2D[] photos = new Texture2D[steps];

        portalCamera.gameObject.SetActive(true);
        Quaternion originalRotation = portalCamera.transform.rotation;

        int resolution = config.ImagePortalResolution ?? 512;
        // The depth buffer is needed for correct 3D rendering. The temporary texture is released
        // after the loop, or in OnDestroy when the portal goes away during the capture.
        RenderTexture tempRT = captureTexture = RenderTexture.GetTemporary(resolution, resolution, 16);
        // The camera's own target (the live view's texture) is put back after the loop.
        RenderTexture originalTarget = portalCamera.targetTexture;
        portalCamera.targetTexture = tempRT;

        for (int i = 0; i < steps; i++)
        {
            float angle = -maxAngle + i * angleStep;
            // Each shot is yawed relative to the camera's starting rotation, from -maxAngle to
            // +maxAngle.
            portalCamera.transform.rotation = originalRotation * Quaternion.Euler(0f, angle, 0f);
            portalCamera.Render();

            // ReadPixels copies from the active render texture, so the capture target is made
            // active first.
            RenderTexture.active = tempRT;
            Texture2D tex = new (tempRT.width, tempRT.height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0f, 0f, tempRT.width, tempRT.height), 0, 0);
            tex.Apply();
            photos[i] = tex;

            // Waiting three frames between shots spreads the rendering and readback over time
            // instead of doing the whole fan in one frame.
            yield return null;
            yield return null;
            yield return null;
        }

        portalCamera.transform.rotation = originalRotation;
        portalCamera.targetTexture = originalTarget;
        portalCamera.gameObject.SetActive(false);
        RenderTexture.ReleaseTemporary(tempRT);
        captureTexture = null;

        // The set is saved under this portal's own ZDO, which is the key the linked portal uses
        // when it loads it in UpdateFixed.
        yield return Cache.SavePortalImageCompressed(ZNet.m_world, teleportWorld.m_nview.m_zdo, photos);
    }

    private void OnDestroy()
    {
        RenderTexture.ReleaseTemporary(captureTexture);
    }
}
