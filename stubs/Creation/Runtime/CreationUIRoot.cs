// Stand-in for the 3D creation engine's 2D stage root (the engine is not here): the FairyGUI
// component that a running project's UI objects are added to.
using FairyGUI;

namespace VeryFS.Creation.Runtime
{
    /// <summary>
    /// The root of a project's 2D stage. Objects are added to it; <see cref="stage"/> has the
    /// design size; quest windows go to <see cref="questRoot"/>; the whole is shown in a viewport.
    /// </summary>
    public class CreationUIRoot : GComponent
    {
        public CreationUIRoot()
        {
            viewport = new GComponent();
            viewport.name = "viewport";
            stage = new GComponent();
            stage.name = "stage";
            stage.SetSize(1920f, 1080f);
            questRoot = new GComponent();
            questRoot.name = "questRoot";
            viewport.AddChild(this);
            AddChild(stage);
            AddChild(questRoot);
        }

        /// <summary>The component that shows the stage (this root's parent).</summary>
        public GComponent viewport { get; }

        /// <summary>The stage area at design size.</summary>
        public GComponent stage { get; }

        /// <summary>Where quest windows go.</summary>
        public GComponent questRoot { get; }

        /// <summary>Shows the stage inside <paramref name="container"/>, filling it.</summary>
        public void SetViewport(GComponent container)
        {
            if (container == null)
            {
                return;
            }
            container.AddChild(viewport);
            viewport.SetSize(container.width, container.height);
        }
    }
}
