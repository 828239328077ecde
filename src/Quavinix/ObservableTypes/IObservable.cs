namespace Quavinix
{
    /// <summary>
    /// Marks a type whose value can be observed for changes (ObservableValue).
    /// </summary>
	public interface IObservable
    {
    }
}
