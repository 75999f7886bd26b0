/*
 * Holds LaunchBox settings read from an XML file: a community star rating threshold and, for each
 * image slot, an ordered list of LaunchboxImageType values to try. One shared instance is created
 * on first access to Instance. The DoLoadSettingsFromDisk override fills the GamesConfig and
 * ImageConfig objects in place, turning image type names into enum values through
 * LaunchboxImageTypeComparator.
 */
using System;
using System.Windows;
using System.Xml.Linq;

using Unbroken.LaunchBox.Plugins;

namespace Caldafen.Bigbox.Utils.Db
{
    internal class LaunchboxSettings : AbstractSettings
    {

        private static LaunchboxSettings INSTANCE = null;
        private static readonly Object SINGLETON_LOCK = new Object();
        /// <summary>
        /// Every read takes the lock, so two threads can never construct two instances; the cost is
        /// one lock per access.
        /// </summary>
        public static LaunchboxSettings Instance
        {
            get {
                lock (SINGLETON_LOCK)
                {
                    if (INSTANCE == null)
                    {
                        INSTANCE = new LaunchboxSettings();
                    }
                }
                return INSTANCE;
            }
        }
        private LaunchboxSettings() : base() { }




        /// <summary>
        /// Games and Image return the same objects for the life of the instance. A load changes
        /// their contents rather than replacing them, so callers holding a reference see the new
        /// values.
        /// </summary>
        private GamesConfig _games = new GamesConfig();
        public GamesConfig Games
        {
            get { return _games; }
        }

        public class GamesConfig
        {

            private uint _communityStarRatingThreshold;
            /// <summary>
            /// 0 means the rating count is not considered. The setter is internal, so only this
            /// assembly writes the value.
            /// </summary>
            public uint CommunityStarRatingThreshold
            {
                get { return _communityStarRatingThreshold; }
                internal set { _communityStarRatingThreshold = value; }
            }
        }



        private ImageConfig _image = new ImageConfig();
        public ImageConfig Image
        {
            get { return _image; }
        }

        public class ImageConfig
        {

            /// <summary>
            /// Lists types in priority order as read from the file. It is null before the first
            /// load and null when its element is absent, and an unknown name appears as NONE at its
            /// position.
            /// </summary>
            private LaunchboxImageType[] _priorities4Background;
            public LaunchboxImageType[] Priorities4Background
            {
                get { return _priorities4Background; }
                internal set { _priorities4Background = value; }
            }

            private LaunchboxImageType[] _priorities4Box3D;
            public LaunchboxImageType[] Priorities4Box3D
            {
                get { return _priorities4Box3D; }
                internal set { _priorities4Box3D = value; }
            }

            private LaunchboxImageType[] _priorities4BoxBack;
            public LaunchboxImageType[] Priorities4BoxBack
            {
                get { return _priorities4BoxBack; }
                internal set { _priorities4BoxBack = value; }
            }

            private LaunchboxImageType[] _priorities4BoxFront;
            public LaunchboxImageType[] Priorities4BoxFront
            {
                get { return _priorities4BoxFront; }
                internal set { _priorities4BoxFront = value; }
            }

            private LaunchboxImageType[] _priorities4Cart3D;
            public LaunchboxImageType[] Priorities4Cart3D
            {
                get { return _priorities4Cart3D; }
                internal set { _priorities4Cart3D = value; }
            }

            private LaunchboxImageType[] _priorities4CartBack;
            public LaunchboxImageType[] Priorities4CartBack
            {
                get { return _priorities4CartBack; }
                internal set { _priorities4CartBack = value; }
            }

            private LaunchboxImageType[] _priorities4CartFront;
            public LaunchboxImageType[] Priorities4CartFront
            {
                get { return _priorities4CartFront; }
                internal set { _priorities4CartFront = value; }
            }

            /// <summary>
            /// Not read from the file. Each get returns a new one-element array, so changing the
            /// returned array does not affect later calls.
            /// </summary>
            public LaunchboxImageType[] Priorities4ClearLogo
            {
                get { return new LaunchboxImageType[] { LaunchboxImageType.ClearLogo }; }
            }

            private LaunchboxImageType[] _priorities4Screenshot;
            public LaunchboxImageType[] Priorities4Screenshot
            {
                get { return _priorities4Screenshot; }
                internal set { _priorities4Screenshot = value; }
            }

            public LaunchboxImageType[] Priorities4SteamBanner
            {
                get { return new LaunchboxImageType[] { LaunchboxImageType.SteamBanner }; }
            }
        }




        protected override bool DoLoadSettingsFromDisk(XElement root)
        {
            
            // If ConsiderCommunityStarRatings is missing or not true, the threshold is 0. If it is
            // true, a count that is missing, unparsable or above 65535 also gives 0.
            if (XmlUtils.YankAsBool(root, "ConsiderCommunityStarRatings"))
            {
                _games.CommunityStarRatingThreshold = XmlUtils.YankAsUInt16(root, "MinimumCommunityRatingCountBeforeConsidering");
            }
            else
            {
                _games.CommunityStarRatingThreshold = 0;
            }

            
            // All eight lists are replaced on every load. A setting removed from the file
            // therefore resets to null rather than keeping the previous list.
            _image.Priorities4Background = ConvertImagePriorities2LIT(XmlUtils.YankAsStringArray(root, "BackgroundImageTypePriorities"));
            _image.Priorities4Box3D = ConvertImagePriorities2LIT(XmlUtils.YankAsStringArray(root, "Box3dImageTypePriorities"));
            _image.Priorities4BoxBack = ConvertImagePriorities2LIT(XmlUtils.YankAsStringArray(root, "BackImageTypePriorities"));
            _image.Priorities4BoxFront = ConvertImagePriorities2LIT(XmlUtils.YankAsStringArray(root, "FrontImageTypePriorities"));
            _image.Priorities4Cart3D = ConvertImagePriorities2LIT(XmlUtils.YankAsStringArray(root, "Cart3dImageTypePriorities"));
            _image.Priorities4CartBack = ConvertImagePriorities2LIT(XmlUtils.YankAsStringArray(root, "CartBackImageTypePriorities"));
            _image.Priorities4CartFront = ConvertImagePriorities2LIT(XmlUtils.YankAsStringArray(root, "CartFrontImageTypePriorities"));
            _image.Priorities4Screenshot = ConvertImagePriorities2LIT(XmlUtils.YankAsStringArray(root, "ScreenshotsImageTypePriorities"));


            // Always returns true; this method reports no failure case.
            return true;
        }

        protected override string GetSettingsFilename()
        {
            return "Settings.xml";
        }

        #region Utilities

        /// <summary>
        /// Keeps length and order. After splitting, "Box - Front, Box - 3D" becomes [BoxFront,
        /// Box3D] and "Box - Front, Foo" becomes [BoxFront, NONE]. A null or empty input returns
        /// null.
        /// </summary>
        private static LaunchboxImageType[] ConvertImagePriorities2LIT(String[] imageTypesLB) {

            if (imageTypesLB != null && imageTypesLB.Length != 0)
            {
                LaunchboxImageType[] priorities = new LaunchboxImageType[imageTypesLB.Length];
                for (int i = 0; i < imageTypesLB.Length; i++)
                {
                    priorities[i] = LaunchboxImageTypeComparator.ConvertFromTypeLB(imageTypesLB[i]);
                }
                return priorities;
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
