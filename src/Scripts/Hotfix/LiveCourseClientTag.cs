/*
 * Reads a course's client tag from JSON and exposes three flags derived from its material type,
 * view type and courseLive value.
 */
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
	public class LiveCourseClientTag
    {
    	public eLiveMaterialType materialType;
    	public eLiveViewType viewType;
    	public int tenantId;
    	public int courseLive;

    	public LiveCourseClientTag(JsonData json)
		{
			materialType = (eLiveMaterialType)json.ReadInt("materialType");
			viewType = (eLiveViewType)json.ReadInt("viewType");
			// Passes 1 as the fallback for tenantId.
			tenantId = json.ReadInt("tenantId", 1);
			courseLive = json.ReadInt("courseLive");
		}
		
		public bool isMortonLive
		{
			get { return materialType == eLiveMaterialType.MortonPPT; }
		}

		public bool isSmallClass
		{
			// True for any of the three small-class view types; every other view type reads as not
			// small class.
			get { return viewType == eLiveViewType.SmallClass || viewType == eLiveViewType.AdaptSmallClass || viewType == eLiveViewType.SmallClassUp30p; }
		}

		public bool isRegularClassLive
		{
			// Only the exact value 1 counts, so 0, 2 or a negative value all give false.
			get { return courseLive == 1; }
		}
    }
}
