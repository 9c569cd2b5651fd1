/*
 * Parses one live-session record from JSON into flat fields, converts it to a LiveClassInfo and
 * answers status questions. FromJson reads mostly from the nested "info" object. It builds an
 * optional LiveCoursePackage and LiveCourseClientTag from "info.ext" and two flags from
 * "info.tags", and fills the courses array from the top-level "courses" list. ToLiveClassInfo
 * copies the fields over, keeping only the first course. GetLiveDuration derives elapsed or total
 * seconds from the stime and etime strings according to status.
 */
using System;
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class LiveInfo
    {
	    public int classId;
	    public string liveProduct;
	    public string liveId;
	    public string liveName;
	    public int userId;
	    public string nickName;
	    public string liveUrl;
	    public int status;
	    public string avatar;
	    public long liveTime;
	    public string videoCloud;
	    public string imCloud;
	    public int Id;
	    public eLiveType btype;
	    public string group;
	    public bool hideUserList;
	    public string ctime;
	    public string stime;
	    public string etime;
	    public long courseTime;
	    public int liveType;
	    public bool isBigClassSmallGroup;
	    public bool liveOverGoBtcClass;
	    public LiveCourse[] courses;
        public LiveCoursePackage coursePackage;
        public LiveCourseClientTag courseClientTag;
        public long startTime;
        
	    public void FromJson( JsonData json )
	    {
		    // When "info" is missing, every info-derived field keeps its prior value (the default
		    // on a new instance) and the stime parse below is skipped.
		    if( json.ContainsKey( "info" ) )
		    {
			    var info = json["info"];
			    classId =  info.ReadInt( "classId" );
			    liveProduct =  info.ReadString( "liveProduct" );
			    liveId =  info.ReadString( "liveId" );
			    liveName =  info.ReadString( "liveName" );
			    userId =  info.ReadInt( "userId" );
			    nickName =  info.ReadString( "nickName" );
			    liveUrl =  info.ReadString( "liveUrl" );
			    status =  info.ReadInt( "status" );
			    avatar =  info.ReadString( "avatar" );
			    liveTime =  info.ReadLong( "liveTime" );
			    videoCloud =  info.ReadString( "videoCloud" );
			    imCloud =  info.ReadString( "imCloud" );
			    Id = info.ReadInt( "Id" );
			    btype =  (eLiveType)info.ReadInt( "btype" );
                
			    hideUserList = info.ReadBool( "hideUserList" );
			    group = info.ReadString( "group" );
			    ctime = info.ReadString( "ctime" );
			    stime = info.ReadString( "stime" );
			    // etime is read from the outer json object, not from info like the other time
			    // strings.
			    etime = json.ReadString( "etime" );
			    courseTime = info.ReadLong( "courseTime" );
			    liveType = info.ReadInt( "liveType" );
                
			    // stime goes through DateTime.Parse under the current culture, so a missing or
			    // unparsable value throws here and aborts the rest of FromJson, courses included.
			    // The seconds timestamp is multiplied by 1000 to give milliseconds.
			    startTime = TimeUtil.DateTimeToTimeStampSeconds(DateTime.Parse(stime)) * 1000;
			    
			    if( info.ContainsKey( "ext" ) )
			    {
				    var ext = info["ext"];
				    // "ext" can be present as a key yet hold JSON null, so it is checked before
				    // use.
				    if( ext != null )
				    {
					    if( ext.ContainsKey( "coursePackage" ) )
					    {
						    coursePackage = new LiveCoursePackage();
						    coursePackage.FromJson( ext["coursePackage" ]);
					    }
                        
					    if( ext.ContainsKey( "clientTag" ) )
					    {
						    courseClientTag = new LiveCourseClientTag( ext["clientTag" ]);
					    }
				    }
			    }
			    
			    // Both flags are reset before the tag scan so a reused instance does not keep
			    // flags from an earlier parse.
			    isBigClassSmallGroup = false;
			    liveOverGoBtcClass = false;
			    if( info.ContainsKey("tags" ))
			    {
				    var tags = info["tags"];
				    if( tags != null && tags.IsArray )
				    {
					    for( int i = 0; i < tags.Count; i++ )
					    {
						    // Each tag is cast to int. Values other than 3 and 6 are ignored, and
						    // a repeated tag just sets the same flag again.
						    int tag = (int)tags[i];
						    if( tag == 3 ) // 大班小组直播
						    {
							    isBigClassSmallGroup = true;
						    }
						    else if( tag == 6 ) // 大班直播下课切换体验课
						    {
							    liveOverGoBtcClass = true;
						    }
					    }
				    }
			    }
		    }
		    // Without a "courses" key the array is not touched and stays null on a new instance;
		    // ToLiveClassInfo allows for that.
		    if( json.ContainsKey( "courses" ))
		    {
			    var arr = json["courses"];
			    courses = new LiveCourse[arr.Count];
			    for( int i = 0; i < arr.Count; i++ )
			    {
				    courses[i] = new LiveCourse();
				    courses[i].FromJson( arr[i] );
			    }
		    }
	    }

	    public LiveClassInfo ToLiveClassInfo()
	    {
		    LiveClassInfo info = new LiveClassInfo();
		    
		    info.classId = classId;
		    info.liveProduct = liveProduct;
		    info.liveId = liveId;
		    info.liveName = liveName;
		    info.userId = userId;
		    info.nickName = nickName;
		    info.liveUrl = liveUrl;
		    info.status = (eLiveStatus)status;
		    info.avatar = avatar;
		    // liveTime is a long narrowed to int here; values beyond the int range wrap.
		    info.liveTime = (int)liveTime;
		    info.videoCloud = videoCloud;
		    info.imCloud = imCloud;
		    info.id = Id;
		    info.btype = btype;
		    info.group = group;
		    info.liveType = liveType;
		    info.stime = stime;
		    info.hideUserList = hideUserList;
		    info.isBigClassSmallGroup = isBigClassSmallGroup;
		    info.liveOverGoBtcClass = liveOverGoBtcClass;
		    // Only the first course is carried over; with null or empty courses, courseInfo keeps
		    // LiveClassInfo's default.
		    if( courses != null && courses.Length > 0 )
		    {
			    info.courseInfo = courses[0].ToLiveCourseInfo();
		    }
		    
		    // The package and tag objects are assigned by reference, so both infos point at the
		    // same instances.
		    info.coursePackage = coursePackage;
		    info.courseClientTag = courseClientTag;
		    
		    return info;
	    }

	    public bool IsOpen
	    {
		    get { return status == (int)eLiveStatus.Living; }
	    }

	    public bool WillOpen
	    {
		    get { return status == (int)eLiveStatus.Waiting; }
	    }

	    /// <summary>
	    /// Returns seconds: 0 while waiting, now minus stime while living, etime minus stime once
	    /// finished, and 0 for any other status. For example, an stime at 10:00:00 and an etime at
	    /// 10:45:30 give 2730 for a finished live.
	    /// </summary>
	    public long GetLiveDuration() 
	    {
		    if (status == (int)eLiveStatus.Waiting)
			    return 0;
		    
		    // 直播进行中
		    else if (status == (int)eLiveStatus.Living)
		    {
			    System.Globalization.DateTimeFormatInfo fa = new System.Globalization.DateTimeFormatInfo();
			    // stime is parsed here with a format info carrying the dotted pattern, while
			    // FromJson parsed the same string with plain DateTime.Parse; both parses must
			    // accept it.
			    fa.ShortDatePattern = "yyyy.MM.dd HH:mm:ss";
			    DateTime date = Convert.ToDateTime(stime, fa);
			    DateTime now = TimeUtil.TimeStampSecondsToDateTime(TimeUtil.GetTimestampSecond());
			    // The difference is cast to int seconds, dropping fractions; it goes negative if
			    // the local clock reads earlier than stime.
			    int timeDiff = (int)(now - date).TotalSeconds;
			    return timeDiff;
		    }
		    // 直播已结束
		    else if (status == (int)eLiveStatus.Finish)
		    {
			    System.Globalization.DateTimeFormatInfo fa = new System.Globalization.DateTimeFormatInfo();
			    fa.ShortDatePattern = "yyyy.MM.dd HH:mm:ss";
			    DateTime date = Convert.ToDateTime(stime, fa);
			    // A missing or unparsable etime throws here.
			    DateTime endTime = Convert.ToDateTime(etime, fa);         

			    int timeDiff = (int)(endTime - date).TotalSeconds;
			    return timeDiff;
		    }

		    return 0;
	    }
    }
}
