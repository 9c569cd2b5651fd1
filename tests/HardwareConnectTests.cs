/*
 * Checks HardwareManager's connect and download against the board named by the HOTFIX_BOARD
 * environment variable, with HOTFIX_BOARD_BATTERY and HOTFIX_BOARD_VERSION supplying its readings.
 * xUnit builds the class per test, so the constructor registers two boards on the shared singleton
 * each time. Dispose closes the manager and clears the variables so no board or reading carries
 * into the next test. Connect asks for one board kind and blocks until the connect task ends. The
 * cases are a matching board, a board of another kind, and no board at all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Scripts.Application;
using Scripts.Hotfix.Hardware;
using ScratchIDE.Proxy;
using VeryFS.Utilities;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Boards: HardwareManager searches the link for the registered board that is plugged in
    /// (HOTFIX_BOARD), keeps it only when it is the kind asked for, and sends downloads over it.
    /// </summary>
    public class HardwareConnectTests : IDisposable
    {
        /// <summary>
        /// The same instance in every test, which is why Dispose must close it.
        /// </summary>
        private readonly HardwareManager manager = Singleton<HardwareManager>.Instance;

        public HardwareConnectTests()
        {
            manager.RegisterControlBoard(DravilixOmniCore.BOARD_INFO);
            manager.RegisterControlBoard(AlphaPiOneS.BOARD_INFO);
        }

        public void Dispose()
        {
            manager.Close(true);
            Environment.SetEnvironmentVariable("HOTFIX_BOARD", null);
            Environment.SetEnvironmentVariable("HOTFIX_BOARD_BATTERY", null);
            Environment.SetEnvironmentVariable("HOTFIX_BOARD_VERSION", null);
        }

        private void Connect(string board)
        {
            // The key names the wanted board kind with an empty value, and Wait blocks the test
            // thread until connect completes.
            manager.Connect(new Dictionary<string, string> { { board, "" } }, false).AsTask().Wait();
        }

        [Fact]
        public void ThePluggedInBoardConnectsWithItsBatteryAndVersionAndTakesTheDownload()
        {
            Environment.SetEnvironmentVariable("HOTFIX_BOARD", "OMNI");
            // A battery reading of 2 comes back as Electricity.Low.
            Environment.SetEnvironmentVariable("HOTFIX_BOARD_BATTERY", "2");
            Environment.SetEnvironmentVariable("HOTFIX_BOARD_VERSION", "7");
            // The download reports to the console, so output is captured. finally restores the
            // writer even when an assert throws.
            TextWriter console = Console.Out;
            var written = new StringWriter();
            Console.SetOut(written);
            bool downloaded;
            try
            {
                Connect("OMNI");
                Assert.Equal(HardwareStatusEnum.Connected, manager.HardwareStatus);
                Assert.Equal((int)Electricity.Low, manager.Electricity);
                Assert.Equal("7", manager.GetCurrentBoardVersion());
                Assert.Equal("OMNI", manager.BoardTestOk);

                var bin = new HardwareBinFileInfo("user.bin", new byte[] { 1, 2, 3 });
                // Result blocks until the download task yields its bool.
                downloaded = manager.DownloadBinFiles(new List<HardwareBinFileInfo> { bin }, null, () => false).AsTask().Result;
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.True(downloaded);
            Assert.True(manager.HasDownloadSuccess);
            // The line names the board, the file and its byte count, 3 for {1, 2, 3}.
            Assert.Contains("[Board OMNI] download user.bin (3 bytes)", written.ToString());
        }

        [Fact]
        public void ABoardOfAnotherKindIsFoundButNotKept()
        {
            // An AlphaPiOneS is plugged in while OMNI is asked for.
            Environment.SetEnvironmentVariable("HOTFIX_BOARD", AlphaPiOneS.BOARD_INFO.BoardName);

            Connect("OMNI");

            Assert.Equal(HardwareStatusEnum.None, manager.HardwareStatus);
            Assert.Null(manager.ControlBoard);
            // LastFoundBoard still records the board the search saw.
            Assert.Equal(AlphaPiOneS.BOARD_INFO.BoardName, manager.LastFoundBoard);
            // The C++ IDE's widget names this step NEED_TEST_ON, the Python IDE's NotMatch.
            Assert.Equal(BlockStep.NEED_TEST_ON, manager.CurrentBlockStep);
        }

        [Fact]
        public void WithNoBoardPluggedInNothingIsFoundAndNothingDownloads()
        {
            // HOTFIX_BOARD is unset, since Dispose clears it after every test.
            Connect("OMNI");

            Assert.Equal(HardwareStatusEnum.None, manager.HardwareStatus);
            Assert.Equal(HardwareManager.ErrorNoLink, manager.LastErrorCode);
            // The Python IDE's widget names this step Bluetooth, the C++ IDE's NOT_FOUND_ANY.
            Assert.Equal(BlockStep.Bluetooth, manager.CurrentBlockStep);
            // With no board connected, the byte download gives false.
            Assert.False(manager.DownloadByteBuffer(new byte[] { 1 }, null, null).AsTask().Result);
        }
    }
}
