using System;
using System.IO;
using System.Net.Http;

namespace SimplePolygraphy.Code.Controllers
{
	/// <summary>
	/// Stream content that executes a specified delegate when disposed.
	/// </summary>
	public class ObservableStreamContent : StreamContent
	{
		private readonly Action _onResponseDispose;

		/// <summary>
		/// The callback may be null, in which case disposal does nothing extra.
		/// </summary>
		public ObservableStreamContent(Stream fileStream, Action onResponseDispose = null) : base(fileStream)
		{
			_onResponseDispose = onResponseDispose;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Runs after the base has disposed the stream, and again on every Dispose call.
			_onResponseDispose?.Invoke();
		}
	}
}
