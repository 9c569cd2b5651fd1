namespace Scripts.Hotfix
{
    /// <summary>
    /// "cases":[
    /// {
    /// "input":"",//如果是用例，则直接存放输入内容
    /// "inurl":"3",//如果暂未生成，会使用此数值替换掉type得到测试用例access地址，访问成功us后生成
    /// "output":"",//如果是用例，则直接存放输出内容
    /// "outurl":"3",//如果暂未生成，会使用此数值替换掉type得到答案access地址，访问成功us后生成
    /// "type":0 -1：输入区 -2：输出区 -3：答案区 -3：程序输出 -4：程序报错
    ///        1：用例组中的输入内容释 -2：用例组中的输出内容释 -3：用例组中的输出内容
    /// "sampleType":1,//取值 0 :非示例 1:示例
    /// "problemId":"1",//题目Id*示例添加才有用
    /// "sequence":0 排序
    /// ]
    /// },
    /// </summary>
    public class CaseInfo
    {
        /// <summary>
        /// Inline input text; used only when inurl is empty.
        /// </summary>
        public string input { get; set; }
        /// <summary>
        /// When non-empty, input is fetched from this address instead.
        /// </summary>
        public string inurl { get; set; }
        public string output { get; set; }
        /// <summary>
        /// When non-empty, expected output is fetched from this address instead.
        /// </summary>
        public string outurl { get; set; }
        /// <summary>
        /// 0 means not a sample, 1 means a sample.
        /// </summary>
        public int sampleType { get; set; }
        public int type { get; set; }
        public int problemId { get; set; }
        public int sequence { get; set; }
    }
}
