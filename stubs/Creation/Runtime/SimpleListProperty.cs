// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.SimpleListProperty (the engine is
// not here): a list variable of a project.
using System.Collections.Generic;

namespace VeryFS.Creation.Runtime
{
    /// <summary>A list variable: an ordered list of loosely typed values.</summary>
    public class SimpleListProperty : Property
    {
        public SimpleListProperty(string name)
            : base(name)
        {
        }

        /// <summary>The items.</summary>
        public List<SimpleValue> Items { get; } = new List<SimpleValue>();

        public override object RawValue
        {
            get
            {
                var list = new List<string>();
                foreach (var item in Items)
                {
                    list.Add(item.AsString);
                }
                return string.Join("\n", list);
            }
        }

        public override void SetRawValue(object value)
        {
            Items.Clear();
            if (value is string s && s.Length > 0)
            {
                foreach (var line in s.Split('\n'))
                {
                    Items.Add(new SimpleValue(line));
                }
            }
        }
    }
}
