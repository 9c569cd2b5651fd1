/*
 * Holds the course package taken from a live's ext block; FromJson fills it and IsValid checks
 * that its identifying ids are set.
 */
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
	public class LiveCoursePackage
    {
    	public int unitSequence;
    	public int subject;
    	public int templateId;
    	public int courseLevel;
    	public int unitId;
    	public int courseId;
	    public void FromJson( JsonData json )
	    {
		    // A null package leaves every field at 0, which IsValid then rejects.
		    if( json == null )
		    {
			    return;
		    }
		    
		    unitSequence =  json.ReadInt( "unitSequence" );
		    subject =  json.ReadInt( "subject" );
		    templateId =  json.ReadInt( "templateId" );
		    courseLevel =  json.ReadInt( "courseLevel" );
		    unitId =  json.ReadInt( "unitId" );
		    courseId =  json.ReadInt( "courseId" );
	    }
	    
	    public bool IsValid()
	    {
		    // Requires subject, templateId, courseId and unitId all to be positive; unitSequence
		    // and courseLevel are not checked, so a package whose unitId is 0 is invalid even when
		    // the rest are set.
		    return subject > 0 && templateId > 0 && courseId > 0 && unitId > 0;
	    }
    }
}
