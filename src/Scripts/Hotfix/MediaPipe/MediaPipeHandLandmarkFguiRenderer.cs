/*
 * Draws one detected hand as dots joined by bars in a FairyGUI component placed directly above a
 * camera preview loader. The constructor builds a hidden overlay that holds one rectangle graph
 * per connection and one ellipse graph per landmark, inserts it beside the preview and matches its
 * geometry. Render maps the first hand's normalized landmark coordinates into overlay pixels, then
 * moves and rotates these pooled graphs, so no objects are created per frame. SyncToPreview can
 * also be called alone to follow layout changes, Clear hides the overlay, and after Dispose every
 * public method returns at once.
 */
using System;
using FairyGUI;
using UnityEngine;

namespace Scripts.Hotfix.MediaPipe
{
    /// <summary>
    /// Renders detected hand landmarks as a FairyGUI overlay above the camera preview.
    /// </summary>
    public sealed class MediaPipeHandLandmarkFguiRenderer : IDisposable
    {
        private const int LandmarkCount = 21;
        private const float LandmarkDiameter = 8f;
        private const float BoneThickness = 3f;
        private static readonly Color LandmarkColor = new Color32(255, 80, 64, 255);
        private static readonly Color BoneColor = new Color32(0, 255, 128, 230);
        /// <summary>
        /// Each pair holds two indices into the landmark position array, so every Start and End
        /// must be below LandmarkCount; entry order matches the bone graph order, because
        /// UpdateBones uses the same index for both arrays.
        /// </summary>
        private static readonly LandmarkConnection[] Connections =
        {
            new LandmarkConnection(0, 1), new LandmarkConnection(1, 2), new LandmarkConnection(2, 3), new LandmarkConnection(3, 4),
            new LandmarkConnection(0, 5), new LandmarkConnection(5, 6), new LandmarkConnection(6, 7), new LandmarkConnection(7, 8),
            new LandmarkConnection(5, 9), new LandmarkConnection(9, 10), new LandmarkConnection(10, 11), new LandmarkConnection(11, 12),
            new LandmarkConnection(9, 13), new LandmarkConnection(13, 14), new LandmarkConnection(14, 15), new LandmarkConnection(15, 16),
            new LandmarkConnection(13, 17), new LandmarkConnection(17, 18), new LandmarkConnection(18, 19), new LandmarkConnection(19, 20),
            new LandmarkConnection(0, 17)
        };

        private readonly GLoader _previewLoader;
        private readonly GComponent _overlay;
        private readonly GGraph[] _landmarkGraphs = new GGraph[LandmarkCount];
        private readonly GGraph[] _boneGraphs = new GGraph[Connections.Length];
        /// <summary>
        /// Scratch buffer that Render fills before either update pass runs; the bone and dot passes
        /// both read their positions from here.
        /// </summary>
        private readonly Vector2[] _landmarkPositions = new Vector2[LandmarkCount];
        /// <summary>
        /// True only between a successful Render and the next Clear or Dispose; SyncToPreview reads
        /// it so a layout sync never shows stale graphs.
        /// </summary>
        private bool _hasLandmarks;
        private bool _disposed;

        public MediaPipeHandLandmarkFguiRenderer(GLoader previewLoader)
        {
            _previewLoader = previewLoader ?? throw new ArgumentNullException(nameof(previewLoader));
            // The overlay is inserted as a sibling of the preview, so a preview without a parent
            // leaves it nowhere to go.
            if (_previewLoader.parent == null)
            {
                throw new InvalidOperationException("The camera preview GLoader must be attached to a FairyGUI component.");
            }

            _overlay = new GComponent();
            _overlay.name = "mediaPipeHandLandmarks";
            // Not touchable, so the overlay takes no input meant for controls beneath it; it stays
            // hidden until the first valid Render.
            _overlay.touchable = false;
            _overlay.opaque = false;
            _overlay.visible = false;
            // Copies the preview's pivot setup so that the rotation copied in SyncToPreview turns
            // the overlay about the same point as the preview.
            _overlay.SetPivot(_previewLoader.pivotX, _previewLoader.pivotY, _previewLoader.pivotAsAnchor);

            // Bones are added before landmarks, and FairyGUI draws later children on top, so the
            // dots are painted over the bar ends.
            CreateBoneGraphs();
            CreateLandmarkGraphs();
            AttachOverlayAfterPreview();
            SyncToPreview();
        }

        public void SyncToPreview()
        {
            // The isDisposed check covers the overlay being disposed outside this class while this
            // object is still alive.
            if (_disposed || _overlay.isDisposed)
            {
                return;
            }

            // Runs on every sync so the overlay follows the preview if the preview has moved to
            // another parent.
            AttachOverlayAfterPreview();
            _overlay.SetSize(_previewLoader.width, _previewLoader.height);
            // Clipping to the overlay's own bounds hides graphs that land outside the preview,
            // which happens when the cover scaling in Render pushes part of the image past the
            // edges.
            _overlay.rootContainer.clipRect = new Rect(0f, 0f, _overlay.width, _overlay.height);
            _overlay.SetXY(_previewLoader.x, _previewLoader.y);
            _overlay.rotation = _previewLoader.rotation;
            // Only size, position and rotation are copied; scale stays 1 because Render's mapping
            // already works in the overlay's width and height.
            _overlay.scaleX = 1f;
            _overlay.scaleY = 1f;
            _overlay.visible = _hasLandmarks && _previewLoader.visible;
        }

