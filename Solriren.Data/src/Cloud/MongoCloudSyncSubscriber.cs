/*
 * Listens to MongoDB driver command events and raises SyncBatchChanged with the ObjectId and
 * collection name of documents written by insert, update and findAndModify commands. A
 * ReflectionEventSubscriber built over this instance routes each driver event to the matching
 * private Handle overload, and TryGetEventHandler simply delegates to it. Started events record
 * the collection name under the request id. Ids visible in the command itself raise events at
 * once. Ids known only from the reply, such as upserts, are raised on the succeeded event, which
 * reads the stored name. A started event must therefore precede its succeeded event for that
 * lookup to find the name.
 */
using System.Collections.Concurrent;
using Solriren.Shared.Attributes;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;
using MongoDB.Driver.Core.Events;
using MongoDB.Bson.Serialization;
using System.Reflection;


namespace Solriren.Data.Cloud;

[UnitTestCoverageExclude("Deferred")]
public class MongoCloudSyncSubscriber : IEventSubscriber, IMongoCloudSyncSubscriber
{
    /// <summary>
    /// Shared by the started and succeeded handlers: entries are added when a command starts and
    /// removed when it succeeds, so a request that never succeeds leaves its entry behind.
    /// </summary>
    private readonly ConcurrentDictionary<int, string> collectionNameByRequestId = new();

    public event CloudSyncEventHandler.SyncBatchChangedHandler? SyncBatchChanged;
    private readonly ReflectionEventSubscriber subscriber;

    public MongoCloudSyncSubscriber()
    {
        // The name "Handle" together with NonPublic and Instance selects the private Handle
        // overloads below; each overload's parameter type decides which driver event it receives.
        this.subscriber = new ReflectionEventSubscriber(this, "Handle", BindingFlags.NonPublic | BindingFlags.Instance);
    }

    public bool TryGetEventHandler<TEvent>(out Action<TEvent>? handler) => subscriber.TryGetEventHandler(out handler);

    private void Handle(CommandStartedEvent cmdStart)
    {
        string collectionName;
        BsonValue value;

        if (cmdStart.CommandName.Equals("insert"))
        {
            // Command names are matched case-sensitively, and the collection name is the value
            // stored under the command's own name.
            collectionName = cmdStart.Command["insert"].ToString();
            BsonArray documents = cmdStart.Command["documents"].AsBsonArray;
            // Each document entry that has an _id raises one event, so inserting three documents
            // raises three; entries that are not documents, or that lack _id, are skipped.
            foreach (BsonValue row in documents)
            {
                if (row.IsBsonDocument)
                {
                    BsonDocument doc = row.AsBsonDocument;
                    doc.TryGetValue("_id", out value);
                    if (value != null)
                    {
                        this.SyncBatchChanged?.Invoke(this, new SyncBatchChangedArgs(value.AsObjectId, cmdStart.Command["insert"].AsString));
                    }
                }
            }
            // TryAdd keeps the first name if this request id is already present.
            collectionNameByRequestId.TryAdd(cmdStart.RequestId, collectionName);
            return;
        }

        if (cmdStart.CommandName.Equals("findAndModify"))
        {
            // Only the name is recorded here, because the affected id is known only from the
            // reply, which HandleFindAndModify reads.
            collectionName = cmdStart.Command["findAndModify"].ToString();
            collectionNameByRequestId.TryAdd(cmdStart.RequestId, collectionName);
            return;
        }


        if (cmdStart.CommandName.Equals("update"))
        {
            BsonArray updates = cmdStart.Command["updates"].AsBsonArray;
            foreach (BsonValue row in updates)
            {
                // The id is taken from the filter "q" first, falling back to the update document
                // "u". Documents whose id is not an ObjectId, such as boundary groups, are not
                // batched.
                row.AsBsonDocument.TryGetValue("q",out var qValue);
                qValue.AsBsonDocument.TryGetValue("_id", out var id);
                if (id == null)
                {
                    row.AsBsonDocument.TryGetValue("u", out var uValue);
                    uValue.AsBsonDocument.TryGetValue("_id", out id);
                }
                // For example, an update filtered on an ObjectId _id raises an event at once,
                // while one filtered on a string _id raises none.
                if (id != null && id.IsObjectId)
                {
                    SyncBatchChanged?.Invoke(this, new SyncBatchChangedArgs(id.AsObjectId, cmdStart.Command["update"].AsString));
                }
            }
            // Recorded after the loop so that HandleUpdate can name the collection of a document
            // the update upserts.
            collectionName = cmdStart.Command["update"].ToString();
            collectionNameByRequestId.TryAdd(cmdStart.RequestId, collectionName);
        }
    }
    
