using Xunit;

namespace Game.Tests.Friends
{
    // The friend code that a player reads out is the back end's player id in groups of four.
    public class FriendCodeTests
    {
        [Theory]
        [InlineData("ABCD EFGH-IJ", "ABCD-EFGH-IJ")]
        [InlineData("ABCDEFGH", "ABCD-EFGH")]
        [InlineData("AB", "AB")]
        public void PlayerIdIsGroupedInFours(string typed, string shown)
        {
            Assert.Equal(shown, PlayfabIDTools.PlayfabIDWithDashes(typed));
        }

        [Fact]
        public void TypedCodeIsCleanedBackToTheId()
        {
            Assert.Equal("ABCDEFGHIJ", PlayfabIDTools.GetCleanPlayfabID("ABCD-EFGH IJ"));
        }
    }
}
