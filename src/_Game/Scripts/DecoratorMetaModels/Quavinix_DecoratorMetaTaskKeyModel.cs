/*
 * Identifies a task by its zone and task numbers. Key joins them with a dot, so Zone 2 and Task 5
 * give "2.5", the same text that DecoratorMetaTaskModel.Key builds to look up progress in the
 * player's completed tasks.
 */
using UnityEngine;

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for the key to a task.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaTaskKeyModel
		{
			/// <summary>
			/// Which zone this task is for.
			/// </summary>
			public int Zone;

			/// <summary>
			/// What task.
			/// </summary>
			public int Task;

			public DecoratorMetaTaskKeyModel()
			{
				Zone 	= 0;
				Task	= 0;
			}

			/// <summary>
			/// Copies both numbers, so the new key does not share the source instance.
			/// </summary>
			public DecoratorMetaTaskKeyModel(DecoratorMetaTaskKeyModel root)
			{
				Zone	= root.Zone;
				Task	= root.Task;
			}

			public string Key { get { return Zone.ToString() + "." + Task.ToString(); } private	set { Key = Zone.ToString()	+ "." + Task.ToString(); } }
			public override string ToString()
			{
				return Key;
			}

			/// <summary>
			/// Null matches only null; otherwise two keys are equal when both Zone and Task match,
			/// and != is the exact negation.
			/// </summary>
			public static bool operator ==(DecoratorMetaTaskKeyModel key1, DecoratorMetaTaskKeyModel key2)
			{
				if (System.Object.ReferenceEquals(key1, null) || System.Object.ReferenceEquals(key2, null))
					return System.Object.ReferenceEquals(key1, key2);

				return key1.Zone == key2.Zone && key1.Task == key2.Task;
			}

			public static bool operator !=(DecoratorMetaTaskKeyModel key1, DecoratorMetaTaskKeyModel key2)
			{
				if (System.Object.ReferenceEquals(key1, null) || System.Object.ReferenceEquals(key2, null))
					return !System.Object.ReferenceEquals(key1, key2);

				return key1.Zone != key2.Zone || key1.Task != key2.Task;
			}

			public override bool Equals(object obj)
			{
				DecoratorMetaTaskKeyModel other = obj as DecoratorMetaTaskKeyModel;
				return !System.Object.ReferenceEquals(other, null) && Zone == other.Zone && Task == other.Task;
			}

			/// <summary>
			/// Agrees with Equals, so keys work in dictionaries and sets; for example, Zone 1 and
			/// Task 2 hash to 397 ^ 2 = 399.
			/// </summary>
			public override int GetHashCode()
			{
				unchecked { return Zone * 397 ^ Task; }
			}
		}
	}
}
