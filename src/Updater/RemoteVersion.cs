namespace CLCore.Updater
{
    // A client or launcher build as the web API publishes it.
    public class RemoteVersion
    {
        public string Version { get; set; }
        public string LauncherVersion { get; set; }
        public string LauncherUrl { get; set; }
        public string InstallerUrl { get; set; }
        public string LauncherSha256 { get; set; }
        public string Message { get; set; }
    }
}
