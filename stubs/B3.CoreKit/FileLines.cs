// Stand-in for B3.CoreKit's FileLines: the lines of a text file.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace B3.CoreKit
{
	public class FileLines : IEnumerable<string>
	{
		readonly string _path;

		public FileLines(string path)
		{
			_path = path;
		}

		public IEnumerator<string> GetEnumerator() => File.ReadLines(_path).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
