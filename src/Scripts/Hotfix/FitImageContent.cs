/*
 * Fits a loader to its parent's width and makes the parent as tall as the loader. The constructor
 * drops the size relation, unbinds any earlier instance kept in the loader's data and binds this
 * one, so each parent size change re-fits the content until the loader leaves the stage.
 */
using FairyGUI;
using FairyGUI.Utils;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
	public class FitImageContent
	{
		private Vector2I contentSize;
		private GLoader loader;
		private GObject safeArea;
		private bool isHandleSizeChanged;
		public FitImageContent(GLoader loader, bool alignCenter)
		{
			this.loader = loader;
			safeArea = loader.parent;
			loader.RemoveRelation(safeArea, RelationType.Size);
			if (alignCenter)
				loader.AddRelation(safeArea, RelationType.Center_Center);
			else
				loader.RemoveRelation(safeArea, RelationType.Center_Center);

			FitImageContent other;
			// An earlier instance on the same loader stops listening, so only one instance fits
			// it.
			if (loader.data != null && ((other = loader.data as FitImageContent) != null))
				other.Unbind();

			Bind();
		}

		void Bind()
		{
			loader.data = this;
			safeArea.onSizeChanged.Add(RecalculateContent);
			loader.onRemovedFromStage.Add(() => {
				Unbind();
			});
		}

		void Unbind()
		{
			safeArea.onSizeChanged.Remove(RecalculateContent);
		}

		void RecalculateContent()
		{
			// Fitting sets the parent's height, which raises the size event again; the flag
			// ignores that nested call.
			if (isHandleSizeChanged)
				return;

			isHandleSizeChanged = true;
			AdjustContent(true);
			isHandleSizeChanged = false;
		}

		//自适应缩放
		void AdjustContent(bool force = false)
		{
			if (contentSize.x != loader.sourceWidth || contentSize.y != loader.sourceHeight || force) //fit parent
			{
				// Parent 400 wide, source 800x600: the loader becomes 400x300 and the parent 300
				// tall; a 300-wide source keeps its natural size instead.
				contentSize = new Vector2I(loader.sourceWidth, loader.sourceHeight);

				//和父节点宽度越接近越好，避免显示模糊
				if (contentSize.x < safeArea.width)
				{
					loader.autoSize = true;
				}
				else
				{
					loader.autoSize = false;
					loader.width = safeArea.width;
					loader.height =
						(loader.width) * loader.sourceHeight / loader.sourceWidth;
					loader.fill = FillType.ScaleFree;
				}
				safeArea.height = loader.height;
			}
		}
	}
}
