/*
 * A board base class holding a connection, a key-to-string map of realtime input status, and a
 * callback that receives that map as JSON. Subclasses override the virtual hooks
 * (SetCurrentInputs, the bin-file and register methods) to fill RealtimeStatus, then call
 * UpdateInput2Web to push a JSON snapshot to the callback. The base versions of those hooks do
 * nothing or return 0 or null. Reads and serialization of RealtimeStatus lock on the dictionary
 * itself. Little-endian and colour byte helpers serve the subclasses' binary encoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Scripts.Application;

namespace Scripts.Hotfix.Hardware
{
    /// <summary>
    /// 控制板基类， 手持 iot本iot板，教育板V1-V2，基础款指示灯板指示灯板v1，基础款指示灯板v2，电磁板v3，电机板v3，电机板，光线板v2，距离板v2， 声音， 马达， 环境 颜色共用这个
    /// </summary>
    public class ControlBoardBase : IControlBoard
    {
        private static ControlBoardInfo BOARD_INFO_BASE;

        /// <summary>
        /// Subclasses override this to return their own static board info.
        /// </summary>
        public virtual ControlBoardInfo BoardInfo => BOARD_INFO_BASE;
        protected Dictionary<string, string> RealtimeStatus = new Dictionary<string, string>();
        public System.Action<string> _inputsCallback;
        /// <summary>
        /// Every assignment to InputsCallback, null included, sets this back to false.
        /// </summary>
        protected bool RegisterDataInited = false;

        /// <summary>
        /// Maps numeric device ids to display names. An id that is not listed is shown as its
        /// number by TranslateDevice.
        /// </summary>
        static readonly Dictionary<int, string> DeviceNameMap = new Dictionary<int, string>
        {
            {4097, "测温传感器" },
            {4098, "心率传感器" },
            {4099, "红外遥控接收器" },
            {4100, "无限灯模块" },
            {4101, "4路舵机控制器" },
            {4102, "温湿度传感器" },
            {4103, "数码管&电子秤模块" },
            {4104, "旋钮电位器&电机模块" },
            {4105, "舵机&红外距离模块" },
            {4106, "人体红外传感器" },
            {4107, "14灯圆形灯板" },
            {4109, "循线模块" },
            {4110, "超声波传感器" },
            {4111, "python2智能车运动模块" },
            {4112, "颜色传感器" },
            {4113, "OID识别模块" },
            {4114, "16灯RGB灯条" },
            {4115, "循线+颜色识别传感器" },
            {4116, "触摸传感器" },
            {4117, "雨滴传感器" },
            {4118, "光线传感器" },
            {4119, "舵机控制器" },
            {4120, "10灯珠RGB灯板" },
            {4122, "红外距离传感器" },
            {4123, "旋钮电位器模块" },
            {4124, "电磁控制模块" },
            {4125, "4灯灯板（积木）" },
            {4126, "马达模块（积木）" },
            {4127, "电磁+LED控制模块" },
            {4128, "AI摄像头模块" },
            {4129, "电子钢琴模块" },
            {4130, "电控锁模块" },
            {4133, "继电器模块" },
            {4134, "数码管模块" },
            {4135, "红外接近传感器" },
            {4136, "8灯灯板（积木）" },
            {4137, "称重模块" },
            {4138, "2路电机驱动模块" },
            {4139, "颜色识别模块（带滤光片）" },
            {4140, "手势识别模块" },
            {4141, "电池模块" },
            {4142, "颜色传感器" },
            {4143, "语音识别传感器" }
        };

        public IHardwareConnect Connect { get; protected set; }

        public bool Connected
        {
            get
            {
                // A closed connection still counts as connected while FakeDisconnect is set.
                if (!Connect.Opened && Connect.FakeDisconnect)
                    return true;
                return Connect.Opened;
            }
        }

        public void Close()
        {
            Connect?.Close();
        }

        /// <summary>
        /// 通知给Web脚本
        /// </summary>
        virtual public void SetCurrentInputs(string inputs) { }
        virtual public void SetCurrentInputs(byte[] inputs) { }

        protected async FSTask UpdateInput2Web()
        {
            // Waits a short delay before taking the snapshot, so the push happens after the
            // calling code's current step.
            await FSTask.Delay(1);
            if (InputsCallback != null)
            {
                string json;
                // The JSON snapshot is taken under the same lock that GetInputRaw uses, and the
                // callback then runs outside the lock.
                lock (RealtimeStatus)
                    json = JsonConvert.SerializeObject(RealtimeStatus);

                InputsCallback(json);
            }
        }

        public string GetInputRaw(string key, string defaultValue)
        {
            lock (RealtimeStatus)
                return RealtimeStatus?.GetValueOrDefault(key, defaultValue) ?? defaultValue;
        }

        public System.Action<string> InputsCallback
        {
            // Only subclasses can read the callback; outside code can only set it.
            protected get => _inputsCallback;
            set
            {
                RegisterDataInited = false;
                _inputsCallback = value;
            }
        }

        /// <summary>
        /// 将Device转化为名字
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public string TranslateDevice(int deviceId)
        {
            return DeviceNameMap.TryGetValue(deviceId, out var deviceName) ? deviceName : deviceId.ToString();
        }

        virtual public byte TranslateBinFile(string fileName)
        {
            return 0x00;
        }

        virtual public byte[] GetBinRealtimeData()
        {
            return null;
        }
        virtual public byte GetBinRealtimeOffset()
        {
            return 0x00;
        }

        /// <summary>
        /// 将小端序的字节数组转换成int 只支持无符号
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        protected int LittleEndianBytes2Int(byte[] bytes, int offset, int count)
        {
            // Bytes are read from offset with the lowest byte first. For example {0x34,0x12} with
            // count 2 gives 0x1234, which is 4660.
            int result = 0;
            for (int i = 0; i < count; i++)
            {
                result += bytes[offset + i] << (8 * i);
            }
            return result;
        }

        /// <summary>
        /// 将int 转换为指定长度的小端字节序列
        /// </summary>
        /// <param name="data"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        protected byte[] Int2LittleEndianBytes(int data, int length)
        {
            // GetBytes gives four bytes in machine order. They are reversed on big-endian machines
            // so that index 0 is always the least significant byte.
            var bytes = BitConverter.GetBytes(data);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(bytes);

            if (bytes.Length == length)
                return bytes;

            // Truncating keeps the low-order bytes: 0x012345 with length 2 gives {0x45,0x23}. A
            // longer length pads with zero bytes, so negative values are not sign-extended.
            if (bytes.Length > length)
            {
                return bytes.Take(length).ToArray();
            }
            else
            {
                byte[] bytes2 = new byte[length];
                Array.Copy(bytes, 0, bytes2, 0, bytes.Length);
                return bytes2;
            }
        }

        /// <summary>
        /// 将一个byte的最高位变成反向 如 1000 0000
        /// </summary>
        /// <returns></returns>
        protected byte NegateHighestBit(byte value)
        {
            // The result is 128 for inputs from 0 to 128 and 0 for inputs above 128. The input's
            // other bits are not carried into the result.
            return value > 128 ? (byte)0 : (byte)128;
        }

        protected byte[] ColorToBytes(string color)
        {
            var result = new byte[3];
            // The colour must be a decimal integer string, and empty or non-numeric input yields
            // {0,0,0}. The low byte goes to index 2, the middle byte to index 0 and the high byte
            // to index 1. For example 16744448 (0xFF8000) gives {0x80,0xFF,0x00}.
            if (!string.IsNullOrEmpty(color)
                && int.TryParse(color, out var colorInt))
            {
                result[2] = (byte)(colorInt & 0xff);
                colorInt = colorInt >> 8;
                result[0] = (byte)(colorInt & 0xff);
                colorInt = colorInt >> 8;
                result[1] = (byte)(colorInt & 0xff);
            }
            return result;
        }


        virtual public void WriteRegister(byte offset, byte[] data) { }

        virtual public void ResetBinRealtime() { }
    }
}
