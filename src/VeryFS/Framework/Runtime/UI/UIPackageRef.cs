using FairyGUI;

namespace VeryFS.Framework.Runtime
{
    /// <summary>A FairyGUI package as the UI module finds it by name.</summary>
    public class UIPackageRef
    {
        public UIPackageRef(string name, UIPackage package)
        {
            this.name = name;
            this.package = package;
        }

        /// <summary>The name it was looked up by.</summary>
        public readonly string name;

        /// <summary>The loaded package (null when no package of that name is loaded).</summary>
        public readonly UIPackage package;
    }
}
