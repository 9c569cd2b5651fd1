/*
 * Wraps the server's avatar, outfit, wardrobe, image and login-token endpoints as awaitable calls
 * on the partial WebAPI class. Every method follows the same path: it builds a URL from strHost,
 * awaits HttpRequest.Instance.SendRequest, and then hands the returned string to
 * CommonResultHandler. None of the methods returns data, so callers see results only through what
 * CommonResultHandler does with the response. GET endpoints carry userId in the query string, and
 * POST endpoints send a JsonData body.
 */
using System;
using System.Runtime.CompilerServices;
using Scripts.Hotfix;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
namespace Scripts.Hotfix
{
	public partial class WebAPI
	{
		/// <summary>
		/// Reads the class outfit list for one user. For example, userId 42 gives
		/// "{host}/einstein-logic/uauth/v1/class/outfits/list?userId=42".
		/// </summary>
		public async FSTask GetClassOutfitList(long userId)
		{
			// The inner Format inserts the host and id. The outer Format gets no arguments, so the
			// text comes out unchanged.
			string url = string.Format(string.Format("{0}/einstein-logic/uauth/v1/class/outfits/list?userId={1}", this.strHost, userId), Array.Empty<object>());
			// The body is null, as it is for every GET here. These calls differ from each other
			// only in the numeric argument, which is 8, 5 or -1.
			var jsonString = await HttpRequest.Instance.SendRequest(url, null, "GET", true, "application/json", false, 8, MsgBoxType.OkAndCancel, true);
			// This runs only after the await completes. If SendRequest throws, the exception
			// leaves this method and the handler is skipped.
			this.CommonResultHandler(jsonString, url, false);
		}

		public async FSTask GetVirtualAvatar(long userId)
		{
			string url = string.Format(string.Format("{0}/einstein-logic/uauth/v1/virtual/avatar?userId={1}", this.strHost, userId), Array.Empty<object>());
			var jsonString = await HttpRequest.Instance.SendRequest(url, null, "GET", true, "application/json", false, 8, MsgBoxType.OkAndCancel, true);
			this.CommonResultHandler(jsonString, url, false);
		}

		/// <summary>
		/// The caller builds the JsonData body. It goes straight to SendRequest without being
		/// checked or changed here.
		/// </summary>
		public async FSTask WearOutfits(JsonData body)
		{
			string url = string.Format(string.Concat(this.strHost, "/einstein-logic/uauth/v1/outfits/wear"), Array.Empty<object>());
			// Every POST in this file passes -1 in the numeric slot, where the GETs pass 8 or 5.
			var jsonString = await HttpRequest.Instance.SendRequest(url, body, "POST", true, "application/json", false, -1, MsgBoxType.OkAndCancel, true);
			this.CommonResultHandler(jsonString, url, false);
		}

		public async FSTask WearClassOutfits(JsonData body)
		{
			string url = string.Format(string.Concat(this.strHost, "/einstein-logic/uauth/v1/class/outfits/wear"), Array.Empty<object>());
			var jsonString = await HttpRequest.Instance.SendRequest(url, body, "POST", true, "application/json", false, -1, MsgBoxType.OkAndCancel, true);
			this.CommonResultHandler(jsonString, url, false);
		}

		public async FSTask SubmitPinch(JsonData body)
		{
			string url = string.Format(string.Concat(this.strHost, "/einstein-logic/uauth/v1/pinch"), Array.Empty<object>());
			var jsonString = await HttpRequest.Instance.SendRequest(url, body, "POST", true, "application/json", false, -1, MsgBoxType.OkAndCancel, true);
			this.CommonResultHandler(jsonString, url, false);
		}

		/// <summary>
		/// Uses the same URL pattern as GetVirtualAvatar with "/summary/info" added, but passes -1
		/// instead of 8.
		/// </summary>
		public async FSTask GetAvatarSummaryInfo(long userId)
		{
			string url = string.Format(string.Format("{0}/einstein-logic/uauth/v1/virtual/avatar/summary/info?userId={1}", this.strHost, userId), Array.Empty<object>());
			var jsonString = await HttpRequest.Instance.SendRequest(url, null, "GET", true, "application/json", false, -1, MsgBoxType.OkAndCancel, true);
			this.CommonResultHandler(jsonString, url, false);
		}

