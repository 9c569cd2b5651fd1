using LitJson;
using Scripts.Hotfix;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// The signed-in user as the users answer gives it: the child's gender is a number there, and
    /// the start decides on it whether the profile page must be filled in first.
    /// </summary>
    public class UserInfoTests
    {
        [Fact]
        public void ChildGenderNumbersReadAsGirlBoyAndUnknown()
        {
            // 0 and 1 are a chosen gender (the profile page's sex controller pages); 2 is none yet.
            Assert.Equal(UserGender.Girl, new User(JsonMapper.ToObject("{\"childGender\":0}")).childGender);
            Assert.Equal(UserGender.Boy, new User(JsonMapper.ToObject("{\"childGender\":1,\"gender\":1}")).childGender);
            Assert.Equal(UserGender.Boy, new User(JsonMapper.ToObject("{\"gender\":1}")).gender);
            Assert.Equal(UserGender.Unknown, new User(JsonMapper.ToObject("{\"childGender\":2}")).childGender);
            // A user answer without the field leaves it unknown.
            Assert.Equal(UserGender.Unknown, new User(JsonMapper.ToObject("{\"id\":10001}")).childGender);
        }
    }
}
