namespace ActsExpertise
{
    /// <summary>
    /// Insurers' codes as config "company" holds them (45 is the fund itself).
    /// </summary>
    public enum Company
    {
        Bradaza = 45001,
        TORVORO = 45002
    }
}
