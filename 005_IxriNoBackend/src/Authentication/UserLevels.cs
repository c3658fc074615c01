/*
 * Maps between the numeric user-level constants and their text names. StringToUserLevel matches
 * names case-insensitively, with two aliases each for levels 0 and 1, and returns -1 for blank or
 * unknown text. UserLevelToString gives one name per level, so "public" becomes 0 and comes back
 * as "not-authenticated".
 */
using System;

namespace IxriNo.Backend.Authentication
{
    public static class UserLevels
    {
        public const int cNotAuthenticated = 0;
        public const int cAuthenticated = 1;
        public const int cTester = 2;
        public const int cStaff = 3;
        public const int cAdmin = 4;

        public static int StringToUserLevel(string level) {
            // Null, empty and whitespace-only input all yield -1, the same value as an
            // unrecognized name, so a caller cannot tell them apart.
            if (string.IsNullOrWhiteSpace(level)) {
                return -1;
            }


            if (level.Equals("public", StringComparison.OrdinalIgnoreCase) ||
                level.Equals("not-authenticated", StringComparison.OrdinalIgnoreCase)) {
                return cNotAuthenticated;
            }

            if (level.Equals("user", StringComparison.OrdinalIgnoreCase) ||
                level.Equals("authenticated", StringComparison.OrdinalIgnoreCase)) {
                return cAuthenticated;
            }

            if (level.Equals("tester", StringComparison.OrdinalIgnoreCase)) {
                return cTester;
            }

            if (level.Equals("staff", StringComparison.OrdinalIgnoreCase)) {
                return cStaff;
            }

            if (level.Equals("admin", StringComparison.OrdinalIgnoreCase)) {
                return cAdmin;
            }

            return -1;
        }

        public static string UserLevelToString(int level) {
            if (level == cNotAuthenticated) {
                return "not-authenticated";
            }

            if (level == cAuthenticated) {
                return "authenticated";
            }

            if (level == cTester) {
                return "tester";
            }

            if (level == cStaff) {
                return "staff";
            }

            if (level == cAdmin) {
                return "admin";
            }

            // Covers -1 and every other value outside 0 to 4.
            return string.Empty;
        }
    }
}
