/*
 * Holds one course entry of a live session. FromJson fills it field by field, ToJson writes part
 * of it back, and ToLiveCourseInfo copies it into a LiveCourseInfo.
 */
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
	public class LiveCourse
    {
    	public int classId;
    	public int unitSequence;
    	public int subject;
    	public int courseCategoryId;
    	public int templateId;
    	public int courseLevel;
    	public int unitId;
    	public int courseId;
    	
    	public void FromJson( JsonData json )
    	{
    		classId =  json.ReadInt( "classId" );
    		unitSequence =  json.ReadInt( "unitSequence" );
    		subject =  json.ReadInt( "subject" );
    		courseCategoryId =  json.ReadInt( "courseCategoryId" );
    		templateId =  json.ReadInt( "templateId" );
    		courseLevel =  json.ReadInt( "courseLevel" );
    		unitId =  json.ReadInt( "unitId" );
    		courseId =  json.ReadInt( "courseId" );
    	}

    	/// <summary>
    	/// Writes only six of the eight fields: unitId and courseId are left out, so a
    	/// ToJson/FromJson round trip leaves those two to whatever ReadInt yields for absent keys.
    	/// </summary>
    	public JsonData ToJson()
    	{
		    JsonData json = new JsonData();
		    json["classId"] = classId;
		    json["unitSequence"] = unitSequence;
		    json["subject"] = subject;
		    json["courseCategoryId"] = courseCategoryId;
		    json["templateId"] = templateId;
		    json["courseLevel"] = courseLevel;
		    return json;
    	}

    	/// <summary>
    	/// Unlike ToJson, this copies all eight fields, including unitId and courseId.
    	/// </summary>
    	public LiveCourseInfo ToLiveCourseInfo()
    	{
    		LiveCourseInfo info = new LiveCourseInfo();
		    
    		info.classId = classId;
    		info.courseCategoryId = courseCategoryId;
    		info.subject = subject;
    		info.templateId = templateId;
    		info.unitSequence = unitSequence;
    		info.courseLevel = courseLevel;
    		info.unitId = unitId;
    		info.courseId = courseId;
		    
    		return info;
    	}
    }
}
