/*
 * Translates between LaunchboxImageType values and the text names used in the settings file, for
 * thirty image types. A forward dictionary and its reverse are built lazily on first use and then
 * shared across threads. Lookups never throw for unknown input: null or unrecognised text gives
 * NONE. IsEqual answers false for any type that has no entry.
 */
using System;
using System.Collections.Generic;

namespace Caldafen.Bigbox.Utils.Db
{
    internal class LaunchboxImageTypeComparator
    {

        private static readonly Object STATIC_LOCK = new Object();
        private static Dictionary<LaunchboxImageType, String> MAP_TYPES = null;
        /// <summary>
        /// MAP_TYPES is assigned before this volatile field. A reader that sees it as non-null can
        /// therefore use MAP_TYPES safely.
        /// </summary>
        private static volatile Dictionary<String, LaunchboxImageType> MAP_TYPES_FLIPPED;



        /// <summary>
        /// A null name returns NONE without building the maps. Matching is exact, so "box - front"
        /// or " Box - Front" with a leading space returns NONE; callers must trim first, as
        /// YankAsStringArray does.
        /// </summary>
        public static LaunchboxImageType ConvertFromTypeLB(String typeLB)
        {
            if (typeLB != null)
            {
                EnsureMapOfTypes();
                if (!MAP_TYPES_FLIPPED.ContainsKey(typeLB))
                {
                    return LaunchboxImageType.NONE;
                }
                return MAP_TYPES_FLIPPED[typeLB];
            }
            return LaunchboxImageType.NONE;
        }

        /// <summary>
        /// Compares with string ==, which is ordinal and case-sensitive. NONE has no entry, so it
        /// never equals any string.
        /// </summary>
        public static bool IsEqual(LaunchboxImageType type, String typeLB)
        {
            EnsureMapOfTypes();
            return MAP_TYPES.ContainsKey(type) && MAP_TYPES[type] == typeLB;
        }

        private static void EnsureMapOfTypes()
        {
            // The outer check skips the lock once the maps exist. The inner check stops a thread
            // that waited on the lock from building them a second time. The reverse map is set
            // last, once both are whole, so it is the one checked.
            if (MAP_TYPES_FLIPPED == null)
            {
                lock (STATIC_LOCK)
                {
                    if (MAP_TYPES_FLIPPED == null)
                    {
                        BuildMapOfTypes();
                    }
                }
            }
        }

        /// <summary>
        /// Each of the thirty names appears exactly once, so the reverse map is one-to-one with
        /// thirty keys. Any added type needs a unique string, or it would overwrite another type's
        /// entry in the reverse map.
        /// </summary>
        private static void BuildMapOfTypes()
        {
            MAP_TYPES = new Dictionary<LaunchboxImageType, String>();
            MAP_TYPES[LaunchboxImageType.AdvertisementFlyerBack] = "Advertisement Flyer - Back";
            MAP_TYPES[LaunchboxImageType.AdvertisementFlyerFront] = "Advertisement Flyer - Front";
            MAP_TYPES[LaunchboxImageType.ArcadeCabinet] = "Arcade - Cabinet";
            MAP_TYPES[LaunchboxImageType.ArcadeCircuitBoard] = "Arcade - Circuit Board";
            MAP_TYPES[LaunchboxImageType.ArcadeControlPanel] = "Arcade - Control Panel";
            MAP_TYPES[LaunchboxImageType.ArcadeControlInformation] = "Arcade - Controls Information";
            MAP_TYPES[LaunchboxImageType.ArcadeMarquee] = "Arcade - Marquee";
            MAP_TYPES[LaunchboxImageType.Banner] = "Banner";
            MAP_TYPES[LaunchboxImageType.Box3D] = "Box - 3D";
            MAP_TYPES[LaunchboxImageType.BoxBack] = "Box - Back";
            MAP_TYPES[LaunchboxImageType.BoxBackReconstructed] = "Box - Back - Reconstructed";
            MAP_TYPES[LaunchboxImageType.BoxFront] = "Box - Front";
            MAP_TYPES[LaunchboxImageType.BoxFrontReconstructed] = "Box - Front - Reconstructed";
            MAP_TYPES[LaunchboxImageType.ClearLogo] = "Clear Logo";
            MAP_TYPES[LaunchboxImageType.Cart3D] = "Cart - 3D";
            MAP_TYPES[LaunchboxImageType.CartBack] = "Cart - Back";
            MAP_TYPES[LaunchboxImageType.CartFront] = "Cart - Front";
            MAP_TYPES[LaunchboxImageType.Disc] = "Disc";
            MAP_TYPES[LaunchboxImageType.FanartBackground] = "Fanart - Background";
            MAP_TYPES[LaunchboxImageType.FanartBoxBack] = "Fanart - Box - Back";
            MAP_TYPES[LaunchboxImageType.FanartBoxFront] = "Fanart - Box - Front";
            MAP_TYPES[LaunchboxImageType.FanartCartBack] = "Fanart - Cart - Back";
            MAP_TYPES[LaunchboxImageType.FanartCartFront] = "Fanart - Cart - Front";
            MAP_TYPES[LaunchboxImageType.FanartDisc] = "Fanart - Disc";
            MAP_TYPES[LaunchboxImageType.ScreenshotGameOver] = "Screenshot - Game Over";
            MAP_TYPES[LaunchboxImageType.ScreenshotGameplay] = "Screenshot - Gameplay";
            MAP_TYPES[LaunchboxImageType.ScreenshotGameSelect] = "Screenshot - Game Select";
            MAP_TYPES[LaunchboxImageType.ScreenshotGameTitle] = "Screenshot - Game Title";
            MAP_TYPES[LaunchboxImageType.ScreenshotHighScores] = "Screenshot - High Scores";
            MAP_TYPES[LaunchboxImageType.SteamBanner] = "Steam Banner";

            // Capacity is taken from the forward map because the reverse map holds the same number
            // of entries.
            Dictionary<String, LaunchboxImageType> flipped = new Dictionary<String, LaunchboxImageType>(MAP_TYPES.Count);
            foreach (LaunchboxImageType type in MAP_TYPES.Keys)
            {
                flipped[MAP_TYPES[type]] = type;
            }
            MAP_TYPES_FLIPPED = flipped;
        }

    }
}
