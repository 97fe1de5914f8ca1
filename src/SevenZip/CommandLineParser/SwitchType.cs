/*
 * Lists five kinds of command-line switch as named values.
 */
#pragma warning disable
namespace SevenZip.CommandLineParser
{
	public enum SwitchType
	{
		Simple,
		PostMinus,
		LimitedPostString,
		UnLimitedPostString,
		PostChar
	};
}
