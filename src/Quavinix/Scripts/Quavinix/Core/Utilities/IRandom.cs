namespace Quavinix {
/// <summary>
/// a source of random numbers (RNG is the seeded one RandomService hands out)
/// </summary>
public interface IRandom
{
    int Next();
    int Next(int max);
    int Next(int min, int max);
    float NextFloat();
    float NextFloat(float max);
    float NextFloat(float min, float max);
    double NextDouble();
    double NextDouble(double max);
    double NextDouble(double min, double max);
    void NextBytes(byte[] buffer);
}
}
