/*
 * Substitutes a fixed set of placeholders in a template with values from an ActionContext. Resolve
 * inserts the values as they are, while ResolveUrl percent-encodes them first. Matching is exact
 * and case-sensitive, and unknown placeholders stay in the text.
 */
namespace Scripts.Hotfix
{
    /// <summary>
    /// 变量解析器
    /// 将包含 {变量名} 的字符串模板替换为实际运行时值
    /// 变量名均无空格（驼峰命名），解析器按已知关键词逐一替换
    /// </summary>
    public static class VariableResolver
    {
        public static string Resolve(string template, ActionContext ctx)
        {
            if (string.IsNullOrEmpty(template)) return template;

            // {nickname} and {昵称} both map to the nickname, and null values become empty strings.
            return template
                .Replace("{nickname}",  ctx.nickname  ?? string.Empty)
                .Replace("{昵称}",       ctx.nickname  ?? string.Empty)
                .Replace("{UserID}",    ctx.userId    ?? string.Empty)
                .Replace("{ClassID}",   ctx.classId   ?? string.Empty)
                .Replace("{GroupID}",   ctx.groupId   ?? string.Empty);
        }

        /// <summary>URL专用：替换值经过 URL 编码</summary>
        public static string ResolveUrl(string url, ActionContext ctx)
        {
            if (string.IsNullOrEmpty(url)) return url;

            return url
                .Replace("{nickname}",  EscapeValue(ctx.nickname))
                .Replace("{昵称}",       EscapeValue(ctx.nickname))
                .Replace("{UserID}",    EscapeValue(ctx.userId))
                .Replace("{ClassID}",   EscapeValue(ctx.classId))
                .Replace("{GroupID}",   EscapeValue(ctx.groupId));
        }

        private static string EscapeValue(string value)
        {
            // A null value becomes empty before encoding, and "A B" is encoded as "A%20B".
            return System.Uri.EscapeDataString(value ?? string.Empty);
        }
    }
}
