namespace Quavinix.MatchThreeGame.Monte {

	using System.Collections.Generic;
	using System.IO;

	// the solver's log: text files opened by handle; handle -2 writes to every open file
	public class Logger {

		public const int ALL_FILES = -2;

		private static Logger _inst;

		private List<StreamWriter> _files = new List<StreamWriter>();

		private Logger() {
		}

		public static Logger Inst {
			get {
				if (_inst == null) {
					_inst = new Logger();
				}
				return _inst;
			}
		}

		// debug output (DebugWrite, board and move logs) is only written in debug mode
		public bool IsDebugMode { get; private set; }

		public void setMode(bool debugMode) {
			IsDebugMode = debugMode;
		}

		// opens the file for appending and returns its handle
		public int addNewFile(string path) {
			// Opened in append mode, so repeated runs add to an existing file.
			var writer = new StreamWriter(path, true);
			// Each write reaches the file at once, so output survives an exception thrown mid-run.
			writer.AutoFlush = true;
			_files.Add(writer);
			// The handle is the list index, e.g. the first file opened gets 0.
			return _files.Count - 1;
		}

		public void Write(string text, int handle = ALL_FILES) {
			if (handle == ALL_FILES) {
				for (int i = 0; i < _files.Count; ++i) {
					_files[i].Write(text);
				}
				return;
			}
			// Any other handle must index an open file or this throws.
			_files[handle].Write(text);
		}

		public void DebugWrite(string text, int handle) {
			if (IsDebugMode) {
				Write(text, handle);
			}
		}

		// closes every file; the handles are no longer valid
		public void tidyUp() {
			for (int i = 0; i < _files.Count; ++i) {
				_files[i].Dispose();
			}
			// Handles handed out after this start again at 0.
			_files.Clear();
		}
	}
}
