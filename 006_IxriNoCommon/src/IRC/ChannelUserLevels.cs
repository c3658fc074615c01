/*
 * Converts between IRC channel prefix symbols and ChannelUserLevel values in both directions using
 * the same five pairs, so every listed symbol round-trips: "@" gives Op, and Op gives "@" back.
 */
namespace IxriNo.Common.IRC
{
    public static class ChannelUserLevels
    {
        /// <summary>
        /// Matches one exact symbol only; null, empty or combined prefixes such as "@+" fall
        /// through to None.
        /// </summary>
        public static ChannelUserLevel UserLevelFromSymbol(string symbol)
        {
            switch (symbol)
            {
                case "+":
                    return ChannelUserLevel.Voiced;
                case "%":
                    return ChannelUserLevel.HalfOp;
                case "@":
                    return ChannelUserLevel.Op;
                case "&":
                    return ChannelUserLevel.Protected;
                case "~":
                    return ChannelUserLevel.Founder;
                default:
                    return ChannelUserLevel.None;
            }
        }

        public static string SymbolFromUserLevel(ChannelUserLevel userLevel)
        {
            switch (userLevel)
            {
                case ChannelUserLevel.Voiced:
                    return "+";
                case ChannelUserLevel.HalfOp:
                    return "%";
                case ChannelUserLevel.Op:
                    return "@";
                case ChannelUserLevel.Protected:
                    return "&";
                case ChannelUserLevel.Founder:
                    return "~";
                default:
                    // None and any unlisted level give an empty string, not null.
                    return string.Empty;
            }
        }
    }
}
