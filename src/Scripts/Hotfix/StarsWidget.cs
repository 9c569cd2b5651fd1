/*
 * Loads a star Spine prefab into a GLoader3D and plays named animations on it. Init loads it once,
 * guarded by _spineLoaded. The play methods and Alpha use _starAnim, which is set only at the end
 * of LoadStarsSpine, so Init must finish before any of them is called. Both star-type mappings
 * accept "1", "2", "3" and "3plus", and any other value, null included, falls back to a default
 * name.
 */
using FairyGUI;
using Spine.Unity;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using UnityEngine;

namespace Scripts.Hotfix
{

public class StarsWidget
{
    private GLoader3D _starsLoader3d;
    private const string StarPrefabPath = "";
    private SkeletonAnimation _starAnim;
    private bool _spineLoaded = false;

    public StarsWidget(GLoader3D loader3d)
    {
        _starsLoader3d = loader3d;
    }

    /// <summary>
    /// The flag is set only after the load finishes, so a failed load leaves it false and a later
    /// call tries again.
    /// </summary>
    public async FSTask Init()
    {
        if (!_spineLoaded)
        {
            await LoadStarsSpine();
            _spineLoaded = true;
        }
        
    }

    private string GetBigStarAnimationName(string starType)
    {
        switch (starType)
        {
            case "1":
                return "1xing";
            case "2":
                return "2xing";
            case "3":
            // "3" and "3plus" share the same big-star animation. The small-star mapping below
            // keeps them apart.
            case "3plus":
                return "3xing";
            default:
                return "daiji";
        }
    }

    private string GetSmallStarAnimationName(string starType)
    {
        switch (starType)
        {
            case "1":
                return "jiesuan2";
            case "2":
                return "jiesuan3";
            case "3":
                return "jiesuan4_1";
            case "3plus":
                return "jiesuan4_2";
            default:
                return "jiesuan1";
        }
    }

    private async FSTask LoadStarsSpine()
    {
        var loader = AssetLoader.StartLoad("prefab/Stars.prefab",null);
        var prefab = await loader.WaitForCompletion() as GameObject;
        var go = GameObject.Instantiate(prefab);
        var cam = StageCamera.main.GetComponent<StageCamera>();
        // Mesh bounds in world units are divided by the camera's units per pixel to get a size in
        // pixels.
        var size = go.GetComponent<MeshRenderer>().bounds.size;
        size /= cam.unitsPerPixel;
        var canvasSize = _starsLoader3d.parent.width;
        // Scales the longer side to the parent's width. For example, a 200x100 mesh in a 400-wide
        // parent gives scale 2, and the size becomes 400x200 before it is divided by the UI
        // content scale factor.
        var scale = canvasSize / Mathf.Max(size.x, size.y);
        size = size * scale / UIContentScaler.scaleFactor;
        var parentScale = GRoot.inst.displayObject.cachedTransform.parent.lossyScale;
        // Dividing by the lossy scale of GRoot's parent cancels that parent's scaling, so the
        // object ends up at the scale worked out above.
        go.transform.localScale = new Vector3(scale / parentScale.x, scale / parentScale.y, 1);
        _starsLoader3d.SetWrapTarget(go, true, (int)size.x, (int)size.y);
        _starAnim = go.GetComponent<SkeletonAnimation>();
    }

    public void PlayBigStarAnimation(string starType)
    {
        var animName = GetBigStarAnimationName(starType);
        // Track 0 with loop off plays the animation once and replaces whatever was on that track.
        _starAnim.AnimationState.SetAnimation(0, animName, false);
    }

    public void PlaySmallStarAnimation(string starType)
    {
        var animName = GetSmallStarAnimationName(starType);
        _starAnim.AnimationState.SetAnimation(0, animName, false);
    }

    public float Alpha
    {
        // Reads and writes the skeleton's alpha, the transparency of the whole star animation.
        get => _starAnim.Skeleton.A;
        set => _starAnim.Skeleton.A = value;
    }

    public void PlayAnimation(string animName, bool loop)
    {
        _starAnim.AnimationState.SetAnimation(0, animName, loop);
    }
}
}
