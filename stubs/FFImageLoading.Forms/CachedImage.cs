// Stands in for FFImageLoading.Forms' CachedImage (an image view that downloads, caches and
// transforms pictures). It keeps what it is told to show; it loads no pixels, so it never
// reports a loaded image.
using System;
using System.Collections.Generic;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
	/// <summary>An image view.</summary>
	public class CachedImage : View
	{
		/// <summary>The picture to show (a URL, a file or a resource).</summary>
		public static readonly BindableProperty SourceProperty =
			BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), default(ImageSource));

		public ImageSource Source
		{
			get { return (ImageSource)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		public Aspect Aspect { get; set; }

		/// <summary>Picture shown while <see cref="Source"/> loads.</summary>
		public ImageSource LoadingPlaceholder { get; set; }

		public int RetryCount { get; set; }

		/// <summary>Milliseconds between retries.</summary>
		public int RetryDelay { get; set; }

		public bool DownsampleToViewSize { get; set; }

		public bool DownsampleUseDipUnits { get; set; }

		public bool TransformPlaceholders { get; set; }

		/// <summary>Transformations applied to the picture, in order.</summary>
		public List<ITransformation> Transformations { get; } = new List<ITransformation>();

#pragma warning disable CS0067 // no picture is loaded here, so none succeeds
		/// <summary>Raised when a picture has loaded.</summary>
		public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;
#pragma warning restore CS0067
	}

	/// <summary>Event arguments of <see cref="CachedImage"/>.</summary>
	public static class CachedImageEvents
	{
		/// <summary>A loaded picture.</summary>
		public class SuccessEventArgs : EventArgs
		{
			public SuccessEventArgs(ImageInformation imageInformation)
			{
				ImageInformation = imageInformation;
			}

			public ImageInformation ImageInformation { get; }
		}
	}
}
