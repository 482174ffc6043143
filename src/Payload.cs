/*
 * Bundles a zip path, a DownloadLinkObject and a success flag; no logic.
 */
namespace Win32Library
{
    public class Payload
    {
        public string ZipPath { get; set; }
        public Models.DownloadLinkObject DownloadedLink { get; set; }
        public bool DownloadSucceeded { get; set; }
    }
}
