/*
 * A judged result case with an expanded flag and list item heights, both heights starting at 48.
 */
using System;
using Object = System.Object;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 提交判题服务返回的同一组的结果用例
    /// </summary>
    public class CppNewResultCases : ResultCases
    {      
        public bool IsExpanded;           //是否展开
        public float defaultHeight = 48;  //item默认高度
        public float height = 48;         //item高度
    }
}
