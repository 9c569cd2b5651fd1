// Stand-in for the Agora RTC SDK's Agora.Rtc.Optional (the SDK is not here): a setting that is
// either unset or holds a value.
namespace Agora.Rtc
{
    /// <summary>An optional setting.</summary>
    public class Optional<T>
    {
        private T value;

        public Optional()
        {
        }

        /// <summary>True once a value was set.</summary>
        public bool HasValue { get; private set; }

        /// <summary>Sets the value.</summary>
        public void SetValue(T v)
        {
            value = v;
            HasValue = true;
        }

        /// <summary>The value (default when unset).</summary>
        public T GetValue()
        {
            return value;
        }
    }
}
