/*
 * Identifies a sub task by its integer index; Key gives that number as text, so 3 becomes "3".
 */
using UnityEngine;

namespace Quavinix
{
	namespace DecoratorMetaGame
	{
		/// <summary>
		/// Model for a key to a sub task.
		/// </summary>
		[System.Serializable]
		public class DecoratorMetaSubTaskKeyModel
		{
			public int SubTask;

			public string Key { get { return SubTask.ToString(); } private set { Key = SubTask.ToString(); } }
			public override string ToString()
			{
				return Key;
			}

			/// <summary>
			/// If either side is null, the keys match only when both are null; otherwise two keys
			/// are equal when their SubTask numbers match, even if they are different instances.
			/// </summary>
			public static bool operator ==(DecoratorMetaSubTaskKeyModel key1, DecoratorMetaSubTaskKeyModel key2)
			{
				if (System.Object.ReferenceEquals(key1, null) || System.Object.ReferenceEquals(key2, null))
					return System.Object.ReferenceEquals(key1, key2);

				return key1.SubTask == key2.SubTask;
			}

			public static bool operator !=(DecoratorMetaSubTaskKeyModel key1, DecoratorMetaSubTaskKeyModel key2)
			{
				if (System.Object.ReferenceEquals(key1, null) || System.Object.ReferenceEquals(key2, null))
					return !System.Object.ReferenceEquals(key1, key2);

				return key1.SubTask != key2.SubTask;
			}

			/// <summary>
			/// Equals and GetHashCode keep object identity, so unlike == they match only the same
			/// instance.
			/// </summary>
			public override bool Equals(object obj)
			{
				return base.Equals (obj);
			}

			public override int GetHashCode()
			{
				return base.GetHashCode ();
			}
		}
	}
}
