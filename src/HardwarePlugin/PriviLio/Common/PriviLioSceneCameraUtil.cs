/*
 * Finds a camera in the scene that holds the host's root transform. FindSceneCamera walks that
 * scene's root objects and their children, inactive ones included, and returns the first enabled
 * camera that looks like a main camera, or else the first enabled camera it saw.
 * ResolveSceneCamera falls back to Camera.main when that search finds nothing.
 * ResolveFirstEnabledSceneCamera scans Camera.allCameras instead and falls back to the active
 * scene, then to Camera.main.
 */
using HardwarePlugin.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace HardwarePlugin.PriviLio.Common
{
    /// <summary>
    /// 解析当前场景攝像机。
    /// 优先选取 RootTransform 所在 Scene 下已启用的攝像机。
    /// </summary>
    public static class PriviLioSceneCameraUtil
    {
        public static Camera ResolveSceneCamera(IHardwareSceneHost sceneHost, bool preferNamedMainCamera = true)
        {
            Camera sceneCamera = FindSceneCamera(sceneHost, preferNamedMainCamera);
            // Camera.main is not limited to the host scene, so the fallback can return a camera
            // from another loaded scene.
            return sceneCamera ?? Camera.main;
        }

        public static Camera FindSceneCamera(IHardwareSceneHost sceneHost, bool preferNamedMainCamera = true)
        {
            Scene hostScene = GetHostScene(sceneHost);
            if (!hostScene.IsValid())
            {
                return null;
            }

            GameObject[] roots = hostScene.GetRootGameObjects();
            Camera firstEnabled = null;
            for (int i = 0; i < roots.Length; i++)
            {
                // Passing true also searches inactive objects; only the component's enabled flag
                // filters candidates below.
                Camera[] cameras = roots[i].GetComponentsInChildren<Camera>(true);
                foreach (Camera cam in cameras)
                {
                    if (cam == null || !cam.enabled)
                    {
                        continue;
                    }

                    // With preferNamedMainCamera false, the loop never returns early, so the
                    // result is the first enabled camera in root and hierarchy order.
                    if (preferNamedMainCamera && IsNamedMainCamera(cam))
                    {
                        return cam;
                    }

                    if (firstEnabled == null)
                    {
                        firstEnabled = cam;
                    }
                }
            }

            return firstEnabled;
        }

        public static Camera ResolveFirstEnabledSceneCamera(IHardwareSceneHost sceneHost)
        {
            Scene hostScene = GetHostScene(sceneHost);
            if (!hostScene.IsValid())
            {
                // This fallback exists only here; FindSceneCamera returns null for a missing host
                // instead.
                hostScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
            }

            if (!hostScene.IsValid())
            {
                return Camera.main;
            }

            Camera[] allCameras = Camera.allCameras;
            for (int i = 0; i < allCameras.Length; i++)
            {
                Camera cam = allCameras[i];
                // No main-camera preference applies here; the first match in Camera.allCameras
                // order wins.
                if (cam != null && cam.enabled && cam.gameObject.scene == hostScene)
                {
                    return cam;
                }
            }

            return Camera.main;
        }

        private static Scene GetHostScene(IHardwareSceneHost sceneHost)
        {
            if (sceneHost == null || sceneHost.RootTransform == null)
            {
                // A default Scene is invalid, and callers use that as the no-host signal.
                return default;
            }

            return sceneHost.RootTransform.gameObject.scene;
        }

        private static bool IsNamedMainCamera(Camera camera)
        {
            // Either check alone qualifies: the MainCamera tag under any name, or the name "Main
            // Camera" without the tag.
            return camera.CompareTag("MainCamera") || camera.name == "Main Camera";
        }
    }
}
