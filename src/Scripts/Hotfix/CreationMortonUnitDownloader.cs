/*
 * Builds and runs the resource downloads for a course unit. For each chapter with a positive
 * arrangementID, it loads and parses `course/{id}/morton.json` and creates one solution downloader
 * per non-empty URL. Those URLs come from creation question solutions, from the sb3 files of
 * creative-stage code questions, and from the 3D packages of scene objects. StartDownload prepares
 * every downloader, sums the sizes of their download units and runs one batch download, optionally
 * spread over a multi-CDN host list. PrepareDownload collects the same downloaders but stops
 * preparing at the first one with a nonzero size. Cancel reaches whatever _downloaders and
 * _batchDownloader hold from the latest call.
 */
using System.IO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DG.Tweening;
using FairyGUI;
using Hetu.IDE;
using Dravilix.Morton3D.Player.Config;
using Question = Dravilix.Morton3D.Player.Question;
using Dravilix.Morton3D.Player;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Creation.Common;
using LitJson;

namespace Scripts.Hotfix
{
    public class CreationMortonUnitDownloader
    {
        const string TAG = "CreationMortonUnitDownloader";

        /// <summary>
        /// Rebuilt from scratch by each StartDownload or PrepareDownload call; Cancel walks
        /// whatever list the latest call left here.
        /// </summary>
        List<CreationMortonSolutionDownloader> _downloaders;
        /// <summary>
        /// Assigned only inside the configure callback passed by StartDownload, so it stays null
        /// until a batch download has been set up.
        /// </summary>
        ProjectProxy.BatchDownloader _batchDownloader;

        /// <summary>
        /// After StartDownload this is the byte total of all collected download units. After
        /// PrepareDownload it is the sum of downloader sizes up to the first nonzero one, so it
        /// only tells whether anything needs downloading.
        /// </summary>
        public ulong Size { get; private set; }

