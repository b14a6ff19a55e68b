/*
 * Lists drive choices as one shared static map from key to display text: an entry for drives
 * attached later, then one per letter from A: to Z:, 27 entries in all.
 */
using System.Collections.Generic;

namespace Domain.Rdp;

public class Drive
{
    /// <summary>
    /// Readonly fixes only the reference; the dictionary itself can still be changed by any caller,
    /// and every other user of All sees the change.
    /// </summary>
    public static readonly IDictionary<string, string> All = new Dictionary<string, string>
    {
        ["DynamicDrives"] = "Drives that I plug in later",
        ["A:"]            = "A:",
        ["B:"]            = "B:",
        ["C:"]            = "C:",
        ["D:"]            = "D:",
        ["E:"]            = "E:",
        ["F:"]            = "F:",
        ["G:"]            = "G:",
        ["H:"]            = "H:",
        ["I:"]            = "I:",
        ["J:"]            = "J:",
        ["K:"]            = "K:",
        ["L:"]            = "L:",
        ["M:"]            = "M:",
        ["N:"]            = "N:",
        ["O:"]            = "O:",
        ["P:"]            = "P:",
        ["Q:"]            = "Q:",
        ["R:"]            = "R:",
        ["S:"]            = "S:",
        ["T:"]            = "T:",
        ["U:"]            = "U:",
        ["V:"]            = "V:",
        ["W:"]            = "W:",
        ["X:"]            = "X:",
        ["Y:"]            = "Y:",
        ["Z:"]            = "Z:"
    };
}
