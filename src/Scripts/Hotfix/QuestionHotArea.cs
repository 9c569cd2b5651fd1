/*
 * Models one error region of a find-the-error question as a FairyGUI "HotArea" object created from
 * the "FindError" package. Its State is kept in step with the object's "state" controller page by
 * the virtual Set methods. QuestionErrorDetector tests it with Intersect and moves it from None to
 * Found or Corrected; SetIsTopShow picks the side its bubble shows on.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class QuestionHotArea
    {
        public enum State
        {
            None,
            Found,
            Corrected,
            Remaining
        }

        public readonly GObject gObject;
        public readonly Controller stateCtrl;
        // hotarea id
        public readonly string id;

        // hotarea关联group id，当点中一个错误点的时候，对应group下的所有错误都会显示出来
        public readonly string linkGroupId;

        //  当前错误点所属的material id
        public readonly string materialId;
        public readonly QuestionFindError findError;
        /// <summary>
        /// Changes only through the Set methods, each of which also switches the controller page of
        /// the same name.
        /// </summary>
        public State state {get; private set;}

        public QuestionHotArea(QuestionFindError findError, string id, string linkGroupId, string materialId)
        {
            gObject = UIPackage.CreateObject("FindError", "HotArea");
            stateCtrl = gObject.asCom.GetController("state");
            // Both bubbles are set to "green"; the detector's wrong bubble uses "red".
            gObject.asCom.GetChild("bubble").asCom.GetController("type").SetSelectedPage("green");
            gObject.asCom.GetChild("bubble_b").asCom.GetController("type").SetSelectedPage("green");
            this.id = id;
            this.linkGroupId = linkGroupId;
            this.materialId = materialId;
            this.findError = findError;
            // Every new area starts in State.None, the only state the detector counts as a new
            // find.
            SetNone();
        }

        public void SetIsTopShow()
        {
            var hotareaBubble = gObject.asCom.GetChild("bubble").asCom;
            // Same flip rule as the detector's wrong bubble: index 1 when the area is closer to
            // the top than the bubble's height.
            bool reverse = gObject.position.y < hotareaBubble.height;

            gObject.asCom.GetController("isTop").SetSelectedIndex(reverse ? 1 : 0);
        }

        public bool Intersect(Rect rect)
        {
            var rect_gObject = gObject.LocalToGlobal(new Rect(0, 0, gObject.width, gObject.height));
            // Both rects are in global space; a hit needs the intersection returned by ToolSet to
            // have a non-zero size.
            return ToolSet.Intersection(ref rect, ref rect_gObject).size.sqrMagnitude > 0;
        }

        public virtual void SetNone()
        {
            stateCtrl.SetSelectedPage("none");
            state = State.None;
        }

        public virtual void SetFound()
        {
            stateCtrl.SetSelectedPage("found");
            state = State.Found;
        }

        public virtual void SetCorrected()
        {
            stateCtrl.SetSelectedPage("corrected");
            state = State.Corrected;
        }

        public virtual void SetRemaining()
        {
            stateCtrl.SetSelectedPage("remaining");
            state = State.Remaining;
        }
    }
}
