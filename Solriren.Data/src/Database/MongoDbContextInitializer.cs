/*
 * Seeds MongoDB collections. InitializeAsync runs only the gateway error seed, which replaces the
 * GatewayErrors collection with rows read from seedData/gatewayErrors.csv, relative to the working
 * directory. SeedFieldChunk builds a synthetic grid of spray coordinates in memory, groups them by
 * zone key, and writes one FieldChunk document per zone.
 */
using Solriren.Domain.Mapping;
using Solriren.Shared;
using Solriren.Shared.Attributes;
using Solriren.Shared.Models;
using MongoDB.Driver;

namespace Solriren.Data.Database
{
    [UnitTestCoverageExclude("Deferred")]
    public static class MongoDbContextInitializer
    {
        [UnitTestCoverageExclude("Deferred")]
        public static async Task InitializeAsync(this IMongoDbContext context)
        {
            await SeedGatewayErrors(context);
        }

        internal static async Task SeedGatewayErrors(IMongoDbContext context)
        {
            var database = context.GetDatabase();
            // Dropping first means each run replaces the data instead of appending to it. It also
            // lets CreateCollection succeed, since MongoDB rejects creating a collection that
            // already exists.
            await database.DropCollectionAsync("GatewayErrors");
            database.CreateCollection("GatewayErrors");

            var gatewayErrorCollection = database.GetCollection<GatewayError>("GatewayErrors");
            // Indexing [0] throws IndexOutOfRangeException when no matching file is found.
            var csvPath = Directory.GetFiles("seedData", "gatewayErrors.csv")[0];

            var gatewayErrors = new List<GatewayError>();
            using var streamReader = File.OpenText(csvPath);
            while (!streamReader.EndOfStream)
            {
                var line = streamReader.ReadLine();
                // Splits on every comma with no quote handling. A line with fewer than three
                // fields throws IndexOutOfRangeException, and any extra fields are ignored.
                var data = line.Split(',');
                gatewayErrors.Add(new GatewayError()
                {
                    ErrorCode = data[0],
                    Description = data[1],
                    Fault = data[2]
                });
            }

            await gatewayErrorCollection.InsertManyAsync(gatewayErrors);
        }

        internal static async Task SeedFieldChunk(IMongoDbContext context)
        {
            var database = context.GetDatabase();
            var fieldChunkCollection = database.GetCollection<FieldChunk>("FieldChunks");
            var fieldChunks = new Dictionary<string,FieldChunk>();
            var rand = new Random();

            // x and y each take 3,219 values, from 0 to 1,609,000 in steps of 500. With chunk size
            // 64,000 that gives 26 by 26 zones; for example, point (64,500, 0) gets the key "64000
            // 0".
            for (int x = 0; x < 1_609_300; x += 500)
            {
                for (int y = 0; y < 1_609_300; y += 500)
                {
                    var zk = ZoneKeyCalculator.GetZoneKey(64000, x, y);
                    if(!fieldChunks.ContainsKey(zk))
                    {
                        fieldChunks.Add(zk, new FieldChunk()
                        {
                            SpraySessionId = "1",
                            ZoneKey = zk
                        });
                    }
                    fieldChunks[zk].AddCoordinates(new List<SprayCoordinate>()
                    {
                        new SprayCoordinate()
                        {
                            X=x,
                            Y=y,
                            Data = new SprayData()
                            {
                                ErrorCode = (byte)(rand.Next(0,100) == 1 ? 14 : 15),
                                State = 100,
                                Value = 1.0
                            }
                        }
                    });
                }
            }
            foreach (var fc in fieldChunks.Values)
            {
                await fieldChunkCollection.InsertOneAsync(fc);
            }
        }
    }
}
