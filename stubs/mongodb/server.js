// Stand-in for the MongoDB server, which can't be had here: CongoServer, the in-memory MongoDB
// wire-protocol server of @push.rocks/smartmongo, on 127.0.0.1 and the port given as argument.
import { CongoServer } from './smartmongo/dist_ts/congodb/index.js';

const server = new CongoServer({ host: '127.0.0.1', port: Number(process.argv[2] ?? 27017) });
await server.start();
console.log(`MongoDB stand-in listening on 127.0.0.1:${process.argv[2] ?? 27017}`);
