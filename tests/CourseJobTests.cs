/*
 * Drives the running app end to end. Each test prepares its run data, starts an AppRun scenario,
 * signs in and issues "click" or "type" commands on widget paths. It then waits for text in the
 * printed widget tree or the log, and checks the recorded requests, each a line that starts with
 * method, host and path. The helpers write files before Start: served course packages whose
 * checklist carries the file's MD5 and size, and persistent data that makes the launcher pick the
 * old home page. One test instead runs CourseRequestTask in process against a package already kept
 * on disk.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Scripts.Hotfix;
using VeryFS.Framework.Runtime;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// The courses from the start: the lessons tab's catalogue (subjects, levels, units), an
    /// activity category's lessons, a unit's chapters, a chapter started with its package
    /// downloaded and handed to the course player, the update offered at start, and the old home
    /// page's class centre (levels, units, a unit downloaded into its chapters).
    /// </summary>
    public class CourseJobTests
    {
        /// <summary>
        /// LessonsTab is a whole command, while the other paths get "click " prepended where used.
        /// In these paths "#n" picks a child by zero-based position, so "#1/list/#2" is row #1's
        /// third unit, Unit 3.
        /// </summary>
        private const string LessonsTab = "click HomepageView.Universal/root/tabCom/tabList/n1";
        private const string UnitRows = "HomepageView.Universal/root/contentList/n1/listCom/common/NormalLesson/listCom";
        private const string Chapters = "PopupLessonChapterView.Universal/PopupLessonChapterView/listCom/list";
        private const string ActivityCards = "HomepageView.Universal/root/contentList/n1/listCom/activity/ActivityClass/list";

        [Fact]
        public void TheLessonsTabListsTheLevelsAndUnitsOfTheAnswersALockedUnitOnlyHintsAndAUnitOfAClassOpens()
        {
            using (var app = new AppRun("courses"))
            {
                app.Start();
                app.SignIn();
                app.Do(LessonsTab);

                // WaitFor returns the tree snapshot in which the awaited text first appeared, and
                // the checks below search that snapshot, so they need the whole list drawn by the
                // time Unit 5 is.
                string tree = app.WaitFor("unitName [GTextField] \"Unit 5: Music Box\"");
                Assert.Contains("levelName [GTextField] \"Scratch Basics L1\"", tree);
                Assert.Contains("levelName [GTextField] \"Scratch Basics L2\"", tree);
                Assert.Contains("teacherName [GTextField] \"Ms. Zhou\"", tree);
                foreach (string unit in new[] { "Unit 1: Meet the Cat", "Unit 2: Make the Cat Dance", "Unit 3: A Maze Game", "Unit 4: Paint with Pen" })
                {
                    Assert.Contains("unitName [GTextField] \"" + unit + "\"", tree);
                }
                Assert.Contains("bigSubjects [GComboBox] \"Scratch\"", tree);
                // Both filters must sit in the same courseList body: subject 17 and category 10,
                // each sent as a JSON array.
                Assert.Contains(app.Requests, r => r.StartsWith("POST api.eduapp.example /einstein-logic/v5/courseList ") && r.Contains("\"subjectIds\":[17]") && r.Contains("\"courseCategoryIds\":[10]"));
                // userId 10001 is the signed-in user, and the trailing "&" requires more query
                // parameters after courseIds.
                Assert.Contains(app.Requests, r => r.StartsWith("GET api.eduapp.example /einstein-logic/v5/units?userId=10001&courseIds=101&"));

                // Unit 3 is locked and has no open time: the code's own hint, and no unit is fetched.
                app.Do("click " + UnitRows + "/#1/list/#2");
                // The hint is matched as the exact string the code shows, and the negative check
                // after it only covers requests recorded up to that moment.
                app.WaitFor("项目还未解锁,请耐心等待");
                Assert.DoesNotContain(app.Requests, r => r.Contains("/unit-item-fetch"));

                // Unit 1 is of class 3301: its chapters open once the class's link-mic mark is read.
                app.Do("click " + UnitRows + "/#1/list/#0");
                // Two leading spaces match the window at its top-level indent in the tree rather
                // than a deeper node with the same name; 60 lengthens the wait for the link-mark
                // request.
                app.WaitFor("  PopupLessonChapterView.Universal [", 60);
                Assert.Contains(app.Requests, r => r.StartsWith("GET im.school.example /onlineclass-teacher-side/v1/gwpub/linkTag?classId=3301&userId=10001 "));
                // The log line ties together the class, the unit's sequence 1, the key that is
                // read and the mark value 2 it returned.
                Assert.Contains("FetchLinkTagAsync classId=3301 unitSequence=1 key=lesson1LinkMic linkTag=2", app.Output);
            }
        }

        [Fact]
        public void TheActivitiesTabShowsItsLessonsALockedOneOnlyHintsAndAnUnlockedOneIsAttendedAndEntered()
        {
            using (var app = new AppRun("courses"))
            {
                app.Start();
                app.SignIn();
                app.Do(LessonsTab);
                app.WaitFor("HomepageView_ccDatasItem [GButton] \"Game jams\"");
                // The second category item is clicked once "Game jams" is drawn; the request
                // checked below shows that it loads category 41 of type 3 for subject 17.
                app.Do("click HomepageView.Universal/root/contentList/n1/subjects/ccDataCom/ccDatas/#1");

                string tree = app.WaitFor("class_name [GTextField] \"Reindeer Rescue\"");
                Assert.Contains("class_name [GTextField] \"Snowman Maker\"", tree);
                // The lock text belongs to the other card: the pattern below requires Snowman
                // Maker's name to be followed directly by a hidden txt_lock.
                Assert.Contains("txt_lock [GTextField] \"完成L1-4后30分钟解锁\"", tree);
                // Carriage returns are stripped so that the "\n" in the pattern matches whatever
                // line ending the tree uses.
                Assert.Matches("class_name \\[GTextField\\] \"Snowman Maker\"\n *txt_lock \\[GTextField\\] hidden\n", tree.Replace("\r", ""));
                Assert.Contains(app.Requests, r => r.StartsWith("GET api.eduapp.example /einstein-logic/v5/extended/lessons?userId=10001&categoryId=41&subjectId=17&categoryType=3&"));

                // Card #1 is the locked one: its hint appears and no attendance POST is sent,
                // while card #0 below is attended.
                app.Do("click " + ActivityCards + "/#1/body");
                app.WaitFor("项目暂未解锁，请耐心等待");
                Assert.DoesNotContain(app.Requests, r => r.Contains("/userExtendedLesson"));

                // The unlocked one is attended, then its chapters open under its name.
                app.Do("click " + ActivityCards + "/#0/body");
                // The six-space indent matches the chapter view's name field, which here shows the
                // lesson's name.
                app.WaitFor("      name [GTextField] \"Snowman Maker\"", 60);
                Assert.Contains(app.Requests, r => r.StartsWith("POST api.eduapp.example /einstein-logic/v1/userExtendedLesson?userId=10001&categoryId=41&extendedLessonId=901 "));
                // The lesson is tied to unit 3001, whose items are fetched from the room service
                // before its chapters are shown.
                Assert.Contains(app.Requests, r => r.StartsWith("POST room.eduapp.example /live-service/v2/gwpub/course/unit-item-fetch ") && r.Contains("\"unitId\":3001"));
            }
        }

        [Fact]
        public void AChapterOfAUnitIsDownloadedUnpackedAndHandedToTheCoursePlayer()
        {
            using (var app = new AppRun("courses"))
            {
                // The packages are written into the served data before Start, one for each of the
                // unit's three arrangements, each with a checklist built from its own bytes.
                foreach (int arrangementId in new[] { 501, 502, 503 })
                {
                    MakePackage(app.Data, arrangementId);
                }
                app.Start();
                app.SignIn();
                app.Do(LessonsTab);
                app.WaitFor("unitName [GTextField] \"Unit 2: Make the Cat Dance\"");
                app.Do("click " + UnitRows + "/#1/list/#1");

                string chapters = app.WaitFor("name [GTextField] \"Make It Dance\"", 60);
                Assert.Contains(app.Requests, r => r.StartsWith("POST room.eduapp.example /live-service/v2/gwpub/course/unit-item-fetch ") && r.Contains("\"unitId\":1002"));
                Assert.Contains(app.Requests, r => r.StartsWith("GET api.eduapp.example /einstein-logic/v1/listProgress?") && r.Contains("unitIds=1002"));
                // In each chapter row, the name is followed at a twelve-space indent by its state
                // text; stripping carriage returns lets the "\n" match.
                Assert.Contains("name [GTextField] \"Warm-up: the Stage\"\n            stateTxt [GTextField] \"已完成\"", chapters.Replace("\r", ""));
                Assert.Contains("name [GTextField] \"Make It Dance\"\n            stateTxt [GTextField] \"继续\"", chapters.Replace("\r", ""));

                // Chapter #2 is the third row, Make It Dance, of arrangement 502. Its morton.json
                // is awaited, while the loop below shows that every arrangement's checklist was
                // requested.
                app.Do("click " + Chapters + "/#2");
                app.WaitForRequest("GET cdn.example /course/502/morton.json");
                // The Finished line is logged once the task has prepared the whole unit, so the
                // kept files are only compared after it.
                app.WaitForOutput("[CourseRequestTask]Finished, unitId=1002", 60);
                foreach (int arrangementId in new[] { 501, 502, 503 })
                {
                    Assert.Contains(app.Requests, r => r.StartsWith("GET cdn.example /course/" + arrangementId + "/checklist "));
                    // Each kept copy lies under persistent/Bundles/Windows/course/<id> and must
                    // read the same as the file served from the data folder.
                    string kept = Path.Combine(app.RunData, "persistent", "Bundles", "Windows", "course", arrangementId.ToString(), "morton.json");
                    Assert.Equal(File.ReadAllText(Path.Combine(app.Data, "course", arrangementId.ToString(), "morton.json")), File.ReadAllText(kept));
                }
                // The player is started with morton 502 and chapter 10022, the clicked chapter,
                // and the failure prompt never shows.
                Assert.Contains("[AppTrack]-StartMortonCommand:mortonId:502,chapterId:10022", app.Output);
                Assert.DoesNotContain("准备课包失败", app.Output);
            }
        }

        [Fact]
        public void AChapterWhosePackageIsNotThereShowsTheCodesErrorAndGoesBackHome()
        {
            using (var app = new AppRun("courses"))
            {
                // No packages are made here, so the first arrangement's checklist, 501, is
                // requested and found missing. Preparation stops before any morton.json is
                // fetched, and the error box opens.
                app.Start();
                app.SignIn();
                app.Do(LessonsTab);
                app.WaitFor("unitName [GTextField] \"Unit 2: Make the Cat Dance\"");
                app.Do("click " + UnitRows + "/#1/list/#1");
                app.WaitFor("name [GTextField] \"Make It Dance\"", 60);
                app.Do("click " + Chapters + "/#2");

                string tree = app.WaitFor("prompt [GTextField] \"准备课包失败\"", 60);
                Assert.Contains("MsgBox.Common [MsgBoxWindow]", tree);
                Assert.Contains(app.Requests, r => r.StartsWith("GET cdn.example /course/501/checklist "));
                Assert.DoesNotContain(app.Requests, r => r.Contains("/morton.json"));

                // Confirming the box makes the start command go back, logged as GoBack, and the
                // box is gone from the next tree.
                app.Do("click MsgBox.Common/MsgBox/okButton");
                app.WaitForOutput("[AppTrack]-[StartMortonCommand]:GoBack", 60);
                Assert.DoesNotContain("MsgBox.Common [MsgBoxWindow]", app.Tree());
            }
        }

        [Fact]
        public void ANewerVersionAtStartIsOfferedInTheUpdatePopup()
        {
            using (var app = new AppRun("update-offered"))
            {
                // Sign-in is typed out step by step, the same steps SignInToTheOldHomePage takes,
                // so that the update popup can be awaited instead of a home page.
                app.Start();
                app.WaitFor("PopupProtocol.Common [PopupWindow]");
                app.Do("click PopupProtocol.Common/PopupProtocol/agreeButton");
                app.Do("type Login.Universal/loginInput/inputPhone 13800001111");
                app.Do("click Login.Universal/loginInput/checkAgree");
                app.Do("type Login.Universal/loginInput/inputVeryfyCode 123456");
                app.Do("click Login.Universal/loginInput/btnLoginWithCode");

                // The lobby waits for the answer: the home page opens only once the offer is closed.
                string tree = app.WaitFor("PopupUpdate.Common [PopupWindow]", 60);
                Assert.Contains("title [GTextField] \"发现新版本 99.1.0\"", tree);
                Assert.DoesNotContain("HomepageView.Universal", tree);
                // The offer comes from the update endpoint that is requested at start.
                Assert.Contains(app.Requests, r => r.StartsWith("GET morton.sample-edu.example /debug-tool/update"));

                app.Do("click PopupUpdate.Common/PopupUpdate/closeButton");
                // After the close, the home page appears at top-level indent and the popup is no
                // longer in the tree.
                tree = app.WaitFor("  HomepageView.Universal [", 60);
                Assert.DoesNotContain("PopupUpdate.Common [PopupWindow]", tree);
            }
        }

        [Fact]
        public void OnTheOldHomePageTheClassCentreListsTheLevelsAndUnitsAndAUnitIsDownloadedIntoItsChapters()
        {
            using (var app = new AppRun("courses"))
            {
                // OldHomePage writes its files before Start, because the launcher reads them when
                // the app starts; its return value is the persistent folder checked at the end.
                string persistent = OldHomePage(app);
                foreach (int arrangementId in new[] { 501, 502, 503 })
                {
                    MakePackage(app.Data, arrangementId);
                }
                app.Start();
                SignInToTheOldHomePage(app);
                app.Do("click Main.Main/btn_study");
                string tree = app.WaitFor("lab_unitName [GTextField] \"Unit 3: A Maze for the Cat\"", 60);
                Assert.Contains("title [GLabel] \"Scratch Basics\"", tree);
                Assert.Contains("btn_changeLevel [GButton] \"Scratch Basics L1\"", tree);
                Assert.Contains("lab_unitName [GTextField] \"Unit 1: Meet the Cat\"", tree);
                Assert.Contains(app.Requests, r => r.StartsWith("POST morton.sample-edu.example /kids-app-api/v2/course.recommend.unit "));
                // The class centre asks for the recommended unit, then for the units related to
                // level 101, the first level shown.
                Assert.Contains(app.Requests, r => r.StartsWith("GET api.eduapp.example /courseware/course/list-related-unit ") && r.Contains("\"levelId\":101"));

                app.Do("click ClassCenter2.Main/btn_changeLevel");
                tree = app.WaitFor("PopupSelectLevel.Main [PopupWindow]");
                Assert.Contains("PopupSelectLevel_item [GButton] \"Scratch Games\"", tree);
                Assert.Contains("PopupSelectLevel_item [GButton] \"Scratch Basics L3\"", tree);
                // Item #1 of the level list is Scratch Basics L2, which the change-level button
                // then shows.
                app.Do("click PopupSelectLevel.Main/PopupSelectLevel/list_level/#1");
                app.WaitFor("btn_changeLevel [GButton] \"Scratch Basics L2\"");

                // Unit 3 is locked: the code's own hint, and nothing is fetched.
                app.Do("click ClassCenter2.Main/unitList/2/body");
                // The click's log line and the hint's log line must be adjacent, so the hint is
                // the direct result of that click.
                app.WaitForOutput("OnUnitItemClick Unit 3: A Maze for the Cat unitId:1003\n[Log] [Hint] ", 60);
                Assert.DoesNotContain("EnterMortonUnitCommand", app.Output);

                app.Do("click ClassCenter2.Main/unitList/1/body");
                // Unit 2 goes through the download popup, which registers, downloads and navigates
                // back before the unit detail with its chapters opens.
                tree = app.WaitFor("  UnitDetail.Main [GComponent]", 60);
                Assert.Contains("title [GLabel] \"Unit 2: Make the Cat Dance\"", tree);
                Assert.Contains("name [GTextField] \"Practice: a Dance Party\"", tree);
                Assert.Contains("[AppTrack]-PopupDownloadMediator:OnRegister", app.Output);
                Assert.Contains("[PopupDownloadMediator] download end navbacktask complete", app.Output);
                // All three packages end up kept in the persistent folder that OldHomePage
                // returned.
                foreach (int arrangementId in new[] { 501, 502, 503 })
                {
                    string kept = Path.Combine(persistent, "Bundles", "Windows", "course", arrangementId.ToString(), "morton.json");
                    Assert.True(File.Exists(kept));
                }
            }
        }

        [Fact]
        public void InTheClassCentreAUnitWhosePackagesAreNotThereShowsTheCodesNetworkError()
        {
            using (var app = new AppRun("courses"))
            {
                // The old home page is prepared but no package is made, so reading the first
                // package, 501, fails.
                OldHomePage(app);
                app.Start();
                SignInToTheOldHomePage(app);
                app.Do("click Main.Main/btn_study");
                app.WaitFor("lab_unitName [GTextField] \"Unit 2: Make the Cat Dance\"", 60);

                app.Do("click ClassCenter2.Main/unitList/1/body");
                // The prompt is matched by its start only; the unit detail never opens, and the
                // downloader logs the failed read.
                string tree = app.WaitFor("prompt [GTextField] \"网络出小差了", 60);
                Assert.Contains("MsgBox.Common [MsgBoxWindow]", tree);
                Assert.Contains(app.Requests, r => r.StartsWith("GET cdn.example /course/501/checklist "));
                Assert.DoesNotContain("UnitDetail.Main", tree);
                Assert.Contains("CreationMortonUnitDownloader error read 501.json", app.Output);
            }
        }

        [Fact]
        public void InTheClassCentreAUnitWithAPackageOfNoArrangementShowsTheErrorAndCanBeOpenedAgain()
        {
            using (var app = new AppRun("courses"))
            {
                // The served unit-item-fetch is edited before OldHomePage copies the same file
                // into the config table, so arrangement 503 becomes 0 in both the served answer
                // and the table.
                string fetch = Path.Combine(app.Data, "live-service", "v2", "gwpub", "course", "unit-item-fetch.json");
                File.WriteAllText(fetch, File.ReadAllText(fetch).Replace("\"arrangementId\": 503", "\"arrangementId\": 0"));
                OldHomePage(app);
                app.Start();
                SignInToTheOldHomePage(app);
                app.Do("click Main.Main/btn_study");
                app.WaitFor("lab_unitName [GTextField] \"Unit 2: Make the Cat Dance\"", 60);

                app.Do("click ClassCenter2.Main/unitList/1/body");
                // The closing quote after arrangementId:0 anchors the match to the end of the
                // prompt's text.
                string tree = app.WaitFor("UnitId:1002 arrangementId:0\"", 60);
                Assert.Contains("MsgBox.Common [MsgBoxWindow]", tree);
                Assert.DoesNotContain("UnitDetail.Main", tree);
                app.Do("click MsgBox.Common/MsgBox/okButton");

                // The unit is not left loading: a second click enters it again and meets the same error.
                int from = app.Output.Length;
                app.Do("click ClassCenter2.Main/unitList/1/body");
                // The download is counted again, at 3 packages, so the unit is really entered
                // again, and the repeat-enter message never appears.
                app.WaitForOutput("download Count=3,platformName=Windows", 60, from);
                app.WaitFor("UnitId:1002 arrangementId:0\"", 60);
                Assert.DoesNotContain("repeat enter morton unit", app.Output);
            }
        }

        [Fact]
        public void AUnitWhosePackageIsKeptIsNotFetchedAgain()
        {
            // Runs in process, not through AppRun. Arrangement 9501 is used only here, so its
            // folder under the persistent bundles cannot clash with the scenario's packages.
            TestApp.Register();
            const int arrangementId = 9501;
            string chapterUrl = "https://cdn.example/course/" + arrangementId + "/";
            string folder = ResourceModule.PersistentDataPath + ResourceModule.BundlesPathRelative + "course/" + arrangementId + "/";
            Directory.CreateDirectory(folder);
            byte[] morton = Encoding.UTF8.GetBytes("{\"data\": {\"questions\": [], \"senses\": []}}");
            // The kept package consists of the file, a checklist whose MD5 and size come from its
            // bytes, and an __id__ file that holds the arrangement.
            File.WriteAllBytes(folder + "morton.json", morton);
            File.WriteAllBytes(folder + "checklist", Checklist(arrangementId, morton));
            File.WriteAllText(folder + "__id__", arrangementId.ToString());

            // The smallest unit the task walks: one part with one learning-link chapter of
            // arrangement 9501, and one zip for the current platform pointing at the package's
            // address.
            var unit = new UnitItemMoton { unitId = 9500, detailInfo = new UnitItemDetailInfo() };
            var part = new Part();
            var chapter = new MortonUnitChapter { id = 95001, arrangementId = arrangementId, itemType = ChapterLearningType.LEARNING_LINK };
            chapter.normalZipList.Add(new NormalZip { path = chapterUrl, type = ResourceModule.PlatformName });
            part.chapters.Add(chapter);
            unit.detailInfo.parts.Add(part);

            try
            {
                // Prepare runs as a task that completes through engine frames; up to 30 ticks of
                // 1/30 give it one simulated unit of time.
                var prepare = new CourseRequestTask(unit).Prepare(true).AsTask();
                for (int i = 0; i < 30 && !prepare.IsCompleted; i++)
                {
                    UnityEngine.EngineLoop.Tick(1f / 30f);
                }

                Assert.True(prepare.IsCompleted);
                // Since every kept file matches its checklist, preparation ends with NoDownload.
                Assert.Equal(CourseRequestTask.PrepareResult.NoDownload, prepare.Result);
            }
            finally
            {
                // The folder is deleted even when an assertion fails, so a later run does not find
                // the package already kept.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Makes the run data of a user for whom the launcher picks the old home page (A/B
        /// experiment 5) and who holds the app's config table of subject 17's units (it comes with
        /// the resources: unit 1002 as the room server describes it). Gives the persistent folder.
        /// </summary>
        internal static string OldHomePage(AppRun app)
        {
            // Eighty batch flags with only index 5 set are written as a JSON array of true and
            // false into version-switcher.json.
            bool[] batch = new bool[80];
            batch[5] = true;
            string persistent = Path.Combine(app.RunData, "persistent");
            Directory.CreateDirectory(Path.Combine(persistent, "config"));
            File.WriteAllText(Path.Combine(persistent, "version-switcher.json"),
                "{\"abTestBatchGroup\": [" + string.Join(",", Array.ConvertAll(batch, b => b ? "true" : "false")) + "]}");
            string unit = File.ReadAllText(Path.Combine(app.Data, "live-service", "v2", "gwpub", "course", "unit-item-fetch.json"));
            // The data object of the served unit-item-fetch answer, wrapped in a one-element
            // array, becomes unit_detail_17.json, so any edit to the served file must happen
            // before this call.
            File.WriteAllText(Path.Combine(persistent, "config", "unit_detail_17.json"), "[" + LitJson.JsonMapper.ToObject(unit)["data"].ToJson() + "]");
            return persistent;
        }

        /// <summary>
        /// Accepts the protocol, types the phone number, ticks the agreement, types the code and
        /// logs in. It then waits up to 60 for Main.Main at top-level indent instead of the new
        /// home page.
        /// </summary>
        internal static void SignInToTheOldHomePage(AppRun app)
        {
            app.WaitFor("PopupProtocol.Common [PopupWindow]");
            app.Do("click PopupProtocol.Common/PopupProtocol/agreeButton");
            app.Do("type Login.Universal/loginInput/inputPhone 13800001111");
            app.Do("click Login.Universal/loginInput/checkAgree");
            app.Do("type Login.Universal/loginInput/inputVeryfyCode 123456");
            app.Do("click Login.Universal/loginInput/btnLoginWithCode");
            app.WaitFor("  Main.Main [GComponent]", 60);
        }

        /// <summary>A chapter's package as the server serves it: its checklist and the file it lists.</summary>
        internal static void MakePackage(string data, int arrangementId)
        {
            string folder = Path.Combine(data, "course", arrangementId.ToString());
            Directory.CreateDirectory(folder);
            // Each arrangement's morton.json includes its own id, so the three files differ and
            // the kept copies can be told apart.
            byte[] morton = Encoding.UTF8.GetBytes("{\"data\": {\"id\": " + arrangementId + ", \"questions\": [], \"senses\": []}}");
            File.WriteAllBytes(Path.Combine(folder, "morton.json"), morton);
            File.WriteAllBytes(Path.Combine(folder, "checklist"), Checklist(arrangementId, morton));
        }

        /// <summary>
        /// The checklist lists one bundle, course/&lt;id&gt;/morton.json, with the lowercase hex
        /// MD5 of the bytes and their length; a 40-byte file gives "size": 40.
        /// </summary>
        private static byte[] Checklist(int arrangementId, byte[] morton)
        {
            string hash = Convert.ToHexString(MD5.HashData(morton)).ToLowerInvariant();
            return Encoding.UTF8.GetBytes("{\"bundles\": [{\"name\": \"course/" + arrangementId + "/morton.json\", \"hash\": \"" + hash + "\", \"size\": " + morton.Length + "}]}");
        }

    }
}
