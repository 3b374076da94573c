/*
 * Plain holder of string fields describing an available release; it has no behaviour of its own.
 */
namespace com.dormetro.windows.AppKit
{
    public class ICUpdateInfo
    {
        public string version;
        public string download_url;
        public string release_note;
        public string release_date;
        public string product;
        public string web_url;
    }
}
