/*
 * Prepares a portal's child camera and view mesh for image or live display according to its
 * config, then attaches a Renderer component and hands it the config. With an invalid net view it
 * hides the View object and returns false, and a missing child or component also returns false.
 * Picture-only mode copies the main camera but leaves it without a target texture, while live mode
 * points the camera at a new square RenderTexture shown on the view's material.
 */
using PortalPlane.YAML;
using UnityEngine;

namespace PortalPlane.Core
{
	public static class PortalCamera
	{
		public static bool SetupPortalCamera(TeleportWorld portal, PortalConfig config)
		{
			if (!portal.m_nview.IsValid()) 
			{
				var viewTransform = global::Utils.FindChild(portal.transform, "View");
				if (viewTransform != null)
				{
					viewTransform.gameObject.SetActive(false);
					var cameraTransform = global::Utils.FindChild(viewTransform, "Camera");
					if (cameraTransform != null)
						cameraTransform.gameObject.SetActive(false);
				}
				return false;
			}

			var view = global::Utils.FindChild(portal.transform, "View");
			if (view == null)
				return false;

			var meshRenderer = view.GetComponent<MeshRenderer>();
			if (meshRenderer == null)
				return false;

			var camera = global::Utils.FindChild(view, "Camera");
			if (camera == null)
				return false;

			var unityCamera = camera.GetComponent<UnityEngine.Camera>();
			if (unityCamera == null)
				return false;

			bool enablePictureMode = config.EnableImagePortal == true;
			bool enableLiveFeedMode = config.EnableLivePortal == true;

			// Added before the mode checks, so a portal with both modes off still gets a Renderer
			// holding its config, but InitializeModes is never called for it.
			var renderer = portal.gameObject.AddComponent<Renderer>();
            renderer.SetConfig(config);

			if (!enablePictureMode && !enableLiveFeedMode)
				return true;

			if (enablePictureMode && !enableLiveFeedMode)
			{
				var originalRotation = unityCamera.transform.localRotation;
				var originalPosition = unityCamera.transform.localPosition;
				// Camera.CopyFrom also copies the main camera's transform, so the local pose is
				// saved beforehand and restored afterwards.
				unityCamera.CopyFrom(UnityEngine.Camera.main);
				unityCamera.transform.localRotation = originalRotation;
				unityCamera.transform.localPosition = originalPosition;
				unityCamera.targetTexture = null;
				// Disabled so Unity does not render it every frame on its own; it draws only when
				// rendered explicitly.
				unityCamera.enabled = false;
				unityCamera.gameObject.name = $"Camera_Portal_{portal.GetInstanceID()}";

				renderer.InitializeModes();

				return true;
			}

			// Reached whenever live mode is on, even if picture mode is on as well. A null
			// resolution gives a 512x512 texture with a 16-bit depth buffer.
			int resolution = config.LivePortalResolution ?? 512;
			var renderTexture = new RenderTexture(resolution, resolution, 16);
			renderTexture.format = RenderTextureFormat.ARGB32;
			renderTexture.antiAliasing = 2;
			renderTexture.filterMode = FilterMode.Bilinear;
			renderTexture.name = $"RenderTexture_Portal_{portal.GetInstanceID()}";

			var originalRenderRotation = unityCamera.transform.localRotation;
			var originalRenderPosition = unityCamera.transform.localPosition;
			unityCamera.CopyFrom(UnityEngine.Camera.main);
			unityCamera.transform.localRotation = originalRenderRotation;
			unityCamera.transform.localPosition = originalRenderPosition;
			unityCamera.gameObject.name = $"Camera_Portal_{portal.GetInstanceID()}";
			unityCamera.targetTexture = renderTexture;
			unityCamera.cullingMask = ~0;
			unityCamera.useOcclusionCulling = false;
			unityCamera.clearFlags = CameraClearFlags.Skybox;
			unityCamera.enabled = false;
			unityCamera.depthTextureMode = DepthTextureMode.Depth;
			meshRenderer.material.mainTexture = renderTexture;

            renderer.InitializeModes();

            return true;
		}

		private static Mesh CreateCircleMesh(int segments, float radius)
		{
			var mesh = new Mesh();

			// Triangle fan: vertex 0 is the centre and vertices 1..segments lie on the rim, so
			// segments = 4 and radius 1 give rim points (1,0), (0,1), (-1,0), (0,-1) and triangles
			// (0,1,2), (0,2,3), (0,3,4), (0,4,1).
			Vector3[] vertices = new Vector3[segments + 1];
			Vector2[] uvs = new Vector2[segments + 1];
			int[] triangles = new int[segments * 3];

			vertices[0] = Vector3.zero;
			uvs[0] = new Vector2(0.5f, 0.5f);

			float angleStep = Mathf.PI * 2f / segments;

			for (int i = 0; i < segments; i++)
			{
				float angle = i * angleStep;
				float x = Mathf.Cos(angle) * radius;
				float y = Mathf.Sin(angle) * radius;

				vertices[i + 1] = new Vector3(x, y, 0f);
				// Dividing by the diameter maps the rim onto a circle of radius 0.5 around UV
				// (0.5, 0.5); the rim point (1, 0) gets UV (1, 0.5).
				uvs[i + 1] = new Vector2((x / (radius * 2f)) + 0.5f, (y / (radius * 2f)) + 0.5f);
			}

			for (int i = 0; i < segments; i++)
			{
				triangles[i * 3] = 0;
				triangles[i * 3 + 1] = i + 1;
				// The last triangle wraps back to vertex 1 to close the fan.
				triangles[i * 3 + 2] = (i == segments - 1) ? 1 : i + 2;
			}

			mesh.vertices = vertices;
			mesh.uv = uvs;
			mesh.triangles = triangles;
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();

			return mesh;
		}
	}
}
