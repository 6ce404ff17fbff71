/*
 * Reports copy progress as completed versus total bytes plus the current file.
 */
namespace CLCore.Updater
{
    public class CloneProgress
    {
        public long CompletedBytes { set; get; }
        public long TotalBytes { set; get; }
        public string CurrentFile { set; get; }
        /// <summary>
        /// A zero total yields 0 instead of dividing by zero; 50 of 200 gives 25.
        /// </summary>
        public double Percentage => TotalBytes > 0 ? (CompletedBytes * 100.0) / TotalBytes : 0;
    }
}
