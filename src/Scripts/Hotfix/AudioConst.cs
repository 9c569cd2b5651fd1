// ReSharper disable once CheckNamespace
namespace Scripts.Hotfix
{
    /// <summary>
    /// Holds the relative paths of audio clips as string constants, so callers name a clip instead
    /// of repeating its path. Every path sits under the audio folder and ends in .mp3. Because
    /// these are const, the values are compiled into each caller, so changing a path means
    /// rebuilding the code that uses it.
    /// </summary>
    public class AudioConst
    {
        public const string OneStar = "audio/oneStar.mp3";
        public const string TwoStar = "audio/twoStars.mp3";
        public const string ThreeStar = "audio/threeStars.mp3";
        public const string DuiHaoGouXuan = "audio/duiHaoAppear.mp3";
        public const string NumberIncrease = "audio/numberIncrease.mp3";
        public const string ManFen = "audio/manfen.mp3";
        public const string PaiHangBangStars = "audio/xiaoxingxing.mp3";
        public const string Eyecare = "audio/guard-start.mp3";
        public const string Sb3Pass = "audio/sb3Pass.mp3";
        public const string OpenGift = "audio/open_gift.mp3";
        public const string diyKeyboard = "audio/diykeyboard.mp3";
        /// <summary>
        /// This and the next five paths point into the goldReward subfolder and use non-ASCII file
        /// names, so renaming one of those assets means editing its string here to match exactly.
        /// </summary>
        public const string LiWuXingXingYinXiao = "audio/goldReward/礼物星星音效.mp3";
        public const string KaiLiHe = "audio/goldReward/开礼盒.mp3";
        public const string JinDuTiaoZengZhang = "audio/goldReward/进度条增长.mp3";
        public const string ZengJiaJinBi = "audio/goldReward/增加金币.mp3";
        public const string JinDuTiaoHuoDeLiHe = "audio/goldReward/进度弹窗获取礼盒.mp3";
        public const string JinDuTiaoKaiLiHe = "audio/goldReward/进度条开礼盒.mp3";
        public const string TaiBangLe = "audio/taibangle.mp3";
        public const string ZaiXiangXiang = "audio/zaixiangxiang.mp3";
        public const string RecordSubmitFeedback = "audio/record/recordreward.mp3";
        public const string CountDownAudio = "audio/321.mp3";
        public const string CountDownAudio_5 = "audio/54321.mp3";
    }
}
