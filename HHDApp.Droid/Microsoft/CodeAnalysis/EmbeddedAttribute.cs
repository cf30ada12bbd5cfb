/*
 * Declares an empty internal sealed attribute that carries no data.
 */
#nullable enable

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
