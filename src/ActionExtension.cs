using System;

public static class ActionExtension
    {
        /// <summary>
        /// Calls the delegate only if it has subscribers. Returns whether it ran, so callers can
        /// skip their own null checks.
        /// </summary>
        public static bool SafeInvoke(this Action a)
        {
            if(a != null)
            {
                a();
                return true;
            }
            return false;
        }
        public static bool SafeInvoke<T>(this Action<T> a, T arg)
        {
            if (a != null)
            {
                a(arg);
                return true;
            }
            return false;
        }
    }
