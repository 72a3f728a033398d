// Stand-in for the EXIF reader the app used on the phone (ExifReader.ReadJpeg giving a JpegInfo
// with the picture's ExifOrientation). It hands on to the served package MetadataExtractor for
// the orientation tag (0x0112) of the first IFD. The enum's values are the tag's values.
using System;
using System.IO;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

public enum ExifOrientation
{
    UNDEFINED = 0,
    ROTATE_180 = 3,
    ROTATE_90_CW = 6,
    ROTATE_270_CW = 8,
}

public partial class JpegInfo
{
    public ExifOrientation Orientation;
}

public static partial class ExifReader
{
    /// <summary>Reads the JPEG's EXIF orientation; UNDEFINED when it has none.</summary>
    public static JpegInfo ReadJpeg(Stream stream, string fileName)
    {
        JpegInfo info = new JpegInfo { Orientation = ExifOrientation.UNDEFINED };
        ExifIfd0Directory ifd0 = ImageMetadataReader.ReadMetadata(stream).OfType<ExifIfd0Directory>().FirstOrDefault();
        int orientation;
        if (ifd0 != null && ifd0.TryGetInt32(ExifDirectoryBase.TagOrientation, out orientation))
            info.Orientation = (ExifOrientation)orientation;
        return info;
    }
}
