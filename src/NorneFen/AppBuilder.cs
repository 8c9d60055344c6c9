/*
 * Asset that holds build settings and formats the stored build tick as UTC and local time strings
 * using timeFormat.
 */
using System;
using UnityEngine;

namespace NorneFen
{
    public class AppBuilder : ScriptableObject
    {
        [Platform]
        public string   platform;
        public string   targetPath;

        [DateTimeAttribute]
        public long     buildTick;

        public string   bundleVersion;
        public int      androidVersionCode;

        public string   iOSBuildNumber;

        public string   timeFormat = "yyyy/MM/dd hh:mm";

        public string   buildTimeUtc
        {
            get
            {
                // A tick of zero counts as "no build time" and gives an empty string instead of
                // the year 0001.
                return buildTick == 0 ? string.Empty : new DateTime(buildTick).ToString(timeFormat);
            }    
        }

        public string   buildTimeLocal
        {
            get
            {
                // The ticks make a DateTime of unspecified kind, which ToLocalTime treats as UTC
                // before converting.
                return buildTick == 0 ? string.Empty : new DateTime(buildTick).ToLocalTime().ToString(timeFormat);
            }
        }
    }
}
