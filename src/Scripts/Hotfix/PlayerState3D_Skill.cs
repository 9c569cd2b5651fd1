/*
 * Performs a list of skills in order. OnEnter keeps only arguments found in CapableSkills, keeping
 * duplicates and order, and completes at once if none remain. PlaySkillRecursively starts the
 * current skill and advances curSkillIndex: the joke, poem and tongue-twister skills speak a
 * random line from their library, while 跳舞, which has no case, plays one random dance clip. Each
 * skill's finish callback calls OnSkillComplete, which starts the next skill or calls Complete
 * after the last.
 */
using Scripts.Hotfix;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class PlayerState3D_Skill : Player3DState
    {
        // 存储技能播放队列
        private List<string> skillPlaySequence = new List<string>();
        // 能做什么 
        private string[] CapableSkills = new string[] { "讲笑话", "背唐诗", "说绕口令", "跳舞" };
         
        /// <summary>
        /// Index of the next skill to start; advanced at the end of PlaySkillRecursively, so while
        /// a skill runs it already points past it.
        /// </summary>
        private int curSkillIndex = 0;

        public override string Name => "HtSkill";

        public override void OnEnter(string[] args)
        {
            skillPlaySequence.Clear();
            if (args.Length > 0)
            {
                // 构建技能序列（仅添加有效技能）
                for (int i = 0; i < args.Length; i++)
                {
                    // Example: {"跳舞","唱歌","讲笑话","跳舞"} becomes ["跳舞","讲笑话","跳舞"]; unknown entries
                    // are dropped and repeats are kept.
                    if (CapableSkills.Contains(args[i]))
                    {
                        skillPlaySequence.Add(args[i]);
                    }
                }

                if (skillPlaySequence.Count > 0)
                {
                    curSkillIndex = 0;
                    PlaySkillRecursively();
                }
                else
                {
                    Complete();
                }
            }
            else
            {
                Complete();
            }
        }

        /// <summary>
        /// Each next skill is started from the previous skill's finish callback rather than from a
        /// loop.
        /// </summary>
        private void PlaySkillRecursively()
        {

            // An empty string marks a skill with no speech; only 跳舞 leaves it empty, because every
            // library line is non-empty.
            string skill = "";  
            switch (skillPlaySequence[curSkillIndex])
            {
                case "讲笑话":

                    // The integer Random.Range excludes its upper bound, so index stays within 0
                    // to Length-1.
                    int index = UnityEngine.Random.Range(0, jokeStringArray.Length);
                    skill = jokeStringArray[index];
                    break;
                case "背唐诗":
                    index = UnityEngine.Random.Range(0, poemStringArray.Length);
                    skill = poemStringArray[index];
                    break;
                case "说绕口令":
                    index = UnityEngine.Random.Range(0, tongueStringArray.Length);
                    skill = tongueStringArray[index];
                    break;
            }

            if (!String.IsNullOrEmpty(skill))
            {                
                //技能播放
                ttsAgent.onAudioComplete = (bool success) =>
                {
                    OnSkillComplete();
                };
                ttsAgent.onAudioStart = () =>
                {
                };
                ttsAgent.Speak(skill);
            }
            else
            {
                // Range(0, 2) returns 0 or 1, choosing between the two dance clips with equal
                // odds.
                string danceType = UnityEngine.Random.Range(0, 2) == 0 ? "dance" : "dance2";
                // Set before Play so the sequence's end leads to the next skill.
                animationSequence.OnCompleteCallback = () =>
                {
                    OnSkillComplete();
                };
                // true makes the sequence play the clip once, then cross-fade to idle and raise
                // the callback instead of looping.
                animationSequence.Play(new List<string>() { danceType }, true);
            }
            // Incremented after the skill starts; the finish callback that reads it comes later.
            curSkillIndex++;
        }


        private  void OnSkillComplete()
        {
            // Example with three skills: after the first starts the index is 1, so its finish
            // starts the second, and so on; when the third finishes the index is 3 and Complete
            // runs.
            if (curSkillIndex < skillPlaySequence.Count)
            {
                PlaySkillRecursively();
            }
            else
            {
                Complete();
            }
        }

        // 绕口令库（核心展示技能）  
        private static readonly string[] tongueStringArray = new[]
      {
        "给大家表演一个绕口令,绕口令的标题是'八百标兵奔北坡',开始表演:八百标兵奔北坡,炮兵并排北边跑,炮兵怕把标兵碰,标兵怕碰炮兵炮.",
        "给大家表演一个绕口令,绕口令的标题是'画凤凰',开始表演:粉红墙上画凤凰,凤凰画在粉红墙.红凤凰、粉凤凰,红粉凤凰、花凤凰.",
        "给大家表演一个绕口令,绕口令的标题是'四和十',开始表演:四是四,十是十.十四是十四,四十是四十.莫把四字说成十,休将十字说成四.若要分清四十和十四,经常练说十和四.",
        "给大家表演一个绕口令,绕口令的标题是'白石塔',开始表演:白石塔,白石搭.白石搭白塔,白塔白石搭.搭好白石塔,白塔白又大.",
        "给大家表演一个绕口令,绕口令的标题是'黑化肥发灰',开始表演:黑化肥发灰,灰化肥发黑.黑化肥发灰会挥发,灰化肥发挥会发黑.",
        "给大家表演一个绕口令,绕口令的标题是'数枣',开始表演:出东门过大桥,大桥底下一树枣,拿着杆子去打枣,青的多红的少,一个枣两个枣三个枣四个枣,五个枣六个枣七个枣八个枣,九个枣十个枣,这是一个绕口令一气说完才算好.",
        "给大家表演一个绕口令,绕口令的标题是'粉红衣、太空服',开始表演:华华有两件粉红衣,红红有两件太空服,华华想要太空服,红红想穿粉红衣.华华送红红一件粉红衣,红红给华华一件太空服,她们每人都有一件粉红衣和一件太空服.",
        "给大家表演一个绕口令,绕口令的标题是'灰拌粪',开始表演:门外一堆粪,门里一堆灰,灰拌粪,粪拌灰,是灰肥似粪,还是粪肥似灰.",
        "给大家表演一个绕口令,绕口令的标题是'大兔和小兔',开始表演:大兔肚子大,小兔肚子小,大兔比小兔肚子大,小兔比大兔肚子小.",
        "给大家表演一个绕口令,绕口令的标题是'楼头吊刀',开始表演:楼头倒吊短单刀,单刀刀倒楼头吊,盗贼楼头盗单刀,对对单刀掉到道.",
        "给大家表演一个绕口令,绕口令的标题是'妞妞和牛牛',开始表演:牛牛要吃河边柳,妞妞护柳要赶牛牛,牛扭头瞅妞妞,妞妞扭牛牛更牛,牛牛要顶妞妞,妞妞捡起小石头,吓得牛牛扭头溜.",
        "给大家表演一个绕口令,绕口令的标题是'鹅过河',开始表演:哥哥弟弟坡前坐,坡上卧着一只鹅,坡下流着一条河,哥哥说:宽宽的河,弟弟说:白白的鹅,鹅要过河,河要渡鹅,不知是鹅过河,还是河渡鹅.",
        "给大家表演一个绕口令,绕口令的标题是'猫吃桃',开始表演:河边有座窑,窑上有个槽,槽里放件袍,袍包个桃.对岸有只猫,想吃窑上槽里袍包桃,可惜岸上没有桥.过不了河,上不了窑,够不着槽,咬不住袍,吃不到桃",
        "给大家表演一个绕口令,绕口令的标题是'斗放豆',开始表演:黑豆放在黑斗里,黑斗里边放黑豆.黑豆放黑斗,黑斗放黑豆.不知黑豆放黑斗,还是黑斗放黑豆.",
      };

        // 背唐诗库（展示文学素养）  
        private static readonly string[] poemStringArray = new[]
        {
        "今天给大家表演背古诗,这是一首关于白鹅的诗,题目是'咏鹅',诗的内容是鹅,鹅,鹅,曲项向天歌.白毛浮绿水,红掌拨清波.",
        "今天给大家表演背古诗,这是一首关于春天早晨的诗,题目是'春晓',诗的内容是春眠不觉晓,处处闻啼鸟.夜来风雨声,花落知多少.",
        "今天给大家表演背古诗,这是一首关于思念家乡的诗,题目是'静夜思',诗的内容是床前明月光,疑是地上霜.举头望明月,低头思故乡.",
        "今天给大家表演背古诗,这是一首关于珍惜粮食的诗,题目是'悯农（其二）',诗的内容是锄禾日当午,汗滴禾下土.谁知盘中餐,粒粒皆辛苦.",
        "今天给大家表演背古诗,这是一首关于儿童钓鱼的诗,题目是'小儿垂钓',诗的内容是蓬头稚子学垂纶,侧坐莓苔草映身.路人借问遥招手,怕得鱼惊不应人.",
        "今天给大家表演背古诗,这是一首关于春天柳树的诗,题目是'咏柳',诗的内容是碧玉妆成一树高,万条垂下绿丝绦.不知细叶谁裁出,二月春风似剪刀.",
        "今天给大家表演背古诗,这是一首关于放风筝的诗,题目是'村居',诗的内容是草长莺飞二月天,拂堤杨柳醉春烟.儿童散学归来早,忙趁东风放纸鸢.",
        "今天给大家表演背古诗,这是一首关于登高望远的诗,题目是'登鹳雀楼',诗的内容是白日依山尽,黄河入海流.欲穷千里目,更上一层楼.",
        "今天给大家表演背古诗,这是一首关于儿童追蝴蝶的诗,题目是'宿新市徐公店',诗的内容是篱落疏疏一径深,树头新绿未成阴.儿童急走追黄蝶,飞入菜花无处寻.",
        "今天给大家表演背古诗,这是一首关于冬天雪景的诗,题目是'江雪',诗的内容是千山鸟飞绝,万径人踪灭.孤舟蓑笠翁,独钓寒江雪.",
      };

        // 讲笑话库（展示娱乐能力）  
        private static readonly string[] jokeStringArray = new[]
        {
        "今天给大家讲个笑话,你知道为什么企鹅的肚子是白色的？因为如果它把背翻过来,你就分不清哪边是肚子了.",
        "今天给大家讲个笑话,一块五分熟的牛排和一块三分熟的牛排在街上相遇,为什么它们不打招呼？因为它们不熟.",
        "今天给大家讲个笑话,你知道为什么超人不穿防弹衣？因为子弹会拐弯说:'老板,我找超人.'",
        "今天给大家讲个笑话,小明对妈妈说:'妈妈,我想换个英文名字.' 妈妈说:'好啊,你想叫什么？' 小明说:'我叫Wi-Fi,这样大家就都离不开我了.'",
        "今天给大家讲个笑话,一只北极熊闲着没事,就开始拔自己的毛.一根,两根,三根……最后它说:'好冷啊！' 原来它在拔毛.",
        "今天给大家讲个笑话,有一天,钥匙不见了,锁怎么也打不开.最后,钥匙在门后说:'你先转一下啊！'",
        "今天给大家讲个笑话,你知道为什么数学书总是很忧郁吗？因为它有太多的问题了.",
        "今天给大家讲个笑话,小明走路摔了一跤,他爸爸告诉他:'从哪里跌倒,就从哪里爬起来.' 结果小明又在同一个地方摔了一跤.",
        "今天给大家讲个笑话,你知道为什么飞机撞不到星星吗？因为星星会闪呀！'",
        "今天给大家讲个笑话,鲨鱼吃下了整个绿豆,结果它变成了绿豆鲨.",
        "今天给大家讲个笑话,有一天,一颗红豆和一颗绿豆结婚了,绿豆发现自己怀孕了,红豆说:天啊！难道是……朱古力豆？",
        "今天给大家讲个笑话,为什么篮球很容易分手？因为它老是被人传来传去.",
        "今天给大家讲个笑话,你知道什么动物最容易摔到吗？是狐狸！因为它狡猾！",
      };
    }

}
