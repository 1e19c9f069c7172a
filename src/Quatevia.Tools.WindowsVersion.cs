/*
 * Names Windows releases as int-backed values numbered from zero.
 */
namespace Quatevia.Tools
{
	public enum WindowsVersion : int
	{
		/// <summary>
		/// Zero, so unassigned fields read as Uncalculated.
		/// </summary>
		Uncalculated,
		Unknown,
		Windows95,
		Windows98SecondEdition,
		Windows98,
		WindowsMe,
		WindowsNT3_51,
		WindowsNT4,
		Windows2000,
		WindowsXP
	}
}
