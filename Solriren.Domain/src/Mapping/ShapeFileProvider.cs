/*
 * Loads a shape file from disk by extension, accepting only ".shp" in any letter case.
 * Prescription values are added from a ".dbf" file of the same name when one exists.
 */
using System;
using System.IO;
using Solriren.Shared.Attributes;
using Solriren.Shared.Extensions;
using Solriren.Shared.Models.ShapeFile;

namespace Solriren.Domain.Mapping
{
    [UnitTestCoverageExclude("Deferred for expediency")]
    public static class ShapeFileProvider
    {
        public static ShapeFile LoadShapeFile(string path)
        {
            // A null or empty path reads no file and returns a shape file holding only that path.
            if (string.IsNullOrEmpty(path))
            {
                return new ShapeFile { Path = path };
            }
            var extension = Path.GetExtension(path).ToLower();

            switch (extension)
            {
                case ".shp":
                    {
                        return ShapeFileFromPath(path);
                    }
                default:
                    // Every extension other than ".shp" is rejected, including a path with no
                    // extension.
                    throw new NotImplementedException("This type of file cannot be processed");
            }
        }

        /// <summary>
        /// Parses the raw bytes into a shape, then records the path it came from.
        /// </summary>
        private static ShapeFile ShapeFileFromPath(string path)
        {
            var bytes = File.ReadAllBytes(path);
            var shapeFile = bytes.ToShapeFile();
            shapeFile.Path = path;

            // The .dbf sibling supplies prescription values; without it the shape loads with none.
            var dbfPath = Path.ChangeExtension(path, ".dbf");

            if (File.Exists(dbfPath))
            {
                var dbfBytes = File.ReadAllBytes(dbfPath);
                shapeFile.PrescriptionValues = dbfBytes.ToPrescriptionValues();
            }

            return shapeFile;
        }
    }
}
