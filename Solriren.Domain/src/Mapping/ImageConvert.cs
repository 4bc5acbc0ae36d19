/*
 * Converts spray coverage between coordinate collections and PNG tiles, with one pixel per
 * resolution-sized cell. Two pixel encodings are used. ToCoverageImage and
 * ToSprayCoordinateDictionary store the state as an RGB colour and the value in alpha.
 * MergeCoordinates, ToSprayCoordinates and ToCoverageHashSet store the target rate divided by 10
 * as a 16-bit number in red and green, the value as a percentage of target in blue, and the state
 * in alpha. In every method, pixel index p maps to x = p / (width / resolution) and y = p %
 * (height / resolution), so readers and writers must share width, height, resolution and offsets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Solriren.Shared.Attributes;
using Solriren.Shared.Models;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Advanced;
using SixLabors.ImageSharp.PixelFormats;
using System.Numerics;

namespace Solriren.Domain.Mapping;

public static class ImageConvert
{
    public static byte[] ToCoverageImage(this IEnumerable<SprayCoordinate> sprayCoordinates, int resolution, int width, int height, int xoffset, int yoffset)
    {
        var coordinateMap = sprayCoordinates.ToDictionary((k) => (k.X, k.Y), (v) => v.Data);
        return ToCoverageImage(coordinateMap, resolution, width, height, xoffset, yoffset);
    }

    public static byte[] ToCoverageImage(this Dictionary<(int, int), SprayData> values, int resolution, int width, int height, int xoffset, int yoffset)
    {
        //Up convert the width and heigt by resolution to be an appropriate scale
        var upwidth = width / resolution;
        var upheight = height / resolution;

        // Four bytes per Rgba32 pixel. Cells with no data stay zero, which is transparent black.
        var img = new byte[upwidth * upheight * 4];
        for (int y = 0; y < upheight; y++)
        {
            for (int x = 0; x < upwidth; x++)
            {
                //Multiply X Y by resolution and then add the desired offsets to normalize
                var X = x * resolution + xoffset;
                var Y = y * resolution + yoffset;

                if (!values.ContainsKey((X, Y)))
                {
                    continue;
                }

                int state = values[(X, Y)].State;

                // The value is scaled into alpha and capped. For example, 0.5 gives 127 because
                // the byte cast truncates 127.5, and anything above 1 gives 255.
                byte d = (byte)(values[(X, Y)].Value > 1 ? 255d : values[(X, Y)].Value * 255);
                (byte, byte, byte) color = ColorFromState(state);
                // Places cell (x, y) at pixel x * upwidth + y, so x selects the image row. For
                // example, upwidth 10, x 3 and y 2 give pixel 32, byte 128. The readers below
                // invert exactly this layout.
                int imgPos = y * 4 + x * upwidth * 4;
                img[imgPos] = color.Item1;
                img[imgPos + 1] = color.Item2;
                img[imgPos + 2] = color.Item3;
                img[imgPos + 3] = d;
            }
        }

        Image<Rgba32> image = Image.LoadPixelData<Rgba32>(img, upwidth, upheight);
        using (MemoryStream ms = new MemoryStream())
        {
            image.SaveAsPng(ms);
            return ms.ToArray();
        }
    }

    public static Dictionary<(int, int), SprayData> ToSprayCoordinateDictionary(this byte[] data, int resolution, int width, int height, int xoffset, int yoffset)
    {
        if (data == null)
        {
            return new Dictionary<(int, int), SprayData>();
        }

        var coordinateMap = new Dictionary<(int, int), SprayData>();
        using Image<Rgba32> image = Image.Load<Rgba32>(data);
        // Only the first memory block is read, so this depends on the whole image being held in
        // one contiguous buffer.
        var pixelArray = image.GetPixelMemoryGroup().ToArray()[0].Span;
        var bytes = MemoryMarshal.AsBytes(pixelArray).ToArray();

        for (int i = 0; i < bytes.Length; i += 4)
        {
            var r = bytes[i];
            var g = bytes[i + 1];
            var b = bytes[i + 2];
            var a = bytes[i + 3];
            var av = a / 255d;
            int state = StateFromColor(r, g, b);
            // A colour that matches no known state yields 0 and is dropped, so the black written
            // for unknown states never reads back.
            if (state > 0)
            {
                // Inverts the writer's layout. With upwidth and upheight 10, resolution 500 and
                // zero offsets, pixel 32 gives X = 1500 and Y = 1000.
                var X = (i / 4) / (width / resolution) * resolution + xoffset;
                var Y = ((i / 4) % (height / resolution)) * resolution + yoffset;
                coordinateMap.Add((X, Y), new SprayData { State = state, Value = av, ErrorCode = 15 });
            }
        }

        return coordinateMap;
    }

    public static List<SprayCoordinate> ToSprayCoordinates(this byte[] data, int resolution, int width, int height,
        int xoffset, int yoffset)
    {
        if (data == null)
        {
            return new List<SprayCoordinate>();
        }

        var coordinateMap = new List<SprayCoordinate>();
        using Image<Rgba32> image = Image.Load<Rgba32>(data);
        var pixelArray = image.GetPixelMemoryGroup().ToArray()[0].Span;
        var bytes = MemoryMarshal.AsBytes(pixelArray).ToArray();

        for (int i = 0; i < bytes.Length; i += 4)
        {
            var r = bytes[i];
            var g = bytes[i + 1];
            var b = bytes[i + 2];
            var a = bytes[i + 3];
            // Merged tiles hold the state in alpha and the percentage of the target rate in blue.
            var av = b / 100d;
            // Alpha 0 means no coverage, so only pixels with a nonzero state become coordinates. A
            // blue of 80 becomes Value 0.8.
            int state = a;
            if (state > 0)
            {
                var X = (i / 4) / (width / resolution) * resolution + xoffset;
                var Y = ((i / 4) % (height / resolution)) * resolution + yoffset;
                coordinateMap.Add(new SprayCoordinate()
                {
                    X = X,
                    Y = Y, Data = new SprayData { 
                        State = state, Value = av, ErrorCode = 15 
                    }
                });
            }
        }

        return coordinateMap;
    }

    /// <summary>
    /// Returns a Hashtable that maps (X, Y) to the applied rate for every pixel whose blue is
    /// nonzero.
    /// </summary>
    public static Hashtable ToCoverageHashSet(this byte[] data, int resolution, int width, int height, int xoffset,
        int yoffset)
    {
        if (data == null)
        {
            return new Hashtable();
        }

        var coordinateMap = new Hashtable();
        HashSet<(int, int)> hashset = new HashSet<(int, int)>();
        using Image<Rgba32> image = Image.Load<Rgba32>(data);
        var pixelArray = image.GetPixelMemoryGroup().ToArray()[0].Span;
        var bytes = MemoryMarshal.AsBytes(pixelArray).ToArray();

        for (int i = 0; i < bytes.Length; i += 4)
        {
            var b = bytes[i + 2];
            if (b > 0)
            {
                // BitConverter reads the two bytes in the same machine order that GetBytes wrote
                // them in MergeCoordinates. Multiplying by 10 undoes the division, so a stored 25
                // gives 250.
                var g = BitConverter.ToUInt16(new[] { bytes[i], bytes[i + 1] }, 0) * 10;
                var r = bytes[i + 2];
                var a = bytes[i + 3];
                // Target rate times the blue percentage: 250 with blue 80 gives 200.
                var rateValue = (g * r / 100d);
                var X = (i / 4) / (width / resolution) * resolution + xoffset;
                var Y = ((i / 4) % (height / resolution)) * resolution + yoffset;
                hashset.Add((X, Y));
                coordinateMap.Add((X, Y), rateValue);
            }
        }

        return coordinateMap;
    }

    //Coordinate collection is a List of SprayCoordinate
    public static byte[] MergeCoordinates(this byte[] bytes, List<SprayCoordinate> coordinates, int resolution,
        int width, int height, int xoffset, int yoffset)
    {
        var upwidth = width / resolution;
        var upheight = height / resolution;
        // With no existing tile, starts from a blank upwidth × upheight PNG, so every pixel begins
        // with state 0.
        if (bytes == null || bytes.Length == 0)
        {
            using Image<Rgba32> b = Image.LoadPixelData<Rgba32>(new byte[upwidth * upheight * 4], upwidth, upheight);
            using (MemoryStream ms = new MemoryStream())
            {
                b.SaveAsPng(ms);
                bytes = ms.ToArray();
            }
        }

        // An existing tile must already be upwidth × upheight, because its pixel bytes are
        // reloaded with those dimensions below.
        Image<Rgba32> image = Image.Load<Rgba32>(bytes);
        var pixelArray = image.GetPixelMemoryGroup().ToArray()[0].Span;
        var bytesArray = MemoryMarshal.AsBytes(pixelArray).ToArray();

        foreach (var coord in coordinates)
        {
            if(coord.Data is null)
                continue;
            // Coordinates must fall inside the tile. A cell outside it gives an out-of-range
            // imgPos, and the write throws IndexOutOfRangeException.
            var x = (coord.X - xoffset) / resolution;
            var y = (coord.Y - yoffset) / resolution;
            int imgPos = y * 4 + x * upwidth * 4;
            int state = coord.Data.State;
            // The target rate is divided by 10 and truncated to 16 bits, so 250 is stored as 25
            // and 2505 as 250.
            byte[] rate = BitConverter.GetBytes((UInt16)(coord.Data.TargetRate / 10d));
            bytesArray[imgPos] = rate[0];
            bytesArray[imgPos + 1] = rate[1];
            // Blue is value over target rate as a percentage, e.g. 80 of 100 gives 80; ratios
            // above 2.55 are held at 255. Alpha holds the state.
            byte d = (byte)(coord.Data.Value / coord.Data.TargetRate > 2.55d ? 255d : (coord.Data.Value / coord.Data.TargetRate) * 100);
            bytesArray[imgPos + 2] = d;
            // Convert.ToByte throws OverflowException for a state outside 0–255.
            bytesArray[imgPos + 3] = System.Convert.ToByte(state);
        }

        image.Dispose();
        image = Image.LoadPixelData<Rgba32>(bytesArray, upwidth, upheight);
        using (MemoryStream ms = new MemoryStream())
        {
            image.SaveAsPng(ms);
            bytes = ms.ToArray();
        }

        image.Dispose();
        return bytes;
    }

    [UnitTestCoverageExclude("Ignored due to branching")]
    static (byte, byte, byte) ColorFromState(int state)
    {
        switch (state)
        {
            case 100:
                return (83, 174, 71);
            case 101:
                return (255, 127, 39);
            case 110:
                return (112, 146, 190);
            case 200:
                return (255, 55, 00);
            default:
                return (0, 0, 0);
        }
    }

    [UnitTestCoverageExclude("Ignored due to branching")]
    static int StateFromColor(byte red, byte green, byte blue)
    {
        if (red == 83 && green == 174 && blue == 71)
        {
            return 100;
        }
        if (red == 255 && green == 127 && blue == 39)
        {
            return 101;
        }
        if (red == 112 && green == 146 && blue == 190)
        {
            return 110;
        }
        if (red == 255 && green == 55 && blue == 0)
        {
            return 200;
        }
        return 0;
    }
}
