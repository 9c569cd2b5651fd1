/*
 * Parses a live overview response into arrays of LiveInfo and LiveFuture, an optional
 * LiveRecommend and a todayFuture count. Callers can then find a live by its id.
 */
using System;
using LitJson;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class LiveModel
    {
        public LiveInfo[] lives;
        public LiveFuture[] futures;
        public int todayFuture;
        public LiveRecommend recommend;
        public void FromJson( JsonData json )
        {
            // A missing list becomes an empty array rather than null, so GetInfo and other loops
            // over lives and futures need no null checks after FromJson.
            if( json.ContainsKey( "lives" ))
            {
                var arr = json["lives"];
                lives = new LiveInfo[arr.Count];
                for( int i = 0; i < arr.Count; i++ )
                {
                    lives[i] = new LiveInfo();
                    lives[i].FromJson( arr[i] );
                }
            }
            else
            {
                lives = Array.Empty<LiveInfo>();
            }

            if( json.ContainsKey( "futures" ))
            {
                var arr = json["futures"];
                futures = new LiveFuture[arr.Count];
                for( int i = 0; i < arr.Count; i++ )
                {
                    futures[i] = new LiveFuture();
                    futures[i].FromJson( arr[i] );
                }
            }
            else
            {
                futures = Array.Empty<LiveFuture>();
            }

            // recommend is only replaced when the key exists; otherwise it keeps its previous
            // value, which is null on a new instance.
            if (json.ContainsKey("recommend"))
            {
	            recommend = new LiveRecommend();
                recommend.FromJson(json["recommend"]);
            }

            todayFuture = json.ReadInt("todayFuture");
        }

        /// <summary>
        /// Linear search using ordinal string equality: on duplicate ids the first match wins, and
        /// null comes back when nothing matches. Before FromJson has run, lives is null and the
        /// loop throws.
        /// </summary>
        public LiveInfo GetInfo( string liveId )
        {
            for( int i = 0; i < lives.Length; i++ )
            {
                if( lives[i].liveId == liveId )
                {
                    return lives[i];
                }
            }
            return null;
        }
    }
}
