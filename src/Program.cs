/*
 * Loads each *.json file in a folder into one MongoDB collection, one document per file, then
 * prints how many were inserted and rejected. Main checks the four arguments and the folder, then
 * gets the client, server, database and collection handles in that order, ending the run with a
 * message if any of the first three throws. A file that fails to parse or insert only adds to the
 * rejected count, so the remaining files are still loaded.
 */
using System;
using MongoDB.Bson;
using MongoDB.Driver;

namespace MongoDataLoader {
  class Program {
    /// <summary>
    /// Reads the whole file into one string; the reader is disposed even when reading throws, and
    /// the exception reaches the per-file catch in Main.
    /// </summary>
    private static string LoadJSON(string name) {
      using (System.IO.StreamReader sr = new System.IO.StreamReader(name)) {
        return sr.ReadToEnd();
      }
    }

    static void Main(string[] args) {
      Console.WriteLine("RENLABEX Data Loader for MongoDB. (C) 2015 RENLABEX soft.");

      if (args.Length != 4) {
        Console.WriteLine(" Four arguments expected:");
        Console.WriteLine(" 1) server(s). Example: localhost:27017");
        Console.WriteLine(" 2) database. Example: MyDB");
        Console.WriteLine(" 3) collection. Example: MyCollection");
        Console.WriteLine(" 4) source folder with JSON files. Example: d:\\results");
        return;
      }

      if (!System.IO.Directory.Exists(args[3])) {
        Console.WriteLine(string.Format(" Source directory '{0}' does not exists or inaccessable", args[3]));
        return;
      }

      MongoClient mongoClient;
      try {
        mongoClient = new MongoClient("mongodb://" + args[0]);
      } catch (Exception E) {
        Console.WriteLine(string.Format(" Could not connect to '{0}' server: {1}", args[0], E.Message));
        return;
      }

      MongoServer mongoServer;
      try {
        mongoServer = mongoClient.GetServer();
      } catch (Exception E) {
        Console.WriteLine(string.Format(" Could not connect to '{0}' server: {1}.", args[0], E.Message));
        return;
      }

      MongoDatabase mongoDatabase;
      try {
        mongoDatabase = mongoServer.GetDatabase(args[1]);
      } catch ( Exception E ) {
        Console.WriteLine(string.Format(" Could not find database '{0}' at '{1}' server: {2}", args[1], args[0], E.Message));
        return;
      }

      MongoCollection<BsonDocument> mongoCollection = mongoDatabase.GetCollection<BsonDocument>(args[2]);
      long cnt_ok = 0, cnt_err = 0;
      BsonDocument Rec;


      // Only files directly inside the folder are matched; subfolders are not searched.
      foreach ( string file in System.IO.Directory.GetFiles(args[3], "*.json") ) {
        try {
          Rec = BsonDocument.Parse(LoadJSON(file));
          WriteConcernResult wcr = mongoCollection.Insert(Rec);
          // An insert whose result is not Ok counts as rejected without throwing.
          if (wcr.Ok)
            cnt_ok++;
          else
            cnt_err++;
        } catch (Exception) {
          cnt_err++;
        }
        // Counts both outcomes, so a dot appears after every 25 files; 60 files print two dots.
        if (((cnt_ok + cnt_err) % 25) == 0)
          Console.Write(".");
      }

      Console.WriteLine("");
      Console.WriteLine(string.Format(" All done. {0} insrted, {1} rejected", cnt_ok, cnt_err));
    }
  }
}
