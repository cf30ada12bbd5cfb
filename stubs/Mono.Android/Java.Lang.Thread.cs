// Stand-in for Mono.Android (the Android OS as the app sees it): java.lang.Thread, whose Start
// runs Run on a new thread.
namespace Java.Lang
{
    public class Thread : Object
    {
        public virtual void Run()
        {
        }

        public void Start()
        {
            new System.Threading.Thread(Run) { IsBackground = true }.Start();
        }
    }
}
