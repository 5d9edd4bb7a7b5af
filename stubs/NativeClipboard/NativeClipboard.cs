// Stand-in for the game's Android clipboard plug-in (Java class nativeclipboard.evrivik.com.nativeclipboardmanager.NativeClipboard, reached through AndroidJavaClass.CallStatic): keeps the text it is given and hands it back.
namespace nativeclipboard.evrivik.com.nativeclipboardmanager
{
    public static class NativeClipboard
    {
        static string clip = "";

        public static void Init(object activity) { }

        public static void SaveToClipBoard(string label, string text)
        {
            clip = text ?? "";
        }

        public static string LoadFromClipBoard()
        {
            return clip;
        }
    }
}
