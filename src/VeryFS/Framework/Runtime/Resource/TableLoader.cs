using System;
using UnityEngine;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// Loads a config table: the file "Tables/&lt;name&gt;.json" (or ".bytes", or no extension)
    /// among the app's resources. Each table loaded is handed to <see cref="OnTableLoaded"/> (the
    /// host sets it to the hot-update assembly's table loader, Entry.LoadTable).
    /// </summary>
    public class TableLoader : AssetLoader
    {
        /// <summary>The folder of the tables among the app's resources.</summary>
        public const string TableFolder = "Tables/";

        private static readonly string[] Extensions = { ".json", ".bytes", string.Empty };

        /// <summary>Gets the name and bytes of each table loaded.</summary>
        public static Action<string, byte[]> OnTableLoaded;

        private TableLoader(string tableName)
            : base(FindTablePath(tableName))
        {
            TableName = tableName;
        }

        /// <summary>The table's name.</summary>
        public string TableName { get; }

        /// <summary>Starts loading each table; wait for each with WaitForCompletion.</summary>
        public static TableLoader[] StartBatchLoad(string[] tableNames, bool async = true)
        {
            TableLoader[] loaders = new TableLoader[tableNames.Length];
            for (int i = 0; i < tableNames.Length; i++)
            {
                loaders[i] = new TableLoader(tableNames[i]);
                loaders[i].Start();
            }
            return loaders;
        }

        private void Start()
        {
            StartLoading();
        }

        protected override void OnLoaded()
        {
            if (!isSuccess)
            {
                Debug.LogWarning("[TableLoader] table not found: " + TableName);
                return;
            }
            OnTableLoaded?.Invoke(TableName, bytes);
        }

        private static string FindTablePath(string tableName)
        {
            foreach (string extension in Extensions)
            {
                string path;
                if (ResourceModule.GetResourceFullPath(TableFolder + tableName + extension, false, out path) != ResourceModule.ResourceLocation.None)
                {
                    return path;
                }
            }
            return TableFolder + tableName + ".json";
        }
    }
}
