using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Game.Tests.Friends
{
    // A player copies their friend code to the device's clipboard and pastes it back.
    public class ClipboardTests
    {
        [Fact]
        public void CopiedFriendCodeIsPastedBack()
        {
            EngineLoop.Reset();
            new GameObject("Clipboard").AddComponent<NativeClipboardManager>();
            EngineLoop.Step();

            NativeClipboardManager.SaveToClipBoard("ABCD-EFGH-IJ");

            Assert.Equal("ABCD-EFGH-IJ", NativeClipboardManager.LoadFromClipBoard());
        }
    }
}
