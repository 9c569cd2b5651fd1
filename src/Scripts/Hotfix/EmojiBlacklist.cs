using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Emoji黑名单管理类
    /// </summary>
    public static class EmojiBlacklist
    {
        /// <summary>
        /// 黑名单Emoji映射 - {Unicode编码: Emoji字符}
        /// </summary>
        public static readonly Dictionary<string, string> BlacklistEmojis = new Dictionary<string, string>
        {
            // 武器类
            {"U+1F52A", "🔪"}, // 刀
            {"U+1F5E1", "🗡\uFE0F"}, // 匕首
            {"U+2694", "⚔\uFE0F"}, // 剑
            {"U+1F52B", "🔫"}, // 枪
            {"U+1FA93", "🪓"}, // 斧头
            {"U+1F4A3", "💣"}, // 炸弹
            {"U+1F9E8", "🧨"}, // 炸药
            {"U+1F3F9", "🏹"}, // 弓箭
            {"U+1F6E1", "🛡\uFE0F"}, // 盾牌
            
            // 暴力血腥类
            {"U+1FA78", "🩸"}, // 滴血
            {"U+2620", "☠\uFE0F"}, // 骷髅
            {"U+1F480", "💀"}, // 骷髅
            
            // 酒精类
            {"U+1F6AC", "🚬"}, // 香烟
            {"U+1F377", "🍷"}, // 红酒
            {"U+1F378", "🍸"}, // 鸡尾酒
            {"U+1F379", "🍹"}, // 热带饮料
            {"U+1F37A", "🍺"}, // 啤酒
            {"U+1F37B", "🍻"}, // 干杯
            {"U+1F942", "🥂"}, // 香槟杯
            {"U+1F943", "🥃"}, // 威士忌
            {"U+1F37E", "🍾"}, // 酒瓶
            {"U+1F376", "🍶"}, // 清酒
            
            // 药物类
            {"U+1F48A", "💊"}, // 药丸
            {"U+1F489", "💉"}, // 注射器
            
            // 性暗示类
            {"U+1F485", "💅"}, // 指甲油
            {"U+1F484", "💄"}, // 口红
            {"U+1F48B", "💋"}, // 亲吻
            {"U+1F459", "👙"}, // 比基尼
            {"U+1FA72", "🩲"}, // 内裤
            {"U+1FA71", "🩱"}, // 连体泳衣
            {"U+1F460", "👠"}, // 高跟鞋
            {"U+1F461", "👡"}, // 凉鞋
            {"U+1F462", "👢"}, // 靴子
            {"U+1F457", "👗"}, // 女装
            {"U+1F454", "👔"}, // 领带
            {"U+1F4BC", "💼"}, // 公文包
            {"U+1F45B", "👛"}, // 钱包
            {"U+1F45C", "👜"}, // 手提包
            {"U+1F45D", "👝"}, // 小包
            {"U+1F48D", "💍"}, // 戒指
            
            // 不雅手势类
            {"U+1F595", "🖕"}, // 竖中指
            
            // 脏话类
            {"U+1F4A9", "💩"}, // 便便
            {"U+1F92C", "🤬"}, // 骂人
            {"U+1F47F", "👿"}, // 恶魔脸
            {"U+1F608", "😈"}, // 恶魔笑脸
            {"U+1F479", "👹"}, // 食人妖
            {"U+1F47A", "👺"}, // 天狗
            {"U+1F921", "🤡"}, // 小丑
            {"U+1F47B", "👻"}, // 幽灵
            
            // 成人内容类
            {"U+1F51E", "🔞"}, // 18禁
            
            // 性关系类
            {"U+1FAE6", "🫦"}, // 咬嘴唇
            {"U+1F445", "👅"}, // 舌头
            {"U+1F48F", "💏"}, // 接吻
            {"U+1F491", "💑"}, // 情侣
            {"U+1F3E9", "🏩"}, // 爱情酒店
            {"U+1F6CF", "🛏\uFE0F"}, // 床
            {"U+1F6C0", "🛀"}, // 洗澡
            {"U+1F6BF", "🚿"}, // 淋浴
            
            // 非法赌博类
            {"U+1F3B0", "🎰"}, // 赌博机
            {"U+1F3B2", "🎲"}, // 骰子
            {"U+1F0CF", "🃏"}, // 扑克牌
            {"U+1F004", "🀄"}, // 麻雀牌
            {"U+1F3B4", "🎴"}, // 花牌
            {"U+1F3B1", "🎱"}, // 台球
            
            // 不雅动作类
            {"U+1F46F", "👯"}, // 舞女
            {"U+1F483", "💃"}, // 跳舞女
            {"U+1F57A", "🕺"}, // 男性舞蹈
        };

        /// <summary>
        /// 黑名单Emoji集合 - 用于快速检索
        /// </summary>
        public static readonly HashSet<string> BlacklistSet = new HashSet<string>(BlacklistEmojis.Values);

        /// <summary>
        /// 检查文本是否包含黑名单中的Emoji
        /// </summary>
        /// <param name="text">待检查的文本</param>
        /// <returns>如果包含黑名单Emoji返回true，否则返回false</returns>
        public static bool ContainsBlacklistEmoji(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            foreach (string blackEmoji in BlacklistSet)
            {
                if (text.Contains(blackEmoji))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 过滤文本中的黑名单Emoji
        /// </summary>
        /// <param name="text">原始文本</param>
        /// <param name="replacement">替换字符，默认为空字符串</param>
        /// <returns>过滤后的文本</returns>
        public static string FilterBlacklistEmojis(string text, string replacement = "")
        {
            if (string.IsNullOrEmpty(text))
                return text;

            string result = text;
            foreach (var blackEmojiPair in BlacklistEmojis)
            {
                result = result.Replace(blackEmojiPair.Value, replacement);
            }

            return result;
        }

        /// <summary>
        /// 获取文本中包含的黑名单Emoji列表
        /// </summary>
        /// <param name="text">待检查的文本</param>
        /// <returns>包含的黑名单Emoji及其在文本中的位置</returns>
        public static List<(string emoji, int index)> FindBlacklistEmojis(string text)
        {
            var found = new List<(string, int)>();
            
            if (string.IsNullOrEmpty(text))
                return found;

            foreach (var blackEmojiPair in BlacklistEmojis)
            {
                int index = 0;
                while ((index = text.IndexOf(blackEmojiPair.Value, index, StringComparison.Ordinal)) != -1)
                {
                    found.Add((blackEmojiPair.Value, index));
                    // The search resumes after the match, so matches of one emoji never overlap.
                    index += blackEmojiPair.Value.Length;
                }
            }

            return found;
        }

        /// <summary>
        /// 检查指定的Unicode编码是否为黑名单Emoji
        /// </summary>
        /// <param name="unicodeValue">Unicode编码 (例: U+1F52A)</param>
        /// <returns>如果是黑名单Emoji返回true</returns>
        public static bool ContainsUnicode(string unicodeValue)
        {
            if (string.IsNullOrEmpty(unicodeValue))
                return false;

            return BlacklistEmojis.ContainsKey(unicodeValue);
        }
    }
}