		public async FSTask GetWardrobeList(long userId)
		{
			string url = string.Format(string.Format("{0}/einstein-logic/uauth/v1/wardrobe/list?userId={1}", this.strHost, userId), Array.Empty<object>());
			var jsonString = await HttpRequest.Instance.SendRequest(url, null, "GET", true, "application/json", false, 8, MsgBoxType.OkAndCancel, true);
			this.CommonResultHandler(jsonString, url, false);
		}

		public async FSTask AddToWardrobe(JsonData body)
		{
			string url = string.Format(string.Concat(this.strHost, "/einstein-logic/uauth/v1/wardrobe/add"), Array.Empty<object>());
			var jsonString = await HttpRequest.Instance.SendRequest(url, body, "POST", true, "application/json", false, -1, MsgBoxType.OkAndCancel, true);
			this.CommonResultHandler(jsonString, url, false);
		}

		public async FSTask GetOutfitViewList(long userId)
		{
			string url = string.Format(string.Format("{0}/einstein-logic/uauth/v1/outfits/view/list?userId={1}", this.strHost, userId), Array.Empty<object>());
			// This is the only call that passes 5 as the numeric argument.
			var jsonString = await HttpRequest.Instance.SendRequest(url, null, "GET", true, "application/json", false, 5, MsgBoxType.OkAndCancel, true);
			this.CommonResultHandler(jsonString, url, false);
		}

		public async FSTask ViewOutfits(JsonData body)
		{
			string url = string.Format(string.Concat(this.strHost, "/einstein-logic/uauth/v1/outfits/view"), Array.Empty<object>());
			var jsonString = await HttpRequest.Instance.SendRequest(url, body, "POST", true, "application/json", false, -1, MsgBoxType.OkAndCancel, true);
			this.CommonResultHandler(jsonString, url, false);
		}

		/// <summary>
		/// Unlike the other POSTs, this method builds its own body from its parameters rather than
		/// taking a JsonData.
		/// </summary>
		public async FSTask SubmitImage(long userId, string imgUrl)
		{
			string url = string.Format(string.Concat(this.strHost, "/einstein-logic/uauth/v1/image/submit"), Array.Empty<object>());
			// The body gets exactly two keys, userId and imageUrl. The key imageUrl does not match
			// the parameter name imgUrl.
			JsonData data = new JsonData();
			data["userId"] = userId;
			data["imageUrl"] = imgUrl;
			var jsonString = await HttpRequest.Instance.SendRequest(url, data, "POST", true, "application/json", false, -1, MsgBoxType.OkAndCancel, true);
			this.CommonResultHandler(jsonString, url, false);
		}

		public async FSTask GetImage(long userId)
		{
			string url = string.Format(string.Format("{0}/einstein-logic/uauth/v1/image?userId={1}", this.strHost, userId), Array.Empty<object>());
			var jsonString = await HttpRequest.Instance.SendRequest(url, null, "GET", true, "application/json", false, -1, MsgBoxType.OkAndCancel, true);
			this.CommonResultHandler(jsonString, url, false);
		}

		/// <summary>
		/// Builds its path straight from strHost, outside the einstein-logic prefix, with plain
		/// Concat and no Format.
		/// </summary>
		public async FSTask GPHttpLoginVerifyToken()
		{
			string url = string.Concat(this.strHost, "/login/v2/account/oauth/codeByToken");
			// The fourth and sixth arguments are the reverse of every other call here (false and
			// true instead of true and false), and the numeric argument is 10.
			var windowsJsonData = await HttpRequest.Instance.SendRequest(url, null, "GET", false, "application/json", true, 10, MsgBoxType.OkAndCancel, true);
			// Passes an empty string where the other methods pass the request URL.
			this.CommonResultHandler(windowsJsonData, "", false);
		}
	}
}
