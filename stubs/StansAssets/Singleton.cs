// Stand-in for Stan's Assets' SA.Common.Pattern.Singleton<T>: one lazily made instance per type (shared by the sign-in and permission stand-ins).
namespace SA.Common.Pattern
{
    public abstract class Singleton<T> where T : Singleton<T>, new()
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new T();
                }
                return instance;
            }
        }
    }
}
