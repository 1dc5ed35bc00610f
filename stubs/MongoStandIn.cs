// Stand-in for a MongoDB server, which cannot be had here: a small server on 127.0.0.1 that the
// real MongoDB.Driver talks to, keeping documents in memory per database and collection. It does
// only what Chronicle sends: the handshake, insert, find by equality and createIndexes; any other
// command is answered with ok: 1.
using System.Net;
using System.Net.Sockets;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace Stubs
{
    public sealed class MongoStandIn : IDisposable
    {
        private const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;

        private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        private readonly Dictionary<string, List<BsonDocument>> _collections = new();
        private int _nextResponseId;

        public MongoStandIn()
        {
            _listener.Start();
            _ = AcceptAsync();
        }

        public string ConnectionString => $"mongodb://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}";

        /// <summary>
        /// The keys of the indexes that createIndexes asked for, by "database.collection".
        /// </summary>
        public Dictionary<string, List<BsonDocument>> Indexes { get; } = new();

        public void Dispose() => _listener.Stop();

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                _ = ServeAsync(client);
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var header = new byte[16];
                try
                {
                    while (true)
                    {
                        await stream.ReadExactlyAsync(header);
                        var body = new byte[BitConverter.ToInt32(header, 0) - 16];
                        await stream.ReadExactlyAsync(body);
                        var opCode = BitConverter.ToInt32(header, 12);

                        byte[] reply;
                        if (opCode == OpQuery)
                        {
                            // flags, collection name, skip and return counts, then the query
                            var offset = Array.IndexOf(body, (byte)0, 4) + 9;
                            var command = Answer(ReadDocument(body, ref offset), new List<BsonDocument>());
                            reply = [.. BitConverter.GetBytes(0), .. BitConverter.GetBytes(0L), .. BitConverter.GetBytes(0), .. BitConverter.GetBytes(1), .. command.ToBson()];
                        }
                        else if (opCode == OpMsg)
                        {
                            var flags = BitConverter.ToInt32(body, 0);
                            var answer = Answer(ReadMessage(body, flags, out var documents), documents);
                            if ((flags & 2) != 0)
                                continue; // moreToCome: the driver wants no answer
                            reply = [.. BitConverter.GetBytes(0), 0, .. answer.ToBson()];
                        }
                        else
                        {
                            return;
                        }

                        var responseHeader = new[] { 16 + reply.Length, Interlocked.Increment(ref _nextResponseId), BitConverter.ToInt32(header, 4), opCode == OpQuery ? OpReply : OpMsg };
                        await stream.WriteAsync(responseHeader.SelectMany(BitConverter.GetBytes).Concat(reply).ToArray());
                    }
                }
                catch (Exception e) when (e is EndOfStreamException or IOException)
                {
                    // the driver closed the connection
                }
            }
        }

        /// <summary>
        /// The command of an OP_MSG (its kind-0 section), and the documents of its kind-1 sections.
        /// </summary>
        private static BsonDocument ReadMessage(byte[] body, int flags, out List<BsonDocument> documents)
        {
            BsonDocument command = null;
            documents = new List<BsonDocument>();
            var end = body.Length - ((flags & 1) != 0 ? 4 : 0); // checksum
            var offset = 4;
            while (offset < end)
            {
                if (body[offset++] == 0)
                {
                    command = ReadDocument(body, ref offset);
                    continue;
                }
                var sectionEnd = offset + BitConverter.ToInt32(body, offset);
                offset = Array.IndexOf(body, (byte)0, offset + 4) + 1;
                while (offset < sectionEnd)
                    documents.Add(ReadDocument(body, ref offset));
            }
            return command;
        }

        private static BsonDocument ReadDocument(byte[] body, ref int offset)
        {
            var length = BitConverter.ToInt32(body, offset);
            var document = BsonSerializer.Deserialize<BsonDocument>(body[offset..(offset + length)]);
            offset += length;
            return document;
        }

        private BsonDocument Answer(BsonDocument command, List<BsonDocument> documents)
        {
            var name = command.GetElement(0).Name;
            var ns = $"{command.GetValue("$db", "admin")}.{command[0]}";
            lock (_collections)
            {
                switch (name)
                {
                    case "isMaster":
                    case "ismaster":
                    case "hello":
                        return new BsonDocument
                        {
                            { "ismaster", true }, { "helloOk", true }, { "minWireVersion", 0 }, { "maxWireVersion", 21 },
                            { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 },
                            { "maxWriteBatchSize", 100000 }, { "localTime", DateTime.UtcNow }, { "ok", 1 }
                        };
                    case "insert":
                        // Unlike a MongoDB server, insert here accepts a duplicate _id and never
                        // reports a write error.
                        Collection(ns).AddRange(documents);
                        return new BsonDocument { { "n", documents.Count }, { "ok", 1 } };
                    case "find":
                        var filter = command.GetValue("filter", new BsonDocument()).AsBsonDocument;
                        // Unlike a MongoDB server, find here ignores sort, skip and projection. A
                        // filter value holding query operators such as $gt is compared as a
                        // literal value rather than evaluated.
                        var found = Collection(ns).Where(d => filter.All(e => d.TryGetValue(e.Name, out var value) && value.Equals(e.Value)));
                        var limit = command.GetValue("limit", 0).ToInt32();
                        var batch = new BsonArray(limit > 0 ? found.Take(limit) : found);
                        // The cursor id is always 0, so every match comes back in the first batch,
                        // whereas a MongoDB server splits large results and returns a live cursor.
                        return new BsonDocument { { "cursor", new BsonDocument { { "id", 0L }, { "ns", ns }, { "firstBatch", batch } } }, { "ok", 1 } };
                    case "createIndexes":
                        if (!Indexes.TryGetValue(ns, out var keys))
                            Indexes[ns] = keys = new List<BsonDocument>();
                        // Index keys are only recorded: no index is built and a unique option is
                        // not enforced, unlike on a MongoDB server.
                        keys.AddRange(command["indexes"].AsBsonArray.Select(i => i["key"].AsBsonDocument));
                        return new BsonDocument("ok", 1);
                    default:
                        return new BsonDocument("ok", 1);
                }
            }
        }

        private List<BsonDocument> Collection(string ns)
        {
            if (!_collections.TryGetValue(ns, out var collection))
                _collections[ns] = collection = new List<BsonDocument>();
            return collection;
        }
    }
}
