/*
 * Translates between LaunchboxImageGroup values and their text names. It uses a forward and a
 * reverse dictionary that are built lazily on first use and then shared by all threads. Null
 * strings and names not in the table map to NONE.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Windows;

namespace Caldafen.Bigbox.Utils.Db
{
    internal class LaunchboxImageGroupComparator
    {

        private static readonly Object STATIC_LOCK = new Object();
        /// <summary>
        /// MAP_GROUPS is written before the volatile MAP_GROUPS_FLIPPED. So a thread that sees the
        /// reverse map as non-null also sees the finished forward map.
        /// </summary>
        private static Dictionary<LaunchboxImageGroup, String> MAP_GROUPS = null;
        private static volatile Dictionary<String, LaunchboxImageGroup> MAP_GROUPS_FLIPPED;



        public static LaunchboxImageGroup ConvertFromGroupLB(String groupLB)
        {
            if (groupLB != null)
            {
                EnsureMapOfGroups();
                if (!MAP_GROUPS_FLIPPED.ContainsKey(groupLB))
                {
                    return LaunchboxImageGroup.NONE;
                }
                return MAP_GROUPS_FLIPPED[groupLB];
            }
            return LaunchboxImageGroup.NONE;
        }

        /// <summary>
        /// Uses string ==, which is ordinal and case-sensitive. A group with no entry, such as
        /// NONE, is never equal to any string.
        /// </summary>
        public static bool IsEqual(LaunchboxImageGroup group, String groupLB)
        {
            EnsureMapOfGroups();
            return MAP_GROUPS.ContainsKey(group) && MAP_GROUPS[group] == groupLB;
        }

        private static void EnsureMapOfGroups()
        {
            // The check is repeated inside the lock so that only the first caller builds the maps.
            // The reverse map is set last, once both are whole, so it is the one checked.
            if (MAP_GROUPS_FLIPPED == null)
            {
                lock (STATIC_LOCK)
                {
                    if (MAP_GROUPS_FLIPPED == null)
                    {
                        BuildMapOfGroups();
                    }
                }
            }
        }

        /// <summary>
        /// Each name appears once, so the reverse map holds exactly the same eight entries as the
        /// forward one. A new group needs only one line here, and the reverse map follows from it.
        /// </summary>
        private static void BuildMapOfGroups()
        {
            MAP_GROUPS = new Dictionary<LaunchboxImageGroup, String>();
            MAP_GROUPS[LaunchboxImageGroup.Backgrounds] = "Backgrounds";
            MAP_GROUPS[LaunchboxImageGroup.Boxes3D] = "3D Boxes";
            MAP_GROUPS[LaunchboxImageGroup.BoxesFront] = "Boxes";
            MAP_GROUPS[LaunchboxImageGroup.Carts3D] = "3D Carts";
            MAP_GROUPS[LaunchboxImageGroup.CartsFront] = "Carts";
            MAP_GROUPS[LaunchboxImageGroup.ClearLogos] = "Clear Logos";
            MAP_GROUPS[LaunchboxImageGroup.Screenshots] = "Screenshots";
            MAP_GROUPS[LaunchboxImageGroup.SteamBanners] = "Steam Banners";

            Dictionary<String, LaunchboxImageGroup> flipped = new Dictionary<String, LaunchboxImageGroup>(MAP_GROUPS.Count);
            foreach (LaunchboxImageGroup group in MAP_GROUPS.Keys)
            {
                flipped[MAP_GROUPS[group]] = group;
            }
            MAP_GROUPS_FLIPPED = flipped;
        }

    }
}
