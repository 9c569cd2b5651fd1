/*
 * Builds a test scene for the image error-finding component. A fixed-size container with a white
 * background is added to the UI root, and a panel from the "FindError" package is stretched over
 * it. An ImageFindError is then created on that panel, given a callback that only logs, and
 * initialized with one picture and three hot zones.
 */
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;


namespace Scripts.Hotfix
{
    public class TestImageFindError
    {
        /// <summary>
        /// Each call to TestImageFindCodeFault replaces this with a new instance; the earlier
        /// container stays attached to GRoot.
        /// </summary>
        private static ImageFindError _imageFindError;

        public static void TestImageFindCodeFault()
        {
            // 创建容器并添加到根节点（放大场景方便调试）
            var rootContainer = UIObjectFactory.NewObject(ObjectType.Component).asCom;
            rootContainer.size = new Vector2(1856, 898);
            GRoot.inst.AddChild(rootContainer);

            // 白色背景
            var bg = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
            bg.DrawRect(rootContainer.width, rootContainer.height, 0, Color.white, Color.white);
            // Index 0 puts the background beneath later children, so the panel added below draws
            // on top of it.
            rootContainer.AddChildAt(bg, 0);

            // 创建图片查错面板
            var findErrorPanel = UIPackage.CreateObject("FindError", "ContentContainer").asCom;
            // Copies the container's 1856×898 size so the panel covers the whole background.
            findErrorPanel.size = rootContainer.size;
            rootContainer.AddChild(findErrorPanel);

            // 初始化组件
            _imageFindError = new ImageFindError(findErrorPanel);
            // The handler only writes a debug log.
            _imageFindError.OnComplete = () =>
            {
                HotLog.Debug("[QuestionFindError] 恭喜！所有图片错误已找完");
            };
            // 配置测试数据
            var config = new ImageFindErrorInitConfig
            {
                displayMode = "IMAGE",
                pictures = new List<PictureData>
                {
                    new PictureData
                    {
                        webPictureUrl = "http://cdn.sample-host.example/assets/exam_IMAGE/1765269556058/f20ae414-3dd8-4640-84d1-54ce37f86d40.png",
                        uuid = "99fc0aee-1958-45b9-824c-d81b3400707d"
                    }
                },
                hotZones = new List<HotZoneData>
                {
                    // 正确热区（左侧）
                    new HotZoneData
                    {
                        // Only hz_002 and hz_003 set linkGroupId, both to "groupA"; this zone
                        // leaves it at its default.
                        id = "hz_001",
                        x = 100,  // 绝对坐标
                        y = 100,
                        width = 80,
                        height = 80
                    },
                    // 错误区A（中间）
                    new HotZoneData
                    {
                        id = "hz_002",
                        x = 300,
                        y = 150,
                        width = 100,
                        height = 100,
                        linkGroupId = "groupA"
                    },
                    // 错误区A-副
                    new HotZoneData
                    {
                        id = "hz_003",
                        x = 500,
                        y = 400,
                        width = 60,
                        height = 60,
                        linkGroupId = "groupA"
                    }
                }
            };

            // Runs last, after the panel is sized and attached and OnComplete is assigned.
            _imageFindError.Init(config);
            
        }


    }
}
