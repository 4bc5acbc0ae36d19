/*
 * Declares shape file storage: lookup by path and upsert of one shape file.
 */
using Solriren.Shared.Models.ShapeFile;

namespace Solriren.Data.Database.Repository;

public interface IShapeFileRepository
{
    Task<ShapeFile> RetrieveShapeFileByPath(string path);

    Task UpsertShapeFile(ShapeFile shapeFile);
}
