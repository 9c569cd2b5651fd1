/*
 * Draws a marker from the Exam package inside a parent component and keeps it over a target object
 * on each app update, by converting the target's global origin into the parent's local
 * coordinates. MoveToTarget plays a short stretch animation and slides the marker to a new target,
 * which then becomes the one it follows. Dispose removes the marker and stops the per-frame
 * updates.
 */
using System;
using DG.Tweening;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class TabMark
    {
        GComponent root;
        GObject parent;
        GObject posTarget;
        GObject moveTarget;

        public TabMark(GObject parent)
        {
            root = UIPackage.CreateObject("Exam", "tabmark").asCom;
            this.parent = parent;
            parent.asCom.AddChild(root);
            // The subscription keeps this instance receiving updates until Dispose is called.
            AppModule.onUpdate += OnUpdate;
        }

        private bool isMoveing = false;
        private float moveTime = 0;

        void OnUpdate()
        {
            // posTarget must be set through SetTargetPos before the first update, since it is read
            // here without a check.
            if (!isMoveing)
            {
                var globalPos = posTarget.LocalToGlobal(Vector2.zero);
                var relativePos = parent.GlobalToLocal(globalPos);
                SetXY(relativePos.x, relativePos.y);
            }
            else
            {
                moveTime += Time.deltaTime;

                // The slide waits 0.125s for the stretch, then runs for 0.2s: at moveTime 0.225,
                // lerpT is 0.5 and the marker is halfway. Vector2.Lerp clamps lerpT, so the marker
                // rests on the target until the 0.4s callback.
                if (moveTime >= 0.125f)
                {
                    float t = moveTime - 0.125f;
                    float lerpT = t / 0.2f;
                    // Both ends are recomputed every frame, so the slide tracks targets that are
                    // moving.
                    var start = GetTargetPos();
                    var end = GetMoveTargetPos();
                    var posLerp = Vector2.Lerp(start, end, lerpT);
                    SetXY(posLerp.x, posLerp.y);
                }
                
            }
        }

        void SetXY(float x, float y)
        {
            root.SetXY(x, y);
        }

        public void SetTargetPos(GObject target)
        {
            posTarget = target;
            var globalPos = target.LocalToGlobal(Vector2.zero);
            var relativePos = parent.GlobalToLocal(globalPos);
            SetXY(relativePos.x, relativePos.y);
        }

        public void Dispose()
        {
            root.RemoveFromParent();
            root.Dispose();
            AppModule.onUpdate -= OnUpdate;
        }

        void MoveTo(float toX, float toY, Action callBack)
        {
            isMoveing = true;
            moveTime = 0;

            // Pivoting on the edge away from the target makes the 2.5x horizontal stretch grow
            // toward it.
            if (toX > root.x)
            {
                root.SetPivot(0, 0);
            }
            else
            {
                root.SetPivot(1, 0);
            }

            var seq_0 = DOTween.Sequence();
            var seq_1 = DOTween.Sequence();

            var ship_0 = DOTween.To(() => root.scale, value => root.scale = value, new Vector2(2.5f, 1f), 0.125f);
            var ship_1 = DOTween.To(() => root.scale, value => root.scale = value, new Vector2(1, 1f), 0.125f);
            // After 0.4s, following resumes on the new target and callBack runs. The scale
            // sequence has already ended at 0.35s (0.125 + 0.1 + 0.125).
            seq_0.AppendInterval(0.4f).AppendCallback(() =>
            {
                isMoveing = false;
                posTarget = moveTarget;
                callBack?.Invoke();
            });
            seq_0.Play();

            seq_1.Append(ship_0).AppendInterval(0.1f).Append(ship_1);
            seq_1.Play();
        }

        public void MoveToTarget(GObject target, Action callBack)
        {
            moveTarget = target;
            var globalPos = target.LocalToGlobal(Vector2.zero);
            var relativePos = parent.GlobalToLocal(globalPos);
            MoveTo(relativePos.x, relativePos.y, callBack);
        }

        Vector2 GetMoveTargetPos()
        {
            var globalPos = moveTarget.LocalToGlobal(Vector2.zero);
            var relativePos = parent.GlobalToLocal(globalPos);
            return relativePos;
        }

        Vector2 GetTargetPos()
        {
            var globalPos = posTarget.LocalToGlobal(Vector2.zero);
            var relativePos = parent.GlobalToLocal(globalPos);
            return relativePos;
        }
    }
}
