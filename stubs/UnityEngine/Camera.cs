// Stand-in for Unity's UnityEngine.Camera (the engine is not here): a camera with projection
// settings and real point conversions (world/screen/viewport); nothing is rendered, so a target
// texture keeps whatever it holds.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A camera: projection settings and coordinate conversions.</summary>
    public class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();

        public Camera()
        {
            cameras.Add(this);
        }

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in cameras)
                {
                    if (c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get { return cameras.FindAll(c => c.isActiveAndEnabled).ToArray(); }
        }

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public RenderTexture targetTexture { get; set; }

        public bool allowHDR { get; set; }

        public bool allowMSAA { get; set; }

        /// <summary>Viewport rectangle, normalised (0..1).</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        private Vector2 TargetSize
        {
            get
            {
                return targetTexture != null
                    ? new Vector2(targetTexture.width, targetTexture.height)
                    : new Vector2(Screen.width, Screen.height);
            }
        }

        /// <summary>Viewport rectangle in pixels.</summary>
        public Rect pixelRect
        {
            get
            {
                Vector2 s = TargetSize;
                Rect r = rect;
                return new Rect(r.x * s.x, r.y * s.y, r.width * s.x, r.height * s.y);
            }
            set
            {
                Vector2 s = TargetSize;
                rect = new Rect(value.x / s.x, value.y / s.y, value.width / s.x, value.height / s.y);
            }
        }

        public int pixelWidth
        {
            get { return (int)pixelRect.width; }
        }

        public int pixelHeight
        {
            get { return (int)pixelRect.height; }
        }

        /// <summary>
        /// Read-only here, it is always the pixel rect's width over its height, or 1 when the
        /// height is 0. Unity also lets code set the aspect until ResetAspect is called.
        /// </summary>
        public float aspect
        {
            get
            {
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
        }

        /// <summary>Half size of the view at distance 1 (perspective) or in world units (orthographic).</summary>
        private Vector2 HalfExtent(float distance)
        {
            float halfHeight = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            Vector3 scale = transform.lossyScale;
            local = Vector3.Scale(local, scale);
            float dist = local.z;
            Vector2 half = HalfExtent(orthographic ? 1f : Mathf.Abs(dist) > 1E-06f ? dist : 1E-06f);
            return new Vector3(local.x / half.x * 0.5f + 0.5f, local.y / half.y * 0.5f + 0.5f, dist);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtent(orthographic ? 1f : position.z);
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Vector3 viewport = ScreenToViewportPoint(pos);
            Vector3 near = ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, nearClipPlane));
            Vector3 far = ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, farClipPlane));
            return new Ray(near, far - near);
        }

        /// <summary>Nothing is drawn: a target texture keeps its pixels.</summary>
        public void Render()
        {
        }

        internal override Object CloneObject()
        {
            Camera copy = (Camera)base.CloneObject();
            cameras.Add(copy);
            return copy;
        }

        internal override void OnDestroyInternal(bool wasAwoken)
        {
            cameras.Remove(this);
        }
    }
}
