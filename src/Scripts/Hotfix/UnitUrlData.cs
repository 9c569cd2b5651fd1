/*
 * Collects the per-chapter download URLs of a unit, each with its arrangement id and a folder name
 * taken from the URL. Clear empties the list and resets the cancel flag.
 */
using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    public class UnitUrlData
    {
        public List<ChapterUrlData> chapterUrlList = new List<ChapterUrlData>();
        public bool downloadCanceled = false;

        public void Add(ChapterUrlData data)
        {
            chapterUrlList.Add(data);
        }

        public void Clear()
        {
            downloadCanceled = false;
            chapterUrlList.Clear();
        }
    }

    public class ChapterUrlData
    {
        public int arrangementID = 0;
        public string chapterUrl = string.Empty;
        public string folderName;

        public ChapterUrlData(int mortonCourseID, string url)
        {
            arrangementID = mortonCourseID;
            chapterUrl = url;

            // folderName is the last path segment, or the segment before it when the URL ends in
            // '/'; "a/b/c" and "a/b/c/" both give "c". A null url makes Split throw.
            var splits = url.Split('/',StringSplitOptions.None);
            if (splits != null && splits.Length > 0)
            {
                folderName = splits[splits.Length - 1];
                if (splits.Length > 1 && string.IsNullOrEmpty(folderName))
                {
                    folderName = splits[splits.Length - 2];
                }
            }
        }

        public static ChapterUrlData Creat(int arrangementID, string url)
        {
            return new ChapterUrlData(arrangementID, url);
        }
    }
}
