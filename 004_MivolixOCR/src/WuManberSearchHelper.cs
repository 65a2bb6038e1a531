/*
 * Finds approximate pattern occurrences with bit-parallel Wu–Manber matching. CreateMask builds
 * one bit mask per text character, and Search advances one bit vector per error level across the
 * text. Bit p is set when the first p+1 pattern characters match, within that level's edits,
 * ending at the current position. LevenshteinDistance computes a plain edit distance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mivolix.OCR
{
    internal class WuManberSearchHelper
    {

        public static List<List<int>> Search(string text, string pattern, int distance)
        {
            // Each pattern position needs one bit of a 64-bit ulong.
            if (pattern.Length >= 64)
            {
                throw new ArgumentException("Too long search pattern", nameof(distance));
            }

            var finish = 1UL << (pattern.Length - 1);
            var mask = CreateMask(text, pattern, finish);

            // results[i] lists match end positions with at most i edits. Distance 1 gives exact
            // matching only, and distance 0 returns an empty list.
            var r = new ulong[distance];
            var old_r = new ulong[distance];

            var results = new List<List<int>>();
            for (var i = 0; i < distance; ++i)
            {
                var bits = 1UL << i;
                r[i] = bits - 1;
                results.Add(new List<int>());
            }

            for (var j = 0; j < text.Length; ++j)
            {
                // Backup r arrays
                for (var i = 0; i < distance; ++i)
                {
                    old_r[i] = r[i];
                }

                // Update r arrays
                if (distance > 0)
                {
                    // The ORed 1 lets a match start anywhere. For text "xab" and pattern "ab",
                    // r[0] goes 0, 1, 2, and finish bit 2 records a match ending at j=2.
                    r[0] = ((r[0] << 1) | 1) & mask[text[j]];
                    for (var i = 1; i < distance; ++i)
                    {
                        ulong where_left_bit_exists = old_r[i - 1];
                        ulong deletion = (where_left_bit_exists << 1) | 1;
                        ulong replace = (r[i - 1] << 1) | 1;
                        ulong insertion = ((old_r[i] << 1) | 1) & mask[text[j]];
                        // Besides level i's own masked advance, each term carries a level i-1
                        // state, so one edit lifts a partial match one level.
                        r[i] = where_left_bit_exists | replace | deletion | insertion;
                    }
                }

                // Check matching
                for (var i = 0; i < distance; ++i)
                {
                    if ((r[i] & finish) != 0)
                    {
                        // We found Wu-Manber string matching at `j` position
                        results[i].Add(j);
                    }
                }
            }

            return results;
        }

        private static Dictionary<char, ulong> CreateMask(string text, string pattern, ulong finish)
        {
            Dictionary<char, ulong> results = new Dictionary<char, ulong>();

            // Masks are keyed by text characters, so each text[j] lookup finds an entry.
            foreach (var c in CreateCharTable(text))
            {
                results[c] = 0;
            }

            foreach (var c in pattern)
            {
                foreach (var k in results.Keys.ToArray())
                {
                    // Shifting before setting finish leaves bit p set where pattern[p] equals the
                    // key: for "ab", 'a' gets 1 and 'b' gets 2.
                    results[k] >>= 1;

                    if (c == k)
                    {
                        results[k] |= finish;
                    }
                }
            }
            return results;
        }

        public static IEnumerable<char> CreateCharTable(string text)
        {
            Dictionary<char, char> chars = new Dictionary<char, char>();
            foreach (var c in text)
            {
                chars[c] = c;
            }
            return chars.Keys;
        }

        private static int LevenshteinDistance(string A, string B)
        {
            var N = A.Length;
            var M = B.Length;

            // After each swap row_n holds the latest row, so row_n[M] is the result, and an empty
            // A returns M.
            var row_n = new int[M + 1];
            var row_n1 = new int[M + 1];

            for (var j = 0; j <= M; ++j)
            {
                row_n[j] = j;
            }

            for (var i = 1; i <= N; ++i)
            {
                row_n1[0] = i;
                for (var j = 1; j <= M; ++j)
                {
                    if (A[i - 1] == B[j - 1])
                    {
                        row_n1[j] = row_n[j - 1];
                    }
                    else
                    {
                        var min_cost = row_n[j - 1];
                        min_cost = Math.Min(min_cost, row_n[j]);
                        min_cost = Math.Min(min_cost, row_n1[j - 1]);
                        row_n1[j] = min_cost + 1;
                    }
                }

                var tmp = row_n;
                row_n = row_n1;
                row_n1 = tmp;
            }

            return row_n[M];
        }
    }
}
