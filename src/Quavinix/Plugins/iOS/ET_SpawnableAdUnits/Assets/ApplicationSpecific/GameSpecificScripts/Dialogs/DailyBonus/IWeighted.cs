/// <summary>
/// Something picked by weighted randomization (see WeightedRandomization).
/// </summary>
public interface IWeighted
{
    int GetWeight();
}
