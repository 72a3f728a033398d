// Stand-in for the EXIF reader the app used on the phone (ExifReader.ReadJpeg giving a JpegInfo
// with the picture's ExifOrientation). It hands on to the served package MetadataExtractor for
// the orientation tag (0x0112) of the first IFD. The enum's values are the tag's values, and
// Undefined (9) stands for a picture without one.
using System;
using System.IO;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

public enum ExifOrientation
{
    BottomRight = 3,
    TopRight = 6,
    BottomLeft = 8,
    Undefined = 9,
}

public partial class JpegInfo
{
    public ExifOrientation Orientation;
}

public static partial class ExifReader
{
    /// <summary>Reads the JPEG's EXIF orientation; Undefined when it has none.</summary>
    public static JpegInfo ReadJpeg(Stream stream, string fileName)
    {
        JpegInfo info = new JpegInfo { Orientation = ExifOrientation.Undefined };
        ExifIfd0Directory ifd0 = ImageMetadataReader.ReadMetadata(stream).OfType<ExifIfd0Directory>().FirstOrDefault();
        int orientation;
        if (ifd0 != null && ifd0.TryGetInt32(ExifDirectoryBase.TagOrientation, out orientation))
            info.Orientation = (ExifOrientation)orientation;
        return info;
    }
}
