using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Prepares the screen for an official screenshot: effects that shine or fade are switched
    /// off before the shot and put back after it.
    /// </summary>
    public class OfficialProxy : VeryProxy
    {
        /// <summary>A shining graphic switched off for the shot.</summary>
        public class GraphicsShineComponents
        {
            public Behaviour component;
            public bool wasEnabled;
        }

        /// <summary>A display object whose alpha was changed for the shot.</summary>
        public class CanvasGroupComponents
        {
            public GObject canvasGroup;
            public float alpha;
        }

        /// <summary>The shining graphics of the screen (registered by the views that own them).</summary>
        public readonly List<Behaviour> ShineComponents = new List<Behaviour>();

        /// <summary>
        /// Switches off every registered shining graphic, noting each in
        /// <paramref name="disableComponents"/> so that <see cref="PostShareOfficial"/> can put it back.
        /// </summary>
        public void PreShareOfficial(List<GraphicsShineComponents> disableComponents, List<CanvasGroupComponents> disableCanvasGroup)
        {
            foreach (var component in ShineComponents)
            {
                if (component == null)
                {
                    continue;
                }
                disableComponents.Add(new GraphicsShineComponents { component = component, wasEnabled = component.enabled });
                component.enabled = false;
            }
        }

        /// <summary>Puts back what <see cref="PreShareOfficial"/> changed and empties both lists.</summary>
        public void PostShareOfficial(ref List<GraphicsShineComponents> disableComponents, ref List<CanvasGroupComponents> disableCanvasGroup)
        {
            foreach (var item in disableComponents)
            {
                if (item.component != null)
                {
                    item.component.enabled = item.wasEnabled;
                }
            }
            foreach (var item in disableCanvasGroup)
            {
                if (item.canvasGroup != null)
                {
                    item.canvasGroup.alpha = item.alpha;
                }
            }
            disableComponents.Clear();
            disableCanvasGroup.Clear();
        }
    }
}
