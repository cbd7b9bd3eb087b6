// Stands in for Acr.UserDialogs (alerts, prompts, loading overlays and image toasts). Nothing is
// drawn here: every dialog is kept in DialogStandIn, which the text host draws and answers.
using System;
using System.Threading.Tasks;
using Android.App;
using Splat;

namespace Acr.UserDialogs
{
	/// <summary>Dialog service of the app.</summary>
	public interface IUserDialogs
	{
		/// <summary>Puts up the loading overlay, replacing one that is up.</summary>
		void ShowLoading(string title = null, MaskType? maskType = null);

		/// <summary>Takes the loading overlay down.</summary>
		void HideLoading();

		/// <summary>Shows an image with a message for a while.</summary>
		void ShowImage(IBitmap image, string message, int timeoutMillis = 2000);

		/// <summary>Shows an alert; completes when the user closes it.</summary>
		Task AlertAsync(string message, string title = null, string okText = null);

		/// <summary>Asks for a text; completes when the user confirms or cancels.</summary>
		Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default);
	}

	/// <summary>Background of the loading overlay.</summary>
	public enum MaskType
	{
		Black
	}

	/// <summary>Keyboard of a prompt.</summary>
	public enum InputType
	{
		Default,
		DecimalNumber,
		Email
	}

	/// <summary>What the user did with a prompt.</summary>
	public class PromptResult
	{
		public PromptResult(bool ok, string text)
		{
			Ok = ok;
			Text = text;
		}

		/// <summary>True when confirmed, false when cancelled.</summary>
		public bool Ok { get; }

		/// <summary>The text entered.</summary>
		public string Text { get; }

		/// <summary>Same as <see cref="Text"/>.</summary>
		public string Value => Text;
	}

	/// <summary>Entry point of the dialog service.</summary>
	public static class UserDialogs
	{
		/// <summary>The dialog service.</summary>
		public static IUserDialogs Instance { get; } = new StandInUserDialogs();

		/// <summary>Binds the service to the activity that shows the dialogs.</summary>
		public static void Init(Activity activity)
		{
			if (activity == null)
			{
				throw new ArgumentNullException(nameof(activity));
			}
		}
	}

	/// <summary>The service: each call opens or changes state in <see cref="DialogStandIn"/>.</summary>
	internal sealed class StandInUserDialogs : IUserDialogs
	{
		public void ShowLoading(string title = null, MaskType? maskType = null)
		{
			DialogStandIn.SetLoading(title ?? string.Empty);
		}

		public void HideLoading()
		{
			DialogStandIn.SetLoading(null);
		}

		public void ShowImage(IBitmap image, string message, int timeoutMillis = 2000)
		{
			// One overlay at a time: the image takes the place of a loading overlay.
			DialogStandIn.SetLoading(null);
			DialogStandIn.AddShown(message);
		}

		public Task AlertAsync(string message, string title = null, string okText = null)
		{
			var done = new TaskCompletionSource<bool>();
			DialogStandIn.Add(new OpenDialog("alert", title, message, new[] { okText ?? "OK" },
				text => done.TrySetResult(true),
				() => done.TrySetResult(true)));
			return done.Task;
		}

		public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default)
		{
			var done = new TaskCompletionSource<PromptResult>();
			DialogStandIn.Add(new OpenDialog("prompt", title, message, new[] { okText ?? "OK", cancelText ?? "Cancel" },
				text => done.TrySetResult(new PromptResult(true, text ?? string.Empty)),
				() => done.TrySetResult(new PromptResult(false, string.Empty))));
			return done.Task;
		}
	}
}
