// Stands in for the screen of Acr.UserDialogs: the dialogs, loading overlay and image messages
// that are up, for the text host and the tests to draw and answer.
using System;
using System.Collections.Generic;
using Xamarin.Forms.Platform.Android;

namespace Acr.UserDialogs
{
	/// <summary>
	/// What the dialog service shows now. The host reads it and answers the open dialogs.
	/// </summary>
	public static class DialogStandIn
	{
		static readonly object _lock = new object();
		static readonly List<OpenDialog> _open = new List<OpenDialog>();
		static readonly List<string> _shown = new List<string>();
		static string _loadingText;

		/// <summary>Dialogs open now, oldest first.</summary>
		public static IReadOnlyList<OpenDialog> Open
		{
			get { lock (_lock) return _open.ToArray(); }
		}

		/// <summary>Title of the loading overlay; "" when up without a title, null when down.</summary>
		public static string LoadingText
		{
			get { lock (_lock) return _loadingText; }
		}

		/// <summary>Messages shown with an image, newest last.</summary>
		public static IReadOnlyList<string> Shown
		{
			get { lock (_lock) return _shown.ToArray(); }
		}

		/// <summary>A new app process starts with no dialog and no loading overlay up.</summary>
		public static void Clear()
		{
			lock (_lock)
			{
				_open.Clear();
				_loadingText = null;
			}
		}

		internal static void SetLoading(string text)
		{
			lock (_lock) _loadingText = text;
		}

		internal static void AddShown(string message)
		{
			lock (_lock) _shown.Add(message);
		}

		internal static void Add(OpenDialog dialog)
		{
			lock (_lock) _open.Add(dialog);
		}

		/// <summary>Takes the dialog off the screen; false when it was no longer open.</summary>
		internal static bool Close(OpenDialog dialog)
		{
			lock (_lock) return _open.Remove(dialog);
		}
	}

	/// <summary>A dialog of the service on the screen, waiting for the user.</summary>
	public sealed class OpenDialog : PlatformDialog
	{
		internal OpenDialog(string kind, string title, string message, IReadOnlyList<string> options, Action<string> answer, Action cancel)
			: base(kind, title, message, options, answer, cancel)
		{
		}

		/// <summary>The text itself: a prompt's entry; an alert closes with its one button whatever the text.</summary>
		protected override string Pick(string optionOrText)
		{
			return optionOrText;
		}

		protected override bool Remove()
		{
			return DialogStandIn.Close(this);
		}
	}
}
