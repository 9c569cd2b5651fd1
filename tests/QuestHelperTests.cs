using Scripts.Hotfix;
using Xunit;

namespace Hotfix.Tests
{
    public class QuestHelperTests
    {
        [Fact]
        public void UnlistedQuestTypeGetsNoIcon()
        {
            Assert.Equal("ui://Universal/quest-preview", QuestHelper.GetIconByType(QuestType.PreClassPreview));
            Assert.Equal("", QuestHelper.GetIconByType((QuestType)999));
        }
    }
}
