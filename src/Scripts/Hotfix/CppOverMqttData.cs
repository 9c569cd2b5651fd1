using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The MQTT servers of a C++ lesson's test items.</summary>
    public class CppOverMqttData
    {
        /// <summary>One test item's MQTT server.</summary>
        public class TestItem
        {
            public string mqttServerCode = string.Empty;
        }

        public List<TestItem> testItems = new List<TestItem>();

        /// <summary>The test item at <paramref name="index"/>, or an empty one when there is none.</summary>
        public TestItem GetTestItemStatic(int index)
        {
            if (index >= 0 && index < testItems.Count && testItems[index] != null)
            {
                return testItems[index];
            }
            return new TestItem();
        }
    }
}
