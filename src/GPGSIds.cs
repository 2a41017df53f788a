/*
 * Exposes one string constant that names a leaderboard, as a compile-time value.
 */
using UnityEngine;

public static class GPGSIds
{
    public const string leaderboard_longest_run = "LEADERBOARD_ID_PLACEHOLDER";
}
