/*
 * Holds the recommended live, with JSON reading and writing, a field-by-field equality check and
 * status helpers.
 */
using System;
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
	public class LiveRecommend
    {
    	public string liveId;
    	public string liveName;
    	public long userId;
    	public string nickName;
    	public long courseTime;
    	public int status;
    	public eLiveType btype;

    	/// <summary>
    	/// The same reference or two nulls are equal and a single null is unequal; otherwise all
    	/// seven fields must match, with strings compared by value.
    	/// </summary>
    	public static bool TestEquals(LiveRecommend a, LiveRecommend b)
    	{
    		if (ReferenceEquals(a, b)) return true;
    		bool nullA = null == a;
    		bool nullB = null == b;
    		if (nullA && nullB) return true;
    		if (!nullA && !nullB)
    		{
    			return a.liveId == b.liveId
    			       && a.liveName == b.liveName
    			       && a.userId == b.userId
    			       && a.nickName == b.nickName
    			       && a.courseTime == b.courseTime
    			       && a.status == b.status
    			       && a.btype == b.btype;
    		}
    		return false;
    	}

	    public DateTime OpenDate
	    {
		    // courseTime is treated as a millisecond timestamp.
		    get { return TimeUtil.TimeStampMillisecondsToDateTime(courseTime); }
	    }

	    public bool IsOpen
	    {
		    get { return status == (int)eLiveStatus.Living; }
	    }
        
	    /// <summary>
	    /// True for any status value other than Living or Finish, so Waiting and any unlisted value
	    /// both count as upcoming.
	    /// </summary>
	    public bool WillOpen
	    {
		    get
		    {
			    if (status == (int) eLiveStatus.Finish)
			    {
				    return false;
			    }

			    return !IsOpen;
		    }
	    }

	    public void FromJson(JsonData jsonData)
	    {
		    liveId = jsonData.ReadString("liveId");
		    liveName = jsonData.ReadString("liveName");
		    userId = jsonData.ReadLong("userId");
		    nickName = jsonData.ReadString("nickName");
		    courseTime = jsonData.ReadLong("courseTime");
		    status = jsonData.ReadInt("status");
		    btype = (eLiveType) jsonData.ReadInt("btype");
	    }
	    
	    /// <summary>
	    /// Writes the same seven keys that FromJson reads, with btype stored as its integer.
	    /// </summary>
	    public JsonData ToJson()
	    {
		    JsonData jsonData = new JsonData();
		    jsonData["liveId"] = liveId;
		    jsonData["liveName"] = liveName;
		    jsonData["userId"] = userId;
		    jsonData["nickName"] = nickName;
		    jsonData["courseTime"] = courseTime;
		    jsonData["status"] = status;
		    jsonData["btype"] = (int)btype;
		    return jsonData;
	    }
    }
}
