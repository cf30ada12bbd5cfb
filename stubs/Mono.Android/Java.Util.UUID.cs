// Stand-in for Mono.Android (the Android OS as the app sees it): java.util.UUID.
namespace Java.Util
{
    public class UUID : Java.Lang.Object
    {
        private readonly System.Guid value;

        private UUID(System.Guid value)
        {
            this.value = value;
        }

        public static UUID FromString(string name) => new UUID(System.Guid.Parse(name));

        public override string ToString() => value.ToString();
    }
}
