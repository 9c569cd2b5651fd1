/*
 * Uses the shared HardwareManager singleton to check that registered boards are found by alias,
 * name, show name and icon.
 */
using Scripts.Application;
using Scripts.Hotfix.Hardware;
using VeryFS.Utilities;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>Hardware boards: start-up registers every board, and course configs name them in many ways.</summary>
    public class HardwareBoardTests
    {
        [Fact]
        public void RegisteredBoardIsFoundByAnyOfItsNames()
        {
            HardwareManager manager = Singleton<HardwareManager>.Instance;
            manager.RegisterControlBoard(DravilixMiniLite.BOARD_INFO);
            manager.RegisterControlBoard(DravilixDog.BOARD_INFO);
            manager.RegisterHubControlBoard(DravilixBleHub.BOARD_INFO);

            // Both "dravilix mini" and "MINILITE" resolve to the board name MINIL, and the icon is
            // looked up by that name.
            Assert.Equal("MINIL", manager.GetBoardName("dravilix mini"));
            Assert.Equal("MINIL", manager.GetBoardName("MINILITE"));
            Assert.Equal("小布主控板", manager.GetBoardShowName("aidog"));
            Assert.Equal("DraviLixBleHub", manager.GetBoardShowName("DraviLixBleHub"));
            Assert.Equal("ui://Hardware/DravilixMiniP", manager.GetBoardIcon("MINIL"));
        }

        [Fact]
        public void UnknownBoardNameComesBackAsItIs()
        {
            // An unknown name comes back unchanged, while an unknown icon is the empty string, not
            // null.
            HardwareManager manager = Singleton<HardwareManager>.Instance;
            Assert.Equal("no-such-board", manager.GetBoardName("no-such-board"));
            Assert.Equal(string.Empty, manager.GetBoardIcon("no-such-board"));
        }
    }
}
