/*
 * Pairs a live type with a count and converts it to and from JSON, storing the enum as its integer
 * so both directions use the same "btype" and "count" keys.
 */
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
	public class LiveFuture
    {
    	public eLiveType btype;
    	public int count;
	    public void FromJson( JsonData json )
	    {
		    btype = (eLiveType)json.ReadInt( "btype" );
		    count = json.ReadInt( "count" );
	    }

	    public JsonData ToJson()
	    {
		    JsonData json = new JsonData();
		    json[ "btype" ] = (int)btype;
		    json[ "count" ] = count;
		    return json;
	    }
    }
}
