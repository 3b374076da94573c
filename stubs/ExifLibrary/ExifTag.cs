// Stand-in for ExifLibrary (ExifLibNet) ExifTag: the IFD0 tags the code sets, by their EXIF tag numbers.
namespace ExifLibrary
{
    /// <summary>
    /// The EXIF tags the code writes.
    /// </summary>
    public enum ExifTag
    {
        Make = 0x010F,
        Model = 0x0110,
        DateTime = 0x0132
    }
}
