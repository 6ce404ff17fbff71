/*
 * Maps a launch profile's resolution and full-screen flag onto four ScreenMode keys in
 * ini\GameSetup.ini, creating the ini folder when needed. It does nothing when the profile is
 * null, opts out of screen changes, or the client directory is blank.
 */
using CLCore.Models;
using System;
using System.IO;

namespace CLCore.Updater
{
    // Writes the client screen mode into ini\GameSetup.ini per the selected profile.
    public static class ClientScreenSettings
    {
        public static void Apply(string clientDirectory, ServerLaunchProfile profile, uint serverVersion)
        {
            if (profile == null || profile.DisableScreenChanges)
                return;

            if (string.IsNullOrWhiteSpace(clientDirectory))
                return;

            profile.Normalize();

            string iniDirectory = Path.Combine(clientDirectory, "ini");
            Directory.CreateDirectory(iniDirectory);

            string gameSetupPath = Path.Combine(iniDirectory, "GameSetup.ini");

            // Any other resolution, including null, falls back to 800x600. For example, "1280x720"
            // writes 800 by 600 with record "0" or "1".
            bool is1920 = string.Equals(profile.Resolution, "1920x1080", StringComparison.OrdinalIgnoreCase);
            bool is1024  = string.Equals(profile.Resolution, "1024x768",  StringComparison.OrdinalIgnoreCase);

            string width  = is1920 ? "1920" : (is1024 ? "1024" : "800");
            string height = is1920 ? "1080" : (is1024 ? "768"  : "600");

            bool fullScreen = profile.FullScreen;

            // From build 5600 a full-screen 1920x1080 client is written as windowed.
            bool forceWindowed = is1920 && fullScreen && serverVersion >= 5600;
            // For 1920x1080 full screen, serverVersion 5600 gives FullScrType "1" (windowed),
            // while 5599 gives "0".
            bool effectiveFullScreen = fullScreen && !forceWindowed;

            var ini = new IniManager(gameSetupPath, "ScreenMode");
            // The value is inverted: "0" means full screen and "1" means windowed.
            ini.Write("ScreenMode", "FullScrType", effectiveFullScreen ? "0" : "1");
            ini.Write("ScreenMode", "ScrWidth",    width);
            ini.Write("ScreenMode", "ScrHeight",   height);

            string modeRecord;
            // 1920x1080 writes "4" whether or not it ends up full screen.
            if (is1920)
                modeRecord = "4";
            else if (is1024)
                modeRecord = effectiveFullScreen ? "3" : "2";
            else
                modeRecord = effectiveFullScreen ? "1" : "0";

            ini.Write("ScreenMode", "ScreenModeRecord", modeRecord);
        }
    }
}
