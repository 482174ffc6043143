/*
 * Mutable holder of a download link with version and type strings; nothing is validated.
 */
namespace Win32Library.Models
{
    public class DownloadLinkObject
    {
        public string DownloadLink { get; set; }
        public string SpecificVersion { get; set; }
        public string EffectiveVersion { get; set; }
        public string Type { get; set; }
    }
}
