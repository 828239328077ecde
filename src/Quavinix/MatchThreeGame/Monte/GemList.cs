namespace Quavinix.MatchThreeGame.Monte {

	using System.IO;

	// a fixed sequence of gem names (whitespace separated in a text file) that the emitters drop in order
	public class GemList {

		private string[] _gems;
		private int _next;

		public GemList(string path) {
			// Any run of whitespace separates names, so an empty file gives an empty list.
			_gems = File.ReadAllText(path).Split(new char[] { ' ', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
			_next = 0;
		}

		// name of the next gem, or an empty string once the list is used up
		public string peekNextGem() {
			return _next < _gems.Length ? _gems[_next] : string.Empty;
		}

		public void IncrGem() {
			// Calls past the end leave the index at the length.
			if (_next < _gems.Length) {
				++_next;
			}
		}
	}
}
