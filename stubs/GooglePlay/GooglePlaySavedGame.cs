// Stand-in for MelreRio.GooglePlaySavedGame (cloud save service): keeps saved games as files in the cloud/
// folder of the data folder (GAME_DATA_DIR, default ./data); a fetch reads the file and raises OnSavedGameFetched.
using System;
using System.IO;

namespace MelreRio
{
    public class GooglePlaySavedGame
    {
        public static readonly GooglePlaySavedGame instance = new GooglePlaySavedGame();

        static Action<bool, string, string> fetched;
        static int generation = -1;

        // (success, filename, json); success is false when the file is missing.
        // Handlers belong to the engine world they were added in: StandIn.Engine.Reset drops them.
        public static event Action<bool, string, string> OnSavedGameFetched
        {
            add { Sync(); fetched += value; }
            remove { Sync(); fetched -= value; }
        }

        static void Sync()
        {
            if (generation == StandIn.Engine.Generation) return;
            fetched = null;
            generation = StandIn.Engine.Generation;
        }

        // <GAME_DATA_DIR or ./data>/cloud
        static string CloudFolder
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? Path.Combine(".", "data"), "cloud"); }
        }

        static string PathOf(string filename) { return Path.Combine(CloudFolder, filename); }

        public void Init()
        {
            Directory.CreateDirectory(CloudFolder);
        }

        public void FetchSavedGame(string filename)
        {
            string json = File.Exists(PathOf(filename)) ? File.ReadAllText(PathOf(filename)) : null;
            Sync();
            fetched?.Invoke(json != null, filename, json);
        }

        public void SaveGame(string filename, string json)
        {
            Directory.CreateDirectory(CloudFolder);
            File.WriteAllText(PathOf(filename), json);
        }

        public void DeleteGame(string filename)
        {
            if (File.Exists(PathOf(filename)))
                File.Delete(PathOf(filename));
        }
    }
}