        /// <summary>
        /// Throws if a chapter's json is missing or unparseable, if any downloader fails to
        /// prepare, or if the batch download fails. onProgress receives bytes derived from Size,
        /// not a fraction.
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask StartDownload(UnitUrlData urlData, Action onPrepared, Action<ulong, string> onProgress)
        {
            Size = 0;

            _downloaders = new List<CreationMortonSolutionDownloader>();

            foreach (var chapterUrl in urlData.chapterUrlList)
            {
                // The property pattern also rejects null entries, and chapters with arrangementID
                // 0 or below are skipped entirely.
                if (chapterUrl is { arrangementID: > 0 })
                {
                    var assetPath = string.Format("course/{0}/morton.json", chapterUrl.arrangementID);
                    // The `as` cast gives null when the loaded asset is not a TextAsset, so that
                    // case also raises the read error below.
                    var mortonBytes = (await AssetLoader.StartLoad(assetPath).WaitForCompletion()) as TextAsset;
                    if (mortonBytes == null)
                    {
                        throw new Exception($"{TAG} error read {chapterUrl.arrangementID}.json");
                    }

                    var mortonJson = JsonMapper.ToObject(mortonBytes.text);
                    if (mortonJson == null)
                    {
                        throw new Exception($"{TAG} error parse {chapterUrl.arrangementID}.json");
                    }

                    var mortonData = new Dravilix.Morton3D.Player.Config.JsonConfig(mortonJson["data"]);
                    // Select is lazy, so each Question is constructed only as the foreach below
                    // reaches it.
                    var questions = mortonData.ReadArray("questions").Select(i => new Question(i));
                    foreach (var q in questions)
                    {
                        var template = q.template;
                        // Only these two template kinds add downloads; code questions count only
                        // in the creative stage, and empty URLs are skipped.
                        if (template is CreationMortonQuestionTemplate creationMortonQuestionTemplate)
                        {
                            string solutionUrl = creationMortonQuestionTemplate.solutionUrl;
                            if (!string.IsNullOrEmpty(solutionUrl))
                            {
                                _downloaders.Add(new CreationMortonSolutionDownloader(solutionUrl));
                            }
                        }
                        else if (template is CodeQuestionTemplate codeQuestionTemplate)
                        {
                            if (codeQuestionTemplate.CodeCommonInfo.stageType == StageType.CreativeStage)
                            {
                                string sb3Url = codeQuestionTemplate.CodeCommonInfo.sb3Url;
                                if (!string.IsNullOrEmpty(sb3Url))
                                {
                                    _downloaders.Add(new CreationMortonSolutionDownloader(sb3Url));
                                }
                            }
                        }
                    }

                    // A failure while reading senses is logged and swallowed. Downloaders added
                    // before the exception, including those from questions, are kept, and the loop
                    // moves on to the next chapter.
                    try
                    {
                        var senses = mortonData.ReadArray("senses");
                        foreach (var s in senses)
                        {
                            // Only scene objects whose objectType is exactly "3D" can contribute a
                            // package URL.
                            var objects = s.ReadArray("senseObjects").Where(x => x.ReadString("objectType") == "3D").ToArray();
                            foreach (var o in objects)
                            {
                                var url = o.ReadString("package3dUrl", string.Empty);
                                if (!string.IsNullOrEmpty(url))
                                {
                                    _downloaders.Add(new CreationMortonSolutionDownloader(url));
                                }
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        var error = x;
                        HotLog.Debug($"{TAG}StartDownload read senses failed, error={error}");
                    }
                }
            }

            var facade = VeryFacade.Instance;
            // Downloaders are prepared one after another in list order, and the first false result
            // aborts the whole call. Already-created downloaders stay in _downloaders, where
            // Cancel can still reach them.
            for (int downloaderIndex = 0; downloaderIndex < _downloaders.Count; ++downloaderIndex)
            {
                var downloader = _downloaders[downloaderIndex];
                if (await downloader.PrepareDownload() == false)
                {
                    throw new Exception("CreationMortonUnitDownloaderPrepare downloader failed!");
                }
            }

            var downloads = new List<DownloadUnit>();
            foreach (var downloader in _downloaders)
            {
                // Each downloader appends its own units into the shared list, which is then
                // downloaded as one batch.
                downloader.VisitDownloads(downloads);
            }

            foreach (var download in downloads)
            {
                Size += (ulong)download.size;
            }

            // Fired once Size holds the full total and before any transfer starts, so callers can
            // show the total up front.
            onPrepared?.Invoke();

            bool success = await ProjectProxy.StartDownloadResourcesAsync(downloads,
            (progress, message) =>
            {
                // The fraction is clamped before scaling. With Size 2000, progress 0.25 reports
                // 500 bytes, and progress 1.3 clamps to 1 and reports 2000.
                progress = Mathf.Clamp01(progress);
                onProgress?.Invoke((ulong)(progress * Size), message);
            },
            batchDownloader =>
            {
                bool needMultiCDN = false;

                // Multi-CDN redirection applies only when every download shares the first URL's
                // host. One differing host turns it off.
                bool isSameDomain = true;
                {
                    if (downloads.Count > 0)
                    {
                        var firstDomain = (new Uri(downloads[0].url)).Host;
                        foreach (var download in downloads)
                        {
                            var host = (new Uri(download.url)).Host;
                            if (firstDomain != host)
                            {
                                isSameDomain = false;
                                break;
                            }
                        }
                    }
                }

                // Redirection needs the manager enabled, at least one download, a single host, and
                // a CDN config that contains that host (a non-null result from SetMultiCdn).
                if (MultiCdnMgr.Instance.Enable && downloads.Count > 0 && isSameDomain)
                {
                    var cdnUrlList = SetMultiCdn(downloads[0].url);
                    needMultiCDN = cdnUrlList != null;
                    if (needMultiCDN)
                    {
                        batchDownloader.RedirectHosts(cdnUrlList);
                        batchDownloader.TrackMultiCdnCallback = new AssetDownloader.TrackMultiCdn(MultiCdnMgr.Instance.TrackMultiCdn);
                    }
                }
                
                // Kept so Cancel can stop the in-flight batch.
                _batchDownloader = batchDownloader;
            });

            if (!success)
            {
                // An out-of-space failure is raised as an IOException carrying the code 39, so
                // callers can tell it apart from the generic failure below.
                if (ProjectProxy.lastError == "NoFreeSpace")
                {
                    throw new IOException("CreationMortonUnitDownloaderDownload failed!", 39);
                }
                throw new Exception("CreationMortonUnitDownloaderDownload failed!");
            }

            // Reached only when preparation and the whole batch download succeeded.
            CloudStorage.Instance.Release();
        }

        /// <summary>
        /// Uses the same collection steps as StartDownload but downloads nothing, because it only
        /// probes whether any download is needed.
        /// </summary>
        public async VeryFS.Utilities.Async.FSTask PrepareDownload(UnitUrlData urlData, Action onPrepared = null)
        {
            Size = 0;

            _downloaders = new List<CreationMortonSolutionDownloader>();

            foreach (var chapterUrl in urlData.chapterUrlList)
            {
                if (chapterUrl is { arrangementID: > 0 })
                {
                    var assetPath = string.Format("course/{0}/morton.json", chapterUrl.arrangementID);
                    var mortonBytes = (await AssetLoader.StartLoad(assetPath).WaitForCompletion()) as TextAsset;
                    if (mortonBytes == null)
                    {
                        throw new Exception($"{TAG} error read {chapterUrl.arrangementID}.json");
                    }

                    var mortonJson = JsonMapper.ToObject(mortonBytes.text);
                    if (mortonJson == null)
                    {
                        throw new Exception($"{TAG} error parse {chapterUrl.arrangementID}.json");
                    }

                    var mortonData = new Dravilix.Morton3D.Player.Config.JsonConfig(mortonJson["data"]);
                    var questions = mortonData.ReadArray("questions").Select(i => new Question(i));
                    foreach (var q in questions)
                    {
                        var template = q.template;
                        if (template is CreationMortonQuestionTemplate creationMortonQuestionTemplate)
                        {
                            string solutionUrl = creationMortonQuestionTemplate.solutionUrl;
                            if (!string.IsNullOrEmpty(solutionUrl))
                            {
                                _downloaders.Add(new CreationMortonSolutionDownloader(solutionUrl));
                            }
                        }
                        else if (template is CodeQuestionTemplate codeQuestionTemplate)
                        {
                            if (codeQuestionTemplate.CodeCommonInfo.stageType == StageType.CreativeStage)
                            {
                                string sb3Url = codeQuestionTemplate.CodeCommonInfo.sb3Url;
                                if (!string.IsNullOrEmpty(sb3Url))
                                {
                                    _downloaders.Add(new CreationMortonSolutionDownloader(sb3Url));
                                }
                            }
                        }
                    }

                    try
                    {
                        var senses = mortonData.ReadArray("senses");
                        foreach (var s in senses)
                        {
                            var objects = s.ReadArray("senseObjects").Where(x => x.ReadString("objectType") == "3D").ToArray();
                            foreach (var o in objects)
                            {
                                var url = o.ReadString("package3dUrl", string.Empty);
                                if (!string.IsNullOrEmpty(url))
                                {
                                    _downloaders.Add(new CreationMortonSolutionDownloader(url));
                                }
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        var error = x;
                        HotLog.Debug($"{TAG}PrepareDownload read senses failed, error={error}");
                    }
                }
            }

            // 预加载
            var facade = VeryFacade.Instance;
            for (int downloaderIndex = 0; downloaderIndex < _downloaders.Count; ++downloaderIndex)
            {
                var downloader = _downloaders[downloaderIndex];
                if (await downloader.PrepareDownload() == false)
                {
                    throw new Exception("CreationMortonUnitDownloaderPrepare downloader failed!");
                }
                // Stops at the first downloader with a nonzero size. With sizes 0, 0, 500, 300,
                // only three are prepared and Size ends at 500. If all sizes are zero, all are
                // prepared and Size stays 0.
                Size += downloader.Size;
                if (Size != 0)
                {
                    break;
                }
            }

            // The release comes before the callback, so onPrepared runs after the release; an
            // exception above skips both.
            CloudStorage.Instance.Release();
            onPrepared?.Invoke();
        }

        /// <summary>
        /// The null checks let this run before any download has been set up. The batch is cancelled
        /// first, then each solution downloader in order.
        /// </summary>
        public void Cancel()
        {
            _batchDownloader?.Cancel();
            if (_downloaders != null)
            {
                for (int idx = 0; idx < _downloaders.Count; idx++)
                {
                    _downloaders[idx].Cancel();
                }
            }
        }

        public List<string> SetMultiCdn(string originalUrl)
        {
            bool found = false;
            Uri uri = new Uri(originalUrl);
            string host = uri.Host;

            List<string> cdnUrlList = null;

            List<CdnConfig> cdnConfigs = MultiCdnMgr.Instance.CdnConfigs;

            int index = 0;
            List<string> foundCdnConfigDomains = null;

            foreach (var config in cdnConfigs)
            {
                if (config.domains.Contains(host))
                {
                    // default_idx is used only when it is in range; otherwise the host's own
                    // position is used. For domains [a, b, c], host b and default_idx -1, the
                    // index is 1.
                    index = config.default_idx >= 0 && config.default_idx < config.domains.Count ? config.default_idx : config.domains.IndexOf(host);
                    foundCdnConfigDomains = config.domains;
                    found = true;
                    break;
                }
            }

            if (found)
            {
                cdnUrlList = new List<string>();
                for (int i = 0; i < foundCdnConfigDomains.Count; i++)
                {
                    string modifiedUrl = uri.Scheme + "://" + foundCdnConfigDomains[index] + "/";
                    cdnUrlList.Add(modifiedUrl);
                    // Wrap-around rotation: starting at index 1 over [a, b, c] yields b, c, a.
                    index = (index + 1) % foundCdnConfigDomains.Count;
                }
            }

            return cdnUrlList;
        }
    }
}
