// Stands in for the screen of Acr.UserDialogs: the dialogs, loading overlay and image messages
// that are up, for the text host and the tests to draw and answer.
using System;
using System.Collections.Generic;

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

	/// <summary>A dialog on the screen, waiting for the user.</summary>
	public sealed class OpenDialog
	{
		readonly Action<string> _answer;
		readonly Action _cancel;

		internal OpenDialog(string kind, string title, string message, IReadOnlyList<string> options, Action<string> answer, Action cancel)
		{
			Kind = kind;
			Title = title;
			Message = message;
			Options = options;
			_answer = answer;
			_cancel = cancel;
		}

		/// <summary>"alert" or "prompt".</summary>
		public string Kind { get; }

		public string Title { get; }

		public string Message { get; }

		/// <summary>Button texts (a prompt: OK first, then cancel).</summary>
		public IReadOnlyList<string> Options { get; }

		/// <summary>
		/// Closes the dialog as the user would: an alert with its button, a prompt with the text
		/// typed and then OK.
		/// </summary>
		public void Answer(string optionOrText)
		{
			if (!DialogStandIn.Close(this))
			{
				throw new InvalidOperationException("The dialog is no longer open.");
			}
			_answer(optionOrText);
		}

		/// <summary>Closes the dialog with its cancel button (an alert: its only button).</summary>
		public void Cancel()
		{
			if (!DialogStandIn.Close(this))
			{
				throw new InvalidOperationException("The dialog is no longer open.");
			}
			_cancel();
		}
	}
}
