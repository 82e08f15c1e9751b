namespace ActsExpertise
{
    /// <summary>
    /// The fixed penalty rate of an act's period; PenaltyCalculator picks the implementation.
    /// </summary>
    public interface IPenaltyCalculator
    {
        decimal CalculatePenalty(Act act);
    }
}
