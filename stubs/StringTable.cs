/*
 * Stand-in for the table of strings that the library's code hides from a reader.
 * Those strings are not recovered here: GetString answers a placeholder that names
 * the id, "{id}", and holds none of their text. So whatever is built from them shows
 * the placeholder: exception messages, the separator that Encrypt(string) puts between
 * bytes, what UpperAndFilterEmphasis puts for accented letters and XorCryptStream's
 * global key.
 */
using System.Runtime.CompilerServices;

namespace Quatevia.Tools
{
    internal static class StringTable
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetString(int id)
        {
            return "{" + id + "}";
        }
    }
}
