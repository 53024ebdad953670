namespace Engine
{
    /// <summary>
    /// A step of a bet ladder: the bet, its ante, and the level from which it is offered.
    /// </summary>
    public class Bet
    {
        public double BetAmount { get; set; }
        public double AnteAmount { get; set; }
        public int MinLevel { get; set; }

        public double BetPlusAnteAmount
        {
            get { return BetAmount + AnteAmount; }
        }
    }
}
