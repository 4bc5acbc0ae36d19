/*
 * Produces shapefile bytes by hand. Each record's content is built in BitConverter order, then
 * framed by a big-endian record number and length. A 100-byte header is added once the total size
 * is known. When rates are given, a dBase table is written beside the .shp under the same name,
 * with one row of numeric ID and RATE per record.
 */
using System.Text;

namespace Solriren.Tests;

/// <summary>
/// Writes small polygon shape files (.shp) with a .dbf of one rate per record, as a GIS tool
/// would.
/// </summary>
public static class ShapeFileWriter
{
    /// <summary>
    /// Each record is a list of rings (outer ring first, then holes) of (longitude, latitude)
    /// points; returns the path of the .shp.
    /// </summary>
    public static string Write(string directory, string name, List<List<(double X, double Y)>>[] records, double[] rates = null)
    {
        var shp = new List<byte>();
        foreach (var (rings, number) in records.Select((r, i) => (r, i + 1)))
        {
            var points = rings.SelectMany(r => r).ToList();
            var content = new List<byte>();
            // Shape type 5 is a polygon. The content then holds the bounding box, the part count,
            // the point count, each part's start index and every point in turn.
            content.AddRange(BitConverter.GetBytes(5));
            foreach (var v in new[] { points.Min(p => p.X), points.Min(p => p.Y), points.Max(p => p.X), points.Max(p => p.Y) })
            {
                content.AddRange(BitConverter.GetBytes(v));
            }

            content.AddRange(BitConverter.GetBytes(rings.Count));
            content.AddRange(BitConverter.GetBytes(points.Count));
            var start = 0;
            foreach (var ring in rings)
            {
                // Part starts are point indices, so rings of 5 and 4 points give starts of 0 and
                // 5.
                content.AddRange(BitConverter.GetBytes(start));
                start += ring.Count;
            }

            foreach (var (x, y) in points)
            {
                content.AddRange(BitConverter.GetBytes(x));
                content.AddRange(BitConverter.GetBytes(y));
            }

            shp.AddRange(BigEndian(number));
            // Lengths count 16-bit words. One ring of four points makes 4+32+4+4+4+64 = 112
            // content bytes, which is written as 56.
            shp.AddRange(BigEndian(content.Count / 2));
            shp.AddRange(content);
        }

        var header = new byte[100];
        BigEndian(9994).CopyTo(header, 0);
        // The file length at offset 24 counts the header as well; the version 1000 and the shape
        // type follow in BitConverter order.
        BigEndian((100 + shp.Count) / 2).CopyTo(header, 24);
        BitConverter.GetBytes(1000).CopyTo(header, 28);
        BitConverter.GetBytes(5).CopyTo(header, 32);
        var path = Path.Combine(directory, name + ".shp");
        File.WriteAllBytes(path, header.Concat(shp).ToArray());

        if (rates != null)
        {
            var dbf = new List<byte> { 3, 126, 1, 1 };
            dbf.AddRange(BitConverter.GetBytes(rates.Length));
            // The header length covers the 32-byte header, two 32-byte field descriptors and the
            // 0x0D terminator. Each row is 13 bytes: a deletion flag plus 4 and 8 characters.
            dbf.AddRange(BitConverter.GetBytes((short)(32 + 64 + 1)));
            dbf.AddRange(BitConverter.GetBytes((short)13));
            dbf.AddRange(new byte[20]);
            dbf.AddRange(Field("ID", 4, 0));
            dbf.AddRange(Field("RATE", 8, 2));
            dbf.Add(0x0D);
            foreach (var (rate, i) in rates.Select((r, i) => (r, i + 1)))
            {
                // Row 1 with rate 12.5 becomes a space, then "   1", then "   12.50".
                dbf.AddRange(Encoding.ASCII.GetBytes(" " + i.ToString().PadLeft(4) + rate.ToString("F2").PadLeft(8)));
            }

            dbf.Add(0x1A);
            File.WriteAllBytes(Path.Combine(directory, name + ".dbf"), dbf.ToArray());
        }

        return path;
    }

    private static byte[] BigEndian(int value) => BitConverter.GetBytes(value).Reverse().ToArray();

    private static byte[] Field(string name, byte length, byte decimals)
    {
        var field = new byte[32];
        Encoding.ASCII.GetBytes(name).CopyTo(field, 0);
        field[11] = (byte)'N';
        field[16] = length;
        field[17] = decimals;
        return field;
    }
}
