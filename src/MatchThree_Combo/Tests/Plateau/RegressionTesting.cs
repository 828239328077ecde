/// <summary>
/// Empty entry point: calling Main does nothing.
/// </summary>
public static class RegressionTesting
{
    public static void Main()
    {
    }
}
