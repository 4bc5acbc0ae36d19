// Stand-in for the MongoDB server, which can't be had here: CongoServer, the in-memory MongoDB
// wire-protocol server of @push.rocks/smartmongo, on 127.0.0.1 and the port given as argument.
import { CongoServer, MemoryStorageAdapter } from './smartmongo/dist_ts/congodb/index.js';

// CongoServer keys documents by the hex string of an ObjectId _id. Documents whose _id is a
// string, such as the boundary groups, are keyed by that string instead.
String.prototype.toHexString = function () {
    return `string:${this}`;
};
const insertOne = MemoryStorageAdapter.prototype.insertOne;
MemoryStorageAdapter.prototype.insertOne = async function (dbName, collName, doc) {
    if (typeof doc._id !== 'string') {
        return insertOne.call(this, dbName, collName, doc);
    }
    const collection = this.ensureCollection(dbName, collName);
    if (collection.has(doc._id.toHexString())) {
        throw new Error(`Duplicate key error: _id ${doc._id}`);
    }
    collection.set(doc._id.toHexString(), { ...doc });
    return doc;
};

const server = new CongoServer({ host: '127.0.0.1', port: Number(process.argv[2] ?? 27017) });
await server.start();
console.log(`MongoDB stand-in listening on 127.0.0.1:${process.argv[2] ?? 27017}`);
