/*
 * Gives each type T a single lazily built instance. The nested class's static constructor creates
 * it on the first read of Instance, and the runtime runs that constructor only once, even with
 * concurrent callers.
 */
using System.Reflection;

namespace TubeSaver.Utility
{
    /// <summary>  
    /// 通用单例模式  
    /// </summary>  
    public abstract class Singleton<T> where T : class
    {
        private class SingletonFactory
        {
            internal static readonly T instance;
            static SingletonFactory()
            {
                // Only non-public constructors are searched, so T needs a non-public parameterless
                // one. A failure here surfaces as a TypeInitializationException.
                instance = (T)typeof(T).InvokeMember(typeof(T).Name, BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.NonPublic, null, null, null);
            }
        }

        protected Singleton() { }

        /// <summary>  
        /// 静态实例  
        /// </summary>  
        public static T Instance
        {
            get { return SingletonFactory.instance; }
        }
    }
}
