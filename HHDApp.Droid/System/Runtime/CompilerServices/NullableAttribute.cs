/*
 * Declares an internal attribute that stores nullability flags as a byte array. It applies at most
 * once per target and is not inherited by derived types.
 */
#nullable enable

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Event |
        AttributeTargets.Field |
        AttributeTargets.ReturnValue |
        AttributeTargets.GenericParameter |
        AttributeTargets.Parameter |
        AttributeTargets.Property,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte[] args)
        {
            NullableFlags = args;
        }

        public NullableAttribute(byte arg)
        {
            // Wraps the single byte in a one-element array, so NullableFlags is read the same way
            // whichever constructor was used.
            NullableFlags = new byte[] { arg };
        }
    }
}
