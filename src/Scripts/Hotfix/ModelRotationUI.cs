/*
 * Turns a horizontal drag on a FairyGUI graph into rotation of the player model around the world
 * up axis. A touch start stops the model's tween-back, records the pointer position and captures
 * the touch. Each move rotates the model by the x change since the last move, and a touch end
 * stops the drag.
 */
using FairyGUI;
using UnityEngine;

namespace Scripts.Hotfix
{
	public class ModelRotationUI
	{
		public Transform targetModel;
		public float rotateSpeed = 0.5f;
		private Vector2 lastMousePos;
		private bool isDragging = false;
		private GGraph touchArea;

		public ModelRotationUI(GGraph touchArea)
		{
		    targetModel = AvatarMgr.Instance.PlayerModel.gameObject.transform;
			this.touchArea = touchArea;
			
			this.touchArea.onTouchBegin.Add(OnTouchBegin);
			this.touchArea.onTouchMove.Add(OnTouchMove);
			this.touchArea.onTouchEnd.Add(OnTouchEnd);
		}

		void OnTouchBegin(EventContext context)
		{
			AvatarMgr.Instance.PlayerModel.AbortTweenBack();
			var pos = (context.data as InputEvent).position;
			lastMousePos = pos;
			isDragging = true;
			context.CaptureTouch();
		}

		void OnTouchMove(EventContext context)
		{
			if (!isDragging || targetModel == null) return;
			
			var currentPos = (context.data as InputEvent).position;
			Vector2 delta = currentPos - lastMousePos;
			// With rotateSpeed 0.5, a 40 px drag to the right turns the model by -20 degrees.
			targetModel.Rotate(Vector3.up, -delta.x * rotateSpeed, Space.World);
			lastMousePos = currentPos;
		}

		void OnTouchEnd(EventContext context)
		{
			isDragging = false;
		}

		void OnDestroy()
		{
			if (touchArea != null)
			{
				touchArea.onTouchBegin.Remove(OnTouchBegin);
				touchArea.onTouchMove.Remove(OnTouchMove);
				touchArea.onTouchEnd.Remove(OnTouchEnd);
			}
		}
	}
}
