using System;

namespace Scripts.Application
{
    /// <summary>The handler of one connected control board.</summary>
    public interface IControlBoard
    {
        ControlBoardInfo BoardInfo { get; }
        IHardwareConnect Connect { get; }
        bool Connected { get; }

        /// <summary>Receives the board's input status as JSON whenever it changes.</summary>
        Action<string> InputsCallback { set; }

        void Close();

        /// <summary>Hands the board's latest status line to the handler.</summary>
        void SetCurrentInputs(string inputs);

        /// <summary>Hands the board's latest binary status to the handler.</summary>
        void SetCurrentInputs(byte[] inputs);

        void WriteRegister(byte offset, byte[] data);

        void ResetBinRealtime();
    }
}
