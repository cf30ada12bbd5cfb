// Stand-in for Mono.Android (the Android OS as the app sees it): the base of Java-side objects.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }
}

namespace Java.IO
{
    public class IOException : System.Exception
    {
        public IOException()
        {
        }

        public IOException(string message) : base(message)
        {
        }
    }
}
