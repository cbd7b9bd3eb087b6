// Stands in for Plugin.Media (camera and photo gallery). The photo taken or picked is the file
// named in MediaStandIn.NextPhotoPath, which the host and the tests set.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
	/// <summary>The photo the user takes or picks next; set by the host and the tests.</summary>
	public static class MediaStandIn
	{
		static string _nextPhotoPath;

		/// <summary>
		/// File the next TakePhotoAsync / PickPhotoAsync returns (used once); null: the user
		/// cancels, and the call returns null.
		/// </summary>
		public static string NextPhotoPath
		{
			get { return _nextPhotoPath; }
			set { _nextPhotoPath = value; }
		}

		internal static string Take()
		{
			return System.Threading.Interlocked.Exchange(ref _nextPhotoPath, null);
		}
	}

	/// <summary>Entry point of the media service.</summary>
	public static class CrossMedia
	{
		/// <summary>The camera and gallery of the device.</summary>
		public static IMedia Current { get; } = new StandInMedia();
	}

	/// <summary>Media service handing out <see cref="MediaStandIn.NextPhotoPath"/>.</summary>
	internal sealed class StandInMedia : IMedia
	{
		public bool IsCameraAvailable => true;

		public bool IsTakePhotoSupported => true;

		public bool IsPickPhotoSupported => true;

		public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
		{
			if (options == null)
			{
				throw new ArgumentNullException(nameof(options));
			}
			return Task.FromResult(Next());
		}

		public Task<MediaFile> PickPhotoAsync()
		{
			return Task.FromResult(Next());
		}

		static MediaFile Next()
		{
			string path = MediaStandIn.Take();
			if (path == null)
			{
				return null;
			}
			if (!File.Exists(path))
			{
				throw new FileNotFoundException("The photo file does not exist.", path);
			}
			return new MediaFile(path);
		}
	}
}

namespace Plugin.Media.Abstractions
{
	/// <summary>Camera and photo gallery.</summary>
	public interface IMedia
	{
		bool IsCameraAvailable { get; }

		bool IsTakePhotoSupported { get; }

		bool IsPickPhotoSupported { get; }

		/// <summary>Lets the user take a photo; null when cancelled.</summary>
		Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

		/// <summary>Lets the user pick a photo from the gallery; null when cancelled.</summary>
		Task<MediaFile> PickPhotoAsync();
	}

	/// <summary>Which camera to start with.</summary>
	public enum CameraDevice
	{
		Rear
	}

	/// <summary>Where and how a photo taken is stored.</summary>
	public class StoreCameraMediaOptions
	{
		/// <summary>Folder of the photo.</summary>
		public string Directory { get; set; }

		/// <summary>File name of the photo.</summary>
		public string Name { get; set; }

		public CameraDevice DefaultCamera { get; set; }
	}

	/// <summary>A photo file.</summary>
	public class MediaFile
	{
		public MediaFile(string path)
		{
			Path = path;
		}

		public string Path { get; }

		/// <summary>Opens the photo for reading.</summary>
		public Stream GetStream()
		{
			return File.OpenRead(Path);
		}
	}
}