        public void Render(MediaPipeGestureFrameResult result, int imageWidth, int imageHeight)
        {
            if (_disposed)
            {
                return;
            }

            // A missing hand, a short landmark set, an empty image size or a zero-sized preview
            // hides the overlay instead of drawing. HasHands is checked before Hands[0] is read,
            // and only the first hand is ever drawn.
            if (result == null || !result.HasHands || result.Hands[0] == null || !result.Hands[0].Has21Landmarks ||
                imageWidth <= 0 || imageHeight <= 0 || _previewLoader.width <= 0f || _previewLoader.height <= 0f)
            {
                Clear();
                return;
            }

            SyncToPreview();
            Vector3[] landmarks = result.Hands[0].NormalizedLandmarks;
            // Cover fit: the image is scaled by the larger ratio so it fills the overlay, and the
            // excess is split evenly on both sides. For a 300x300 overlay and a 640x480 image,
            // scale = max(0.469, 0.625) = 0.625, the image becomes 400x300, offsetX = -50 and
            // offsetY = 0, so a landmark at x = 0.5 lands at -50 + 200 = 150.
            float scale = Mathf.Max(_overlay.width / imageWidth, _overlay.height / imageHeight);
            float renderedWidth = imageWidth * scale;
            float renderedHeight = imageHeight * scale;
            float offsetX = (_overlay.width - renderedWidth) * 0.5f;
            float offsetY = (_overlay.height - renderedHeight) * 0.5f;

            for (int i = 0; i < LandmarkCount; i++)
            {
                Vector3 landmark = landmarks[i];
                // One NaN or infinite coordinate drops the whole frame and hides the overlay,
                // leaving earlier positions in the buffer; z is never read.
                if (!IsFinite(landmark.x) || !IsFinite(landmark.y))
                {
                    Clear();
                    return;
                }

                _landmarkPositions[i] = new Vector2(
                    offsetX + landmark.x * renderedWidth,
                    offsetY + landmark.y * renderedHeight
                );
            }

            UpdateBones();
            UpdateLandmarks();
            _hasLandmarks = true;
            _overlay.visible = _previewLoader.visible;
        }

        public void Clear()
        {
            if (_disposed)
            {
                return;
            }

            _hasLandmarks = false;
            if (!_overlay.isDisposed)
            {
                _overlay.visible = false;
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _hasLandmarks = false;
            _overlay.Dispose();
        }

        private void CreateBoneGraphs()
        {
            for (int i = 0; i < _boneGraphs.Length; i++)
            {
                var graph = new GGraph();
                graph.name = $"bone{i}";
                graph.touchable = false;
                // The one-unit starting width is replaced by the segment length in UpdateBones;
                // only the thickness set here lasts.
                graph.DrawRect(1f, BoneThickness, 0, BoneColor, BoneColor);
                // Pivot at the left middle, used as anchor, so SetXY puts the start of the bar on
                // the landmark and rotation swings the bar about that point.
                graph.SetPivot(0f, 0.5f, true);
                _overlay.AddChild(graph);
                _boneGraphs[i] = graph;
            }
        }

        private void CreateLandmarkGraphs()
        {
            for (int i = 0; i < _landmarkGraphs.Length; i++)
            {
                var graph = new GGraph();
                graph.name = $"landmark{i}";
                graph.touchable = false;
                graph.DrawEllipse(LandmarkDiameter, LandmarkDiameter, LandmarkColor);
                // A centered anchor makes SetXY put the middle of the dot on the landmark
                // position.
                graph.SetPivot(0.5f, 0.5f, true);
                _overlay.AddChild(graph);
                _landmarkGraphs[i] = graph;
            }
        }

        private void UpdateBones()
        {
            for (int i = 0; i < Connections.Length; i++)
            {
                LandmarkConnection connection = Connections[i];
                Vector2 start = _landmarkPositions[connection.Start];
                Vector2 end = _landmarkPositions[connection.End];
                Vector2 delta = end - start;
                GGraph graph = _boneGraphs[i];
                // Length and angle come from the vector between the two landmarks. For a delta of
                // (30, 40), the bar is 50 long and rotated about 53.13 degrees, so it points at
                // the end landmark.
                graph.SetSize(delta.magnitude, BoneThickness);
                graph.SetXY(start.x, start.y);
                graph.rotation = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
            }
        }

        private void UpdateLandmarks()
        {
            for (int i = 0; i < LandmarkCount; i++)
            {
                Vector2 position = _landmarkPositions[i];
                _landmarkGraphs[i].SetXY(position.x, position.y);
            }
        }

        private void AttachOverlayAfterPreview()
        {
            GComponent parent = _previewLoader.parent;
            // Returns early when the overlay is already under the current parent, so it keeps its
            // slot and is not reinserted every frame. If the preview has no parent, the overlay is
            // left where it is.
            if (parent == null || _overlay.parent == parent)
            {
                return;
            }

            int previewIndex = parent.GetChildIndex(_previewLoader);
            // Index + 1 puts the overlay directly above the preview in drawing order.
            parent.AddChildAt(_overlay, previewIndex + 1);
        }

        private static bool IsFinite(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }

        /// <summary>
        /// Pair of landmark indices for one drawn bar; UpdateBones anchors the bar at Start and
        /// points it toward End.
        /// </summary>
        private readonly struct LandmarkConnection
        {
            public LandmarkConnection(int start, int end)
            {
                Start = start;
                End = end;
            }

            public int Start { get; }
            public int End { get; }
        }
    }
}
