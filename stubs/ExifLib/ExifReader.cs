// Stand-in for ExifLib's ExifReader, written from LinesMan's calls. The reading is handed to
// MetadataExtractor; this class gives back the tags that LinesMan reads, in the types it asks for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace ExifLib
{
    /// <summary>The Exif tags that LinesMan reads, by their Exif numbers.</summary>
    public enum ExifTags
    {
        GPSLatitude = 0x0002,
        GPSLongitude = 0x0004,
        GPSAltitude = 0x0006,
        DateTime = 0x0132,
        Rating = 0x4746,
        UserComment = 0x9286,
        DateTimeDigitized = 0x9004,
        XPComment = 0x9C9C,
    }

    public class ExifReader : IDisposable
    {
        private readonly IReadOnlyList<MetadataExtractor.Directory> directories;

        public ExifReader(string path)
        {
            directories = ImageMetadataReader.ReadMetadata(path);
        }

        /// <summary>
        /// GPS latitude and longitude come as double[3] (degrees, minutes, seconds), the altitude as
        /// double, the rating as its number, the other tags as strings; false where the photo has
        /// no such tag.
        /// </summary>
        public bool GetTagValue<T>(ExifTags tag, out T value)
        {
            object result = Read(tag);
            if (result is T)
            {
                value = (T)result;
                return true;
            }
            value = default(T);
            return false;
        }

        private object Read(ExifTags tag)
        {
            int id = (int)tag;
            switch (tag)
            {
                case ExifTags.GPSLatitude:
                case ExifTags.GPSLongitude:
                    {
                        GpsDirectory gps = directories.OfType<GpsDirectory>().FirstOrDefault(d => d.ContainsTag(id));
                        Rational[] dms = null == gps ? null : gps.GetRationalArray(id);
                        if (null == dms || 3 != dms.Length)
                        {
                            return null;
                        }
                        return dms.Select(r => r.ToDouble()).ToArray();
                    }
                case ExifTags.GPSAltitude:
                    {
                        GpsDirectory gps = directories.OfType<GpsDirectory>().FirstOrDefault(d => d.ContainsTag(id));
                        Rational altitude;
                        if (null == gps || !gps.TryGetRational(id, out altitude))
                        {
                            return null;
                        }
                        return altitude.ToDouble();
                    }
            }

            ExifDirectoryBase exif = directories.OfType<ExifDirectoryBase>()
                .FirstOrDefault(d => !(d is GpsDirectory) && d.ContainsTag(id));
            if (null == exif)
            {
                return null;
            }
            switch (tag)
            {
                case ExifTags.Rating:
                    {
                        int rating;
                        return exif.TryGetInt32(id, out rating) ? (object)rating : null;
                    }
                case ExifTags.XPComment:
                    {
                        byte[] utf16 = exif.GetByteArray(id);
                        return null == utf16 ? null : Encoding.Unicode.GetString(utf16).TrimEnd('\0');
                    }
                case ExifTags.UserComment:
                    // The description takes off the comment's character code header.
                    return exif.GetDescription(id);
                default:
                    return exif.GetString(id);
            }
        }

        public void Dispose()
        {
        }
    }
}
