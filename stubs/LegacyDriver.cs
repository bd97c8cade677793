// A stand-in for the legacy driver API that no registry here serves: the calls that
// src/Program.cs makes, each handed on to the MongoDB.Driver package.
using MongoDB.Bson;

namespace MongoDB.Driver {
  public static class LegacyDriver {
    public static MongoServer GetServer(this MongoClient client) => new(client);

    extension(WriteConcernResult result) {
      public bool Ok => result.Response.GetValue("ok", 0).ToDouble() == 1 && !result.Response.Contains("writeErrors");
    }
  }

  public class MongoServer(MongoClient client) {
    public MongoDatabase GetDatabase(string name) => new(client.GetDatabase(name));
  }

  public class MongoDatabase(IMongoDatabase database) {
    public MongoCollection<T> GetCollection<T>(string name) => new(database, name);
  }

  public class MongoCollection<T>(IMongoDatabase database, string name) {
    public WriteConcernResult Insert(T document) {
      var command = new BsonDocument { { "insert", name }, { "documents", new BsonArray { document.ToBsonDocument() } } };
      return new WriteConcernResult(database.RunCommand<BsonDocument>(command));
    }
  }
}
