// Stand-in for B3.CoreKit's Url: a file system path or an absolute URI.
using System;

namespace B3.CoreKit
{
	public enum UrlParseOptions
	{
		None
	}

	public interface IUrl
	{
		string ToFileSystemPath();
	}

	public class Url : IUrl
	{
		readonly Uri _uri;

		public Url(string url, UrlParseOptions options, UriKind kind)
		{
			_uri = new Uri(url, kind);
		}

		public string ToFileSystemPath() => _uri.IsAbsoluteUri ? _uri.LocalPath : _uri.OriginalString;
	}
}
