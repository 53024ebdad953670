using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Engine
{
    /// <summary>
    /// A change to a player's save sent from the server as JSON: resources set (Absolutes) or added
    /// (Deltas), experiment overrides and a message. Each version applies once to a user.
    /// </summary>
    public class UserMod
    {
        public UserMod(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                JsonConvert.PopulateObject(reader.ReadToEnd(), this);
            }
        }

        public int Version { get; set; }
        public string Game { get; set; }
        public string Message { get; set; }
        public List<Resource> Absolutes { get; set; } = new List<Resource>();
        public List<Resource> Deltas { get; set; } = new List<Resource>();
        public List<ExperimentData> Experiments { get; set; }

        /// <summary>
        /// Applies the mod unless this version was applied already or it names another game;
        /// returns whether the user changed.
        /// </summary>
        public bool TryExecuteMod(User user, string game = null, bool isStartingMod = false)
        {
            if (user.UserModHistory.Contains(Version) || (game != null && !string.IsNullOrEmpty(Game) && Game != game))
            {
                return false;
            }
            foreach (Resource resource in Absolutes)
            {
                user.SetResource(resource.Name, resource.Count);
            }
            foreach (Resource resource in Deltas)
            {
                user.UpdateResource(resource);
            }
            user.UserModHistory.Add(Version);
            return Absolutes.Any() || Deltas.Any() || !string.IsNullOrEmpty(Message);
        }
    }
}
