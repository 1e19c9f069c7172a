/*
 * Gathers unrelated static helpers: detection of the running Windows release from
 * Environment.OSVersion, an upper-casing routine that swaps certain accented lowercase letters for
 * StringTable entries, byte copy and slice routines that clamp lengths instead of throwing, and a
 * WebProxy factory. RSA in this document relies on the two byte routines to cut plaintext into
 * blocks and place ciphertext blocks. The only shared state is OperatingSystemVersion, which
 * caches the first result of GetSystemVersion.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;

namespace Quatevia.Tools
{
    public static class Library
    {
        /// <summary>
        /// Cache for GetSystemVersion; while it still equals Uncalculated, the next call computes
        /// the value again.
        /// </summary>
        internal static WindowsVersion OperatingSystemVersion;

        /// <summary>
        /// Maps Environment.OSVersion to a WindowsVersion once, then returns the cached value on
        /// every later call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static WindowsVersion GetSystemVersion()
        {
            if (OperatingSystemVersion == WindowsVersion.Uncalculated)
            {
                // Set before matching, so a platform or version that no case below recognises is
                // cached as Unknown and is not inspected again.
                OperatingSystemVersion = WindowsVersion.Unknown;
                OperatingSystem os = Environment.OSVersion;
                switch (os.Platform)
                {
                    case PlatformID.Win32Windows:
                        {
                            // The Win32Windows family is told apart by minor version only; a minor
                            // other than 0, 10 or 90 leaves Unknown.
                            switch (os.Version.Minor)
                            {
                                case 0:
                                    OperatingSystemVersion = WindowsVersion.Windows95;
                                    break;
                                case 10:
                                    // The revision is compared as text with StringTable entry 584;
                                    // on a match the release is recorded as Second Edition,
                                    // otherwise as plain 98.
                                    if (os.Version.Revision.ToString() == StringTable.GetString(584))
                                        OperatingSystemVersion = WindowsVersion.Windows98SecondEdition;
                                    else
                                        OperatingSystemVersion = WindowsVersion.Windows98;
                                    break;
                                case 90:
                                    OperatingSystemVersion = WindowsVersion.WindowsMe;
                                    break;
                            }
                            break;
                        }
                    case PlatformID.Win32NT:
                        {
                            // NT releases are told apart by major version; major 5 with minor 0
                            // gives Windows2000, any other 5.x gives WindowsXP, and majors above 5
                            // stay Unknown.
                            switch (os.Version.Major)
                            {
                                case 3:
                                    OperatingSystemVersion = WindowsVersion.WindowsNT3_51;
                                    break;
                                case 4:
                                    OperatingSystemVersion = WindowsVersion.WindowsNT4;
                                    break;
                                case 5:
                                    if (os.Version.Minor == 0)
                                        OperatingSystemVersion = WindowsVersion.Windows2000;
                                    else
                                        OperatingSystemVersion = WindowsVersion.WindowsXP;
                                    break;
                            }
                            break;
                        }
                }
            }
            return OperatingSystemVersion;
        }

        /// <summary>
        /// Builds an upper-cased copy character by character, replacing the listed lowercase
        /// accented letters with fixed StringTable entries. A null argument throws at the Length
        /// check.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string UpperAndFilterEmphasis(string _string)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < _string.Length;i++ )
            {
                char c = _string[i];
                // Each matched character appends its entry and skips the upper-casing below; for
                // example "çà" becomes entry 610 followed by entry 598.
                switch (c)
                {
                    case 'à':
                    case 'â':
                    case 'ä':
                        sb.Append(StringTable.GetString(598));
                        continue;
                    case 'é':
                    case 'è':
                    case 'ê':
                    case 'ë':
                        sb.Append(StringTable.GetString(604));
                        continue;
                    case 'ç':
                        sb.Append(StringTable.GetString(610));
                        continue;
                    case 'î':
                    case 'ï':
                        sb.Append(StringTable.GetString(616));
                        continue;
                    case 'ù':
                    case 'û':
                        sb.Append(StringTable.GetString(622));
                        continue;
                    case 'ô':
                        sb.Append(StringTable.GetString(628));
                        continue;
                }


                        // Every other character goes through culture-sensitive ToUpper, so
                        // accented capitals such as 'É' are kept with their accent.
                        sb.Append(_string[i].ToString().ToUpper());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Copies bytes forward one at a time, first shrinking length so it fits both the source
        /// tail and the destination tail.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CopyByteArray(byte[] source, int sourceOffset, byte[] destination, int destinationOffset, int length)
        {
            // Example: a 10-byte source with sourceOffset 8 and length 5 clamps length to 2; an
            // offset past the end makes length negative and the loop then copies nothing.
            if (sourceOffset + length > source.Length)
                length = source.Length - sourceOffset;
            if (destinationOffset + length > destination.Length)
                length = destination.Length - destinationOffset;

            for (int i = 0; i < length; i++)
            {
                destination[destinationOffset] = source[sourceOffset];
                destinationOffset++;
                sourceOffset++;
            }
        }

        /// <summary>
        /// Returns a fresh array holding up to length bytes starting at offset, shortened to what
        /// the array actually holds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] GetByteArrayRange(byte[] array, int offset, int length)
        {
            // An offset equal to the array length passes this test, but length then clamps to 0,
            // so the result is still empty.
            if (offset > array.Length)
                return new byte[0];
            // Example: a 10-byte array with offset 7 and length 5 yields a 3-byte copy.
            if (offset + length > array.Length)
                length = array.Length - offset;
            byte[] copiedArray = new byte[length];
            Library.CopyByteArray(array, offset, copiedArray, 0, length);
            return copiedArray;
        }

        /// <summary>
        /// Returns null when _useProxy is false; otherwise builds a WebProxy from the host text and
        /// port and attaches credentials when requested.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static System.Net.WebProxy CreateProxy(bool _useProxy, string _proxyHost, int _proxyPort, bool _useAuthentification, string _proxyUser, string _proxyPassword)
        {
            System.Net.WebProxy wp = null;
            if (_useProxy)
            {
                System.Uri _uri = null;
                // RelativeOrAbsolute accepts bare names as relative URIs; for those Port and
                // AbsoluteUri throw InvalidOperationException, which the empty catches absorb,
                // leaving keepUriPort false and the original text.
                if (System.Uri.TryCreate(_proxyHost, UriKind.RelativeOrAbsolute, out _uri))
                {
                    bool keepUriPort = false;
                    try
                    {
                        keepUriPort = (_uri.Port != 80);
                    }
                    catch { }

                    string removedPortUri = _uri.OriginalString;
                    try
                    {
                        removedPortUri = _uri.AbsoluteUri;
                    }
                    catch { }

                    // _proxyPort 0 means use the URI as it stands; otherwise the host text and
                    // _proxyPort go to the two-argument constructor.
                    if (_proxyPort == 0 || keepUriPort)
                        wp = new System.Net.WebProxy(removedPortUri);
                    else
                        wp = new System.Net.WebProxy(removedPortUri, _proxyPort);
                }
                else
                    wp = new System.Net.WebProxy(_proxyHost, _proxyPort);

                // wp is non-null here, because both branches above assign it.
                if (_useAuthentification)
                {
                    wp.Credentials = new System.Net.NetworkCredential(_proxyUser, _proxyPassword);
                }
            }
            return wp;
        }
    }
}
