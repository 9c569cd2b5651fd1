/*
 * Caches exam question distributions in memory, keyed by the id string each OneExamDistribute
 * builds, so a later lookup with the same class, unit, chapter, node and key finds them.
 */
using Dravilix.Morton3D.Player;
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class ExamDistributeData
    {
        private const string TAG = "[ExamDistributeData]";
        private Dictionary<string, OneExamDistribute> distributedExam = new Dictionary<string, OneExamDistribute>();
      
        public ExamDistributeData()
        {
           
        }

        /// <summary>
        /// Adding again with the same id replaces the earlier entry. Any exception, such as a null
        /// argument, is logged and the add is dropped.
        /// </summary>
        public void Add(OneExamDistribute oneDistribute)
        {
            try
            {
                distributedExam[oneDistribute.GetUniqId()] = oneDistribute;
            }
            catch(Exception e)
            {
                Debug.LogError($"{TAG}Add exception {e.ToString()}");
            }

        }

        /// <summary>
        /// Returns null when nothing is stored under the key.
        /// </summary>
        public OneExamDistribute Get(string key)
        {
            if(distributedExam.TryGetValue(key,out var value))
            {
                return value;
            }

            return null;
        }
        public void Dispose()
        {
            distributedExam.Clear();
        }
    }
}
