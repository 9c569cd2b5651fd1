using System;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The local files of a live course unit that the class shows: the cover, the option regions
    /// image and the video, with the data version they were taken from.
    /// </summary>
    public class LiveCourseUnitUrlData
    {
        /// <summary>A file of a course in the local course store.</summary>
        public class CourseFile
        {
            /// <summary>The local course store the file is in.</summary>
            public string courseName;

            /// <summary>The id of the scene object the file belongs to.</summary>
            public string objectId;

            /// <summary>The full local path of the file.</summary>
            public string path;
        }

        /// <summary>The course version the data was taken from.</summary>
        public int version;

        public string coverUrl;
        public string optionRegionsUrl;
        public string videoUrl;

        /// <summary>Whether the data is complete: its cover was found.</summary>
        public bool IsComplete
        {
            get { return !string.IsNullOrEmpty(coverUrl); }
        }

        /// <summary>
        /// The file <paramref name="path"/> (relative to the unit's folder
        /// <paramref name="cachePath"/>) of object <paramref name="objectId"/>.
        /// </summary>
        public static CourseFile GetCourseFileFormat(string courseName, string cachePath, string path, string objectId)
        {
            var file = new CourseFile();
            file.courseName = courseName;
            file.objectId = objectId;
            file.path = string.IsNullOrEmpty(cachePath) ? path : cachePath.TrimEnd('/') + "/" + (path ?? string.Empty).TrimStart('/');
            return file;
        }

        public override string ToString()
        {
            var json = new JsonData();
            json["version"] = version;
            json["coverUrl"] = coverUrl ?? "";
            json["optionRegionsUrl"] = optionRegionsUrl ?? "";
            json["videoUrl"] = videoUrl ?? "";
            return json.ToJson();
        }
    }
}
