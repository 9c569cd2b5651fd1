/*
 * Shows text and image elements in a scrollable popup with a zoom toggle. OnRegister sorts the
 * elements by sequence and stacks one item per element, images loading asynchronously and resizing
 * their item when done; OnCreate saves the frame's original size and position so the zoom button
 * can switch between full screen and that layout. OnRemove resets zoom, disposes the items and
 * sends EVT_PROMPT_IMAGE_VIEW_CLOSED.
 */
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Application.Models;


namespace Scripts.Hotfix
{
	[View("PopupPromptImageView.Morton")]
	public class PopupPromptImgMediator : VeryMediator
	{
		public override string MediatorName => nameof(PopupPromptImgMediator);

		private static readonly string[] notificationInterests = new[]
		{
			"EVENT_LEAVE_QUESTION",
		};

		GComponent _contentCom;
		GComponent _frame;
		GButton _btnZoom;
		Vector3 _originPos;
		float _originWidth;
		float _originHeight;
		private List<MixElement> _elementsData;

		private PopupWindow Window => ViewComponent as PopupWindow;

		public override void OnCreate()
		{
			ViewComponent.MakeFullScreen();
			_contentCom = Window.contentPane.GetChild("content").asCom;
			_frame = Window.contentPane.GetChild("frame").asCom;
			_btnZoom = Window.contentPane.GetChild("btnZoom").asButton;
			_btnZoom.onClick.Add(OnClickBtnZoom);
			_originPos = _frame.position;
			_originWidth = _frame.width;
			_originHeight = _frame.height;

			GButton closeBtn = Window.contentPane.GetChildByPath("frame.btn_close").asButton;
			closeBtn.onClick.Add(()=> 
			{
				Window.Hide();
			});
		}

		public override void OnRegister(object[] args)
		{
			base.OnRegister(args);

			// Cleared first so a registration without arguments leaves nothing for
			// UpdateContentSize to walk.
			_elementsData = null;
			if (args == null || args.Length == 0)
			{
				return;
			}

			_elementsData = (List<MixElement>) args[0];
			// Ascending by sequence; List.Sort is not stable, so elements with equal sequence may
			// swap.
			_elementsData.Sort((MixElement a, MixElement b) => 
			{
				if (a.sequence < b.sequence)
				{
					return -1;
				}
				else if (a.sequence > b.sequence)
				{
					return 1;
				}
				else
				{
					return 0;
				}
			});
			_contentCom.scrollPane.posY = 0;
			//LayoutItem
			float itemY = 10;
			GObject prevItem = null;
			GObject curItem = null;
			// Images are centred by FitImageContent only when every element is an image; one text
			// element turns centring off.
			bool imgMaxWidth = true;
			for (int i = 0; i < _elementsData.Count; i++)
			{
				if (_elementsData[i].infoType != EImgTxtElementType.Img)
				{
					imgMaxWidth = false;
					break;
				}
			}
			for (int i = 0; i < _elementsData.Count; i++)
			{
				curItem = null;
				switch (_elementsData[i].infoType)
				{
					case EImgTxtElementType.Txt:
						curItem = UIPackage.CreateObjectFromURL("ui://Common/TaskInfo_Text");
						curItem.asLabel.title = _elementsData[i].info;
						curItem.width = _contentCom.width - 10;
						break;
					case EImgTxtElementType.Img:
						curItem = UIPackage.CreateObjectFromURL("ui://Common/TaskInfo_Img");
						GObject imgItem = curItem;
						Controller stateCtl = curItem.asCom.GetController("state");
						stateCtl.SetSelectedPage("loading");
						VeryFS.Framework.Runtime.CustomGLoader loader = curItem.asLabel.GetChild("icon").asLoader as VeryFS.Framework.Runtime.CustomGLoader;
						FitImageContent sda = new FitImageContent(loader, imgMaxWidth);
						// Assigned before the icon is set below, so the load starts with the
						// callback already in place.
						loader.DownloadCallback = (isOk, texture) =>
						{
							if (texture != null)
							{
								// Width is capped at content width minus 10: content 500 gives a
								// 490 cap, so a 980x600 texture becomes 490x300 and a 300-wide one
								// keeps its size. Resizing the item raises its size event, which
								// lets FitImageContent re-fit the loader.
								float maxWidth = _contentCom.width - 10;
								float factor = 1;
								if (texture.width > maxWidth)
									factor = maxWidth / texture.width;
								loader.parent.SetSize(factor * texture.width, factor * texture.height);

								stateCtl.SetSelectedPage("success");
								imgItem.asCom.GetChild("viewBig").visible = false;
							}
							else
							{
								stateCtl.SetSelectedPage("failed");
							}
						};
						curItem.asLabel.icon = _elementsData[i].info;
						break;
				}
				if (curItem != null)
				{
					_contentCom.AddChild(curItem);
					curItem.y = itemY;
					// Items start at y 10 with 10-pixel gaps; the Top_Bottom relation moves each
					// item when the one above changes height, e.g. after its image arrives.
					itemY = curItem.y + curItem.height + 10;
					if (prevItem != null)
					{
						curItem.relations.Add(prevItem, RelationType.Top_Bottom);
					}

					prevItem = curItem;
				}
			}
		}

		public override void OnRemove()
		{
			base.OnRemove();

			// Deselecting and calling the handler restores the frame's original size and position
			// for the next showing.
			_btnZoom.selected = false;
			OnClickBtnZoom();
			// Removes and disposes every child, from index 0 to the end.
			_contentCom.RemoveChildren(0, -1, true);

			Facade.SendNotification(HotEvents.EVT_PROMPT_IMAGE_VIEW_CLOSED);
		}

		private void OnClickBtnZoom()
		{
			if (_btnZoom.selected)
			{
				_frame.MakeFullScreen();
				_frame.position = Vector3.zero;
				UpdateContentSize();
			}
			else
			{
				_frame.SetSize(_originWidth, _originHeight);
				_frame.position = _originPos;
				UpdateContentSize();
			}
		}

		private void UpdateContentSize()
        {
			if (_elementsData != null)
            {
				for (int i = 0; i < _elementsData.Count; i++)
				{
					// Child i is taken to belong to element i, which holds when every element is
					// text or image, since other types add no item.
					GObject item = _contentCom.GetChildAt(i);
					if (_elementsData[i].infoType == EImgTxtElementType.Img)
                    {
						Debug.LogFormat("x: {0}, y: {1}", item.width, item.height);

					}
					item.width = _contentCom.width;
				}
			}
		}

		public override string[] ListNotificationInterests()
		{
			return notificationInterests;
		}

		public override void HandleNotification(PureMVC.Interfaces.INotification notification)
		{
			HotLog.Trace("{0}.HandleNotification()", MediatorName);

			switch (notification.Name)
			{
				case "EVENT_LEAVE_QUESTION":
					Window.Hide();
					break;
			}
		}
	}
}