    /// <summary>
    /// Dispatches findAndModify and update replies to their helpers, then removes the request's
    /// entry whatever the command was.
    /// </summary>
    private void Handle(CommandSucceededEvent cmdSuccess)
    {
        var commandName = cmdSuccess.CommandName;

        if (cmdSuccess.CommandName == "findAndModify" && commandName != null)
            HandleFindAndModify(cmdSuccess, commandName);
        
        if (cmdSuccess.CommandName == "update" && commandName != null)
            HandleUpdate(cmdSuccess, commandName);  

        if (collectionNameByRequestId.ContainsKey(cmdSuccess.RequestId))
        {
            collectionNameByRequestId.TryRemove(cmdSuccess.RequestId, out _);
        }
    }
    
    private void HandleUpdate(CommandSucceededEvent cmdSuccess, string commandName)
    {
        // The reply's "upserted" array lists the documents the update created. Only its first
        // entry is read, so an update that upserts several documents raises one event here.
        cmdSuccess.Reply.TryGetValue("upserted", out var value);
        if (value != null && value.IsBsonArray)
        {
            BsonArray rows = value.AsBsonArray;
            var id = rows.Values.FirstOrDefault();
            if (id != null && id.IsBsonDocument && id["_id"].IsObjectId)
            {
                id.AsBsonDocument.TryGetValue("_id",out var val);
                // Indexing the map relies on the entry added by the started handler for the same
                // request id.
                this.SyncBatchChanged?.Invoke(this, new SyncBatchChangedArgs(val.AsObjectId, collectionNameByRequestId[cmdSuccess.RequestId]));
            }
        }
    }

    private void HandleFindAndModify(CommandSucceededEvent cmd, string commandName)
    {
        cmd.Reply.TryGetValue("lastErrorObject", out var lastErrorObject);
        if (lastErrorObject != null)
        {
            // Round-tripping through JSON maps the reply fields onto LastErrorObject; fields it
            // does not declare are ignored.
            var lastError = BsonSerializer.Deserialize<LastErrorObject>(lastErrorObject.ToJson());
            if (!lastError.UpdatedExisting && lastError.UpsertedId != ObjectId.Empty)
            {
                // An upsert created the document, so its id comes from "upserted". A modify that
                // matched nothing, or a delete, has neither flag and raises no event.
                this.SyncBatchChanged?.Invoke(this, new SyncBatchChangedArgs(lastError.UpsertedId, collectionNameByRequestId[cmd.RequestId]));
            }
            else if (lastError.UpdatedExisting)
            {
                // When an existing document was modified, its id comes from the "value" document
                // in the reply.
                var id = cmd.Reply["value"]["_id"].AsObjectId;
                this.SyncBatchChanged?.Invoke(this, new SyncBatchChangedArgs(id, collectionNameByRequestId[cmd.RequestId]));
            }
            // Removed here as well, so the ContainsKey check in Handle then finds nothing to
            // remove.
            collectionNameByRequestId.TryRemove(cmd.RequestId, out var _);
            return;
        }
    }

    /*
     * The Last Error is returned in the findAndModify command
     */
    [BsonIgnoreExtraElements]
    class LastErrorObject
    {
        /// <summary>
        /// Of these fields, only UpsertedId and UpdatedExisting are read by HandleFindAndModify.
        /// </summary>
        [BsonElement("n")]
        public long N { get; set; }

        [BsonElement("upserted")]
        public ObjectId UpsertedId { get; set; }

        [BsonElement("isUpserted")]
        public bool IsUpserted { get; set; }
        [BsonElement("updatedExisting")]
        public bool UpdatedExisting { get; set; }
    }
}

/// <summary>
/// Carries the id and collection name of one changed document to SyncBatchChanged handlers.
/// </summary>
[UnitTestCoverageExclude("Deferred")]
public class SyncBatchChangedArgs
{
    public SyncBatchChangedArgs(ObjectId batchItemId, string batchItemCollectionName)
    {
        this.BatchItemId = batchItemId;
        this.BatchItemCollectionName = batchItemCollectionName;
    }

    public ObjectId BatchItemId { get; set; }
    public string BatchItemCollectionName { get; set; }
}

public static class CloudSyncEventHandler
{
    /// <summary>
    /// Handlers return a Task, but the invocations above discard it.
    /// </summary>
    public delegate Task SyncBatchChangedHandler(object sender, SyncBatchChangedArgs args);
}

/// <summary>
/// Exposes only the event, so consumers can subscribe without access to the driver-facing handlers.
/// </summary>
public interface IMongoCloudSyncSubscriber
{
    public event CloudSyncEventHandler.SyncBatchChangedHandler? SyncBatchChanged;
}
