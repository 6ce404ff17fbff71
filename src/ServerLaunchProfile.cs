namespace CLCore.Models
{
    // How the game client's screen is set up when a server is launched.
    public class ServerLaunchProfile
    {
        public bool DisableScreenChanges { get; set; }
        public string Resolution { get; set; }
        public bool FullScreen { get; set; }

        // " 1024 x 768 " reads as "1024x768".
        public void Normalize()
        {
            Resolution = Resolution?.Trim().Replace(" ", string.Empty);
        }
    }
}
