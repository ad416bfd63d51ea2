// Stand-in for a MongoDB server, for running the project where no MongoDB server can be had.
// It speaks the part of the wire protocol that MongoDB.Driver 2.30.0 sends (OP_QUERY handshake, OP_MSG commands)
// and keeps every database and collection in memory: hello/isMaster, insert, find, count and endSessions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoStandIn
{
    public class Program
    {
        static readonly Dictionary<string, List<BsonDocument>> collections = new Dictionary<string, List<BsonDocument>>();
        static int connectionId;

        public static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, args.Length > 0 ? int.Parse(args[0]) : 27017);
            listener.Start();
            Console.WriteLine("MongoDB stand-in listening on " + listener.LocalEndpoint);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void Serve(TcpClient client)
        {
            int id = Interlocked.Increment(ref connectionId);
            using var stream = client.GetStream();
            var reader = new BinaryReader(stream);
            try
            {
                while (true)
                {
                    int length = reader.ReadInt32(), requestId = reader.ReadInt32();
                    reader.ReadInt32();
                    int opCode = reader.ReadInt32();
                    var body = reader.ReadBytes(length - 16);
                    var output = new MemoryStream();
                    var writer = new BinaryWriter(output);
                    writer.Write(0L);
                    writer.Write(requestId);
                    if (opCode == 2004) // OP_QUERY: flags, full collection name, skip, return count, query
                    {
                        int end = Array.IndexOf(body, (byte)0, 4);
                        string database = Encoding.UTF8.GetString(body, 4, end - 4).Split('.')[0];
                        writer.Write(1); // OP_REPLY
                        writer.Write(0);
                        writer.Write(0L);
                        writer.Write(0);
                        writer.Write(1);
                        writer.Write(Run(ReadDocument(body, end + 9), database, null, id).ToBson());
                    }
                    else // OP_MSG: flag bits, then a body section and document sequences
                    {
                        BsonDocument command = null;
                        var sequences = new Dictionary<string, List<BsonDocument>>();
                        for (int at = 4; at < body.Length;)
                        {
                            if (body[at++] == 0)
                            {
                                command = ReadDocument(body, at);
                                at += BitConverter.ToInt32(body, at);
                                continue;
                            }
                            int sectionEnd = at + BitConverter.ToInt32(body, at);
                            int nameEnd = Array.IndexOf(body, (byte)0, at + 4);
                            var documents = sequences[Encoding.UTF8.GetString(body, at + 4, nameEnd - at - 4)] = new List<BsonDocument>();
                            for (at = nameEnd + 1; at < sectionEnd; at += BitConverter.ToInt32(body, at))
                                documents.Add(ReadDocument(body, at));
                        }
                        writer.Write(2013);
                        writer.Write(0);
                        writer.Write((byte)0);
                        writer.Write(Run(command, command.GetValue("$db", "admin").AsString, sequences, id).ToBson());
                    }
                    var reply = output.ToArray();
                    BitConverter.GetBytes(reply.Length).CopyTo(reply, 0);
                    BitConverter.GetBytes(id).CopyTo(reply, 4);
                    stream.Write(reply);
                }
            }
            catch (Exception) { } // the driver closed the connection
        }

        static BsonDocument ReadDocument(byte[] data, int at)
        {
            return BsonSerializer.Deserialize<BsonDocument>(data[at..(at + BitConverter.ToInt32(data, at))]);
        }

        static BsonDocument Run(BsonDocument command, string database, Dictionary<string, List<BsonDocument>> sequences, int id)
        {
            string name = command.GetElement(0).Name;
            string ns = database + "." + command[0];
            lock (collections)
            try
            {
                if (!collections.TryGetValue(ns, out var documents) && name is "insert" or "find" or "count")
                    documents = collections[ns] = new List<BsonDocument>();
                switch (name.ToLowerInvariant())
                {
                    case "ismaster":
                    case "hello":
                        return new BsonDocument { { "ismaster", true }, { "isWritablePrimary", true }, { "helloOk", true }, { "maxBsonObjectSize", 16777216 },
                            { "maxMessageSizeBytes", 48000000 }, { "maxWriteBatchSize", 100000 }, { "localTime", DateTime.UtcNow },
                            { "logicalSessionTimeoutMinutes", 30 }, { "connectionId", id }, { "minWireVersion", 0 }, { "maxWireVersion", 17 }, { "ok", 1 } };
                    case "insert":
                        var inserted = sequences != null && sequences.TryGetValue("documents", out var sequence) ? sequence : command["documents"].AsBsonArray.Select(d => d.AsBsonDocument).ToList();
                        documents.AddRange(inserted);
                        return new BsonDocument { { "n", inserted.Count }, { "ok", 1 } };
                    case "count":
                        // The count command's skip and limit are ignored here, unlike MongoDB,
                        // which applies them to the count.
                        return new BsonDocument { { "n", Filter(documents, command.GetValue("query", null)).Count() }, { "ok", 1 } };
                    case "find":
                        var found = Filter(documents, command.GetValue("filter", null));
                        if (command.GetValue("sort", null) is BsonDocument sort)
                            found = found.OrderBy(d => d, Comparer<BsonDocument>.Create((a, b) => sort.Select(s => a.GetValue(s.Name, BsonNull.Value).CompareTo(b.GetValue(s.Name, BsonNull.Value)) * s.Value.ToInt32()).FirstOrDefault(c => c != 0)));
                        found = found.Skip(command.GetValue("skip", 0).ToInt32());
                        int limit = Math.Abs(command.GetValue("limit", 0).ToInt32());
                        if (limit > 0)
                            found = found.Take(limit);
                        if (command.GetValue("projection", null) is BsonDocument projection)
                            found = found.Select(d => new BsonDocument(d.Where(e => projection.GetValue(e.Name, e.Name == "_id").ToBoolean())));
                        // Every match goes into the first batch with cursor id 0. MongoDB by
                        // default sends at most 101 documents in a find's first batch and keeps a
                        // cursor open for the rest.
                        return new BsonDocument { { "cursor", new BsonDocument { { "firstBatch", new BsonArray(found.ToList()) }, { "id", 0L }, { "ns", ns } } }, { "ok", 1 } };
                    case "endsessions":
                        return new BsonDocument("ok", 1);
                    default:
                        return new BsonDocument { { "ok", 0 }, { "errmsg", "no such command: '" + name + "'" }, { "code", 59 }, { "codeName", "CommandNotFound" } };
                }
            }
            catch (Exception e)
            {
                return new BsonDocument { { "ok", 0 }, { "errmsg", e.Message }, { "code", 2 }, { "codeName", "BadValue" } };
            }
        }

        static IEnumerable<BsonDocument> Filter(List<BsonDocument> documents, BsonValue filter)
        {
            return filter is BsonDocument query ? documents.Where(d => Matches(d, query)) : documents;
        }

        static bool Matches(BsonDocument document, BsonDocument query)
        {
            // Field names are looked up literally, so a dotted path never reaches into a
            // subdocument and an array is compared whole. MongoDB follows paths and matches array
            // elements.
            return query.All(element => element.Name switch
            {
                "$and" => element.Value.AsBsonArray.All(q => Matches(document, q.AsBsonDocument)),
                "$or" => element.Value.AsBsonArray.Any(q => Matches(document, q.AsBsonDocument)),
                _ => Satisfies(document.GetValue(element.Name, BsonNull.Value), element.Value)
            });
        }

        static bool Satisfies(BsonValue value, BsonValue condition)
        {
            if (condition is BsonRegularExpression regex)
                return value.IsString && Regex.IsMatch(value.AsString, regex.Pattern, regex.Options.Contains('i') ? RegexOptions.IgnoreCase : RegexOptions.None);
            if (!(condition is BsonDocument operators) || !operators.Names.All(n => n.StartsWith("$")))
                return Compare(value, condition) == 0;
            return operators.All(o => o.Name switch
            {
                "$eq" => Compare(value, o.Value) == 0,
                "$ne" => Compare(value, o.Value) != 0,
                "$lt" => Compare(value, o.Value) < 0,
                "$lte" => Compare(value, o.Value) <= 0,
                "$gt" => Compare(value, o.Value) > 0,
                "$gte" => Compare(value, o.Value) >= 0,
                "$regex" => Satisfies(value, new BsonRegularExpression(o.Value is BsonRegularExpression r ? r.Pattern : o.Value.AsString, operators.GetValue("$options", "").AsString)),
                "$options" => true,
                _ => throw new NotSupportedException("operator " + o.Name)
            });
        }

        // Values compare only with values of their own kind (numbers of any type with each other); other pairs never match.
        static int? Compare(BsonValue value, BsonValue other)
        {
            return value.IsNumeric && other.IsNumeric || value.BsonType == other.BsonType ? value.CompareTo(other) : null;
        }
    }
}
