namespace Engine
{
    /// <summary>
    /// A player as the tournament cards show it.
    /// </summary>
    public class TournamentPlayer
    {
        /// <summary>
        /// The player's id on the tournament server, null for players only shown.
        /// </summary>
        public string ObjectId;
        public string Name;
        public string FacebookId;
    }
}
