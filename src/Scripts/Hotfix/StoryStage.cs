/*
 * Builds the display tree used to run a creative project inside a parent component. A root that
 * fills the parent sits at index 0 and holds a black background and a centered view stage sized to
 * the project's design viewport. The shared variable UI root and the global UI container are moved
 * into that stage. The stage is scaled to fit the root, and the global viewport is inserted just
 * above it. Dispose releases the root and the hit tester.
 */
using FairyGUI;
using Hetu.IDE;
using System;
using UnityEngine;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.Runtime;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{

    internal class StoryStage
    {
        public GComponent root { get; private set; } // 作品容器.
        private StageHitTester hitTester;

        /// <summary>
        /// The root's size must be set before the background and the view stage copy it.
        /// </summary>
        public StoryStage(GComponent parent, CreativeProject project)
        {
            GameComponent gameComponent = VeryFS.Creation.Runtime.Object.context.@global.GetComponent<GameComponent>();
            root = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            root.size = parent.size;
            root.AddRelation(root, RelationType.Size); 

            parent.AddChildAt(root, 0); // Ensure that the UI layer is on the top.
          
            this.hitTester = new StageHitTester(root);

            // 创建一个全屏的黑色背景，用于填充作品以外的显示器区域.
            GGraph background = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
            background.size = root.size;
            background.DrawRect(root.width, root.height, 0, Color.black, Color.clear);
            background.AddRelation(root, RelationType.Size);
            root.AddChild(background);

            // 创建一个容器，用于页面的具体布局，并且布局在显示器区域中间的安全区间.
            InitViewComponent();
            GComponent viewStage = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            viewStage.size = project.DesignStageViewport;
            // With a centered pivot, the scale applied in PrepareViewStage shrinks the stage
            // around its middle, so it stays centered.
            viewStage.pivot = Vector2.one * 0.5f;
            root.AddChild(viewStage);

            viewStage.Center();
            viewStage.AddRelation(root, RelationType.Center_Center);
            viewStage.AddRelation(root, RelationType.Middle_Middle);
            RebindMisc(gameComponent.variableUIRoot, viewStage);

            // 重新绑定Core.ui到页面容器.
            GComponent core = VeryFS.Creation.Runtime.Object.context.@global.ui.parent;
            core.pivot = Vector2.right;
            core.size = viewStage.size;
            core.AddRelation(viewStage, RelationType.Size);
            core.xy = Vector2.zero;
            // Index 0 places the global UI container beneath the variable UI root added earlier by
            // RebindMisc.
            viewStage.AddChildAt(core, 0);

            // 将Layer的视野设置为页面的大小, 并将ViewStage添加到Layer上.
            PrepareViewStage(viewStage);
        }

        /// <summary>
        /// Disposes the root first and then the hit tester. Either may be null.
        /// </summary>
        public void Dispose()
        {
            root?.Dispose();
            hitTester?.Dispose();
        }

        private void InitViewComponent()
        {
        }

        /// <summary>
        /// Clears the target's old relations, so from then on it follows only the new parent's
        /// size.
        /// </summary>
        private void RebindMisc(GComponent target, GComponent parent)
        {
            target.size = parent.size;
            parent.AddChild(target);
            target.relations.ClearAll();
            target.AddRelation(parent, RelationType.Size);
        }

        protected virtual void RebindUIRoot(GObject obj)
        {
            obj.size = root.size;
            obj.relations.ClearAll();
            obj.AddRelation(root, RelationType.Size);
        }

        /// <summary>
        /// Fits the stage inside the root while keeping its aspect ratio, by dividing by the larger
        /// overflow ratio. For example, with a 1920x1080 design and a 960x720 root, sx is 2 and sy
        /// is 1.5, so the scale is 0.5 and the stage becomes 960x540, which fits.
        /// </summary>
        private void PrepareViewStage(GComponent spriteStage)
        {
            CreativeProject project = ProjectRunner.Instance.Project as CreativeProject;
            VeryFS.Creation.Runtime.Object.context.@global.ui.stage.size = project.DesignStageViewport;

            // 设置视窗大小,和精灵的缩放.
            var designedViewport = project.DesignStageViewport;
            float sx = designedViewport.x / root.width;
            float sy = designedViewport.y / root.height;
            float max = Mathf.Max(sx, sy);

            spriteStage.scale = Vector2.one * (1.0f / max);
            // Inserting the viewport at the stage's index plus one draws it directly above the
            // stage, and its size then follows the root.
            spriteStage.parent.AddChildAt(VeryFS.Creation.Runtime.Object.context.@global.ui.viewport,
                spriteStage.parent.GetChildIndex(spriteStage) + 1);
            VeryFS.Creation.Runtime.Object.context.@global.ui.viewport.AddRelation(spriteStage.parent, RelationType.Size);
        }
    }
}
