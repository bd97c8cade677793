// A stand-in for a MongoDB server: answers isMaster and insert, keeping the stored _ids in memory.
// Run: dotnet run stubs/MongoServer.cs [port]
#:package MongoDB.Bson@3.14.0
using System.Net.Sockets;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

// Stands in for a MongoDB server: isMaster reports no size limits, unlike a real one, and any
// command other than insert fails as unknown.
int port = args.Length > 0 ? int.Parse(args[0]) : 27017;
var listener = new TcpListener(System.Net.IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"Listening on 127.0.0.1:{port}");
var stored = new HashSet<(string, BsonValue)>();
while (true) {
  var client = listener.AcceptTcpClient();
  new Thread(() => Serve(client)).Start();
}

void Serve(TcpClient client) {
  try {
    using var stream = client.GetStream();
    var reader = new BinaryReader(stream);
    var writer = new BinaryWriter(stream);
    while (true) {
      int length = reader.ReadInt32(), requestId = reader.ReadInt32();
      reader.ReadInt32();
      int opCode = reader.ReadInt32();
      var body = new MemoryStream(reader.ReadBytes(length - 16));
      // OP_QUERY (2004): flags, collection name, skip, limit; OP_MSG: flags, section kind.
      if (opCode == 2004) {
        body.Position = 4;
        while (body.ReadByte() != 0) { }
        body.Position += 8;
      } else {
        body.Position = 5;
      }
      var reply = Answer(BsonSerializer.Deserialize<BsonDocument>(body)).ToBson();
      // OP_REPLY: flags, cursor, starting-from, one document returned.
      var prefix = new byte[opCode == 2004 ? 20 : 5];
      if (opCode == 2004)
        prefix[16] = 1;
      writer.Write(16 + prefix.Length + reply.Length);
      writer.Write(0);
      writer.Write(requestId);
      writer.Write(opCode == 2004 ? 1 : 2013);
      writer.Write(prefix);
      writer.Write(reply);
    }
  } catch (IOException) {
  }
}

BsonDocument Answer(BsonDocument command) {
  string name = command.GetElement(0).Name;
  if (name.Equals("isMaster", StringComparison.OrdinalIgnoreCase))
    return new BsonDocument { { "ismaster", true }, { "maxWireVersion", 21 }, { "ok", 1 } };
  if (name != "insert")
    return new BsonDocument { { "ok", 0 }, { "errmsg", "no such command: " + name } };
  string collection = command["$db"] + "." + command["insert"];
  var documents = command["documents"].AsBsonArray;
  var errors = new BsonArray();
  // A real server stops an ordered insert at its first duplicate key, but this loop tries every
  // document.
  for (int i = 0; i < documents.Count; i++) {
    var document = documents[i].AsBsonDocument;
    if (!document.Contains("_id"))
      document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
    lock (stored) {
      if (stored.Add((collection, document["_id"])))
        Console.WriteLine(collection + " " + document.ToJson());
      else
        errors.Add(new BsonDocument { { "index", i }, { "code", 11000 }, { "errmsg", "duplicate key: " + document["_id"] } });
    }
  }
  var answer = new BsonDocument { { "n", documents.Count - errors.Count }, { "ok", 1 } };
  if (errors.Count > 0)
    answer["writeErrors"] = errors;
  return answer;
}
