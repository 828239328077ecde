namespace Quavinix
{
	/// <summary>
	/// Something the Updater runs every frame (or every late frame) until InternalUpdate reports it finished.
	/// </summary>
	public interface IUpdateable
	{
		bool Enabled { get; set; }

		bool IsLateUpdate { get; }

		/// returns true when the updateable has finished and should be removed
		bool InternalUpdate(float deltaSec);

		void Dispose();
	}
}
