/*
 * Loads, resizes, saves and measures WPF bitmaps, and finds a cover image inside a ZIP archive, a
 * RAR archive or a folder. The three cover lookups share one rule: sort names with
 * NaturalComparer, keep names ending in .jpg, .jpeg or .png ignoring case, and take the first that
 * decodes, optionally scaled to a maximum width. They decode with the OnLoad cache option and
 * freeze the result, so the returned bitmap no longer depends on its source stream.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Common
{
	class ImagingUtility : IDisposable
	{
		public enum FileFromat
		{
			JPEG,
			PNG,
			TIFF,
			BMP,
			GIF
		}
		public void Dispose()
		{
		}

		/// <summary>
		/// Decodes only the first frame and copies it into a WriteableBitmap, which is frozen so it
		/// can be passed to other threads.
		/// </summary>
		public static BitmapSource EncodedStreamToBitmap(Stream stream)
		{
			var bitmap = new WriteableBitmap(BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0]);
			bitmap.Freeze();
			return bitmap;
		}
		/// <summary>
		/// Encodes into filename plus ".tmp" first and only then replaces the target, so an
		/// encoding exception leaves any existing file as it was. An enum value outside the five
		/// cases returns without writing anything.
		/// </summary>
		public static void SaveBitmap(BitmapSource source, string filename, FileFromat format = FileFromat.JPEG)
		{
			var temp_filename = filename + ".tmp";
			BitmapEncoder encoder;
			switch (format)
			{
				case FileFromat.JPEG:
					encoder = new JpegBitmapEncoder();
					break;
				case FileFromat.PNG:
					encoder = new PngBitmapEncoder();
					break;
				case FileFromat.TIFF:
					encoder = new TiffBitmapEncoder();
					break;
				case FileFromat.BMP:
					encoder = new BmpBitmapEncoder();
					break;
				case FileFromat.GIF:
					encoder = new GifBitmapEncoder();
					break;
				default:
					return;
			}
			using (var fs = new FileStream(temp_filename, FileMode.Create))
			{
				encoder.Frames.Add(BitmapFrame.Create(source));
				encoder.Save(fs);
			}
			if (File.Exists(filename))
				File.Delete(filename);
			File.Move(temp_filename, filename);
		}

		/// <summary>
		/// Round-trips the source through an in-memory BMP so BitmapImage can decode it again at
		/// the requested pixel size. With height 0 the aspect ratio is kept and the longer side
		/// gets the given size: 800x600 with width 200 gives 200x150, while 600x800 gives 150x200.
		/// </summary>
		public static BitmapSource ResizeBitmap(BitmapSource source, int width, int height = 0)
		{
			var bi = new BitmapImage();
			byte[] rowData;

			// バイト配列を作る
			BitmapEncoder enc = new BmpBitmapEncoder();
			using (var ms = new MemoryStream())
			{
				enc.Frames.Add(BitmapFrame.Create(source));
				enc.Save(ms);
				rowData = ms.ToArray();
			}

			// サイズを計算
			if (height == 0)
			{
				height = width;
				if (source.PixelWidth > source.PixelHeight)
					height = (int)((double)width * ((double)source.PixelHeight / (double)source.PixelWidth));
				else
					width = (int)((double)height * ((double)source.PixelWidth / (double)source.PixelHeight));
			}

			// リサイズして新しい BitmapSource にする
			bi.BeginInit();
			bi.DecodePixelWidth = width;
			bi.DecodePixelHeight = height;
			bi.StreamSource = new MemoryStream(rowData);
			bi.CreateOptions = BitmapCreateOptions.None;
			bi.CacheOption = BitmapCacheOption.OnLoad;
			bi.EndInit();
			bi.Freeze();
			return bi;
		}

		/// <summary>
		/// Walks JPEG marker segments until SOF0 (0xFFC0) and returns its size. It returns
		/// Size.Empty when the stream ends, when a marker does not start with 0xFF, or when a
		/// segment length cannot be read.
		/// </summary>
		public static Size GetJpegSize(string jpg)
		{
			using (FileStream fs = new FileStream(jpg, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				byte[] SOI = new byte[8];
				while (fs.Read(SOI, 0, 2) == 2 && SOI[0] == 0xFF)
				{
					//Wikipediaによると「ファイルの先頭」にSOF0マーカーが
					//来なくてもいいらしいが例外としては使いたくないので無視する
					if (SOI[1] == 0xC0 && fs.Read(SOI, 0, 7) == 7)
					{
						// After SOF0 come a two-byte length, one precision byte, then big-endian
						// height and width; bytes 00 11 08 01 E0 02 80 give 640 wide by 480 high.
						return new Size(SOI[5] * 256 + SOI[6], SOI[3] * 256 + SOI[4]);
					}

					//SOS(start of scan)に入らずに、APP1マーカーセグメント
					//を飛ばすための条件分岐
					else if (SOI[1] != 0xD8)
					{ //2バイトのはずのパラメータが読み込めなかった
						// Every marker other than SOI (0xFFD8) is read as having a big-endian
						// length that counts its own two bytes, so a length of 0x0010 skips the 14
						// bytes after it. SOI has no length, so the loop goes straight to the next
						// marker.
						if (fs.Read(SOI, 0, 2) != 2)
							break;
						fs.Position += SOI[0] * 256 + SOI[1] - 2;
					}
				}
			}
			return Size.Empty;
		}

		/// <summary>
		/// Errors opening the archive propagate. An entry that fails to read or decode is skipped,
		/// and the next image in natural order is tried. The method returns null when no entry
		/// decodes.
		/// </summary>
		public static BitmapImage GetTopImageInZip(string zip_filename, int max_width = 0)
		{
			using (var archive = ZipFile.OpenRead(zip_filename))
			{
				foreach (var entry in archive.Entries.OrderBy(p => p.FullName, new NaturalComparer()))
				{
					if (!entry.FullName.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) && !entry.FullName.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase) && !entry.FullName.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
						continue;
					try
					{
						using (var stream = entry.Open())
						{
							using (var dst = new MemoryStream())
							{
								// The entry is copied into a MemoryStream and rewound so the
								// decoder gets a seekable stream starting at offset 0.
								stream.CopyTo(dst);
								dst.Seek(0, SeekOrigin.Begin);
							
								var bmp = new BitmapImage();
								bmp.BeginInit();
								if (max_width > 0)
									bmp.DecodePixelWidth = max_width;
								bmp.CacheOption = BitmapCacheOption.OnLoad;
								bmp.StreamSource = dst;
								bmp.EndInit();
								bmp.Freeze();
								return bmp;
							}
						}
					}
					catch
					{
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Makes two passes over the archive. The first lists every non-directory name; the second
		/// reopens the archive and scans headers for the chosen name. Only the first image name in
		/// natural order is tried, and exceptions from UnRar are not caught.
		/// </summary>
		public static BitmapImage GetTopImageInRar(string rar_filename, int max_width = 0)
		{
			BitmapImage bmp = null;
			UnRar rar = new UnRar();

			rar.Open(rar_filename, UnRar.OpenMode.List);

			var entry_list = new System.Collections.Generic.List<string>();
			while (rar.ReadHeader())
			{
				if (rar.CurrentFile.IsDirectory)
				{
				}
				else
				{
					entry_list.Add(rar.CurrentFile.FileName);
				}
				rar.Skip();
			}
			rar.Close();
			foreach (var entry_name in entry_list.OrderBy(p => p, new NaturalComparer()))
			{
				if (!(entry_name.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || entry_name.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase) || entry_name.EndsWith(".png", StringComparison.OrdinalIgnoreCase)))
					continue;

				MemoryStream ms = null;
				rar.Open();
				while (rar.ReadHeader())
				{
					if (entry_name == rar.CurrentFile.FileName)
					{
						ms = rar.ExtractToMemoryStream();
						break;
					}
					rar.Skip();
				}
				rar.Close();
				if (ms == null)
					break;
				bmp = new BitmapImage();
				bmp.BeginInit();
				if (max_width > 0)
					bmp.DecodePixelWidth = max_width;
				bmp.CacheOption = BitmapCacheOption.OnLoad;
				bmp.StreamSource = ms;
				bmp.EndInit();
				bmp.Freeze();
				break;
			}
			return bmp;
		}

		/// <summary>
		/// Any exception while listing the folder, such as a missing directory, returns null. A
		/// file that fails to open or decode is skipped in favour of the next one.
		/// </summary>
		public static BitmapImage GetTopImageInFolder(string dirname, int max_width = 0)
		{
			try
			{
				var dir = new DirectoryInfo(dirname);
				foreach (var file in dir.GetFiles().OrderBy(p => p.Name, new NaturalComparer()))
				{
					if (string.Equals(file.Extension, ".jpg", StringComparison.OrdinalIgnoreCase) || string.Equals(file.Extension, ".jpeg", StringComparison.OrdinalIgnoreCase) || string.Equals(file.Extension, ".png", StringComparison.OrdinalIgnoreCase))
					{
						try
						{
							using (var stream = File.OpenRead(file.FullName))
							{
								using (var dst = new MemoryStream())
								{
									stream.CopyTo(dst);
									dst.Seek(0, SeekOrigin.Begin);

									var bmp = new BitmapImage();
									bmp.BeginInit();
									if (max_width > 0)
										bmp.DecodePixelWidth = max_width;
									bmp.CacheOption = BitmapCacheOption.OnLoad;
									bmp.StreamSource = dst;
									bmp.EndInit();
									bmp.Freeze();
									return bmp;
								}
							}
						}
						catch
						{
						}
					}
				}
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Performs the same lookup as GetTopImageInZip, step for step.
		/// </summary>
		public static BitmapImage Old_GetTopImageInZip(string zip_filename, int max_width = 0)
		{
			using (var archive = ZipFile.OpenRead(zip_filename))
			{
				foreach (var entry in archive.Entries.OrderBy(p => p.FullName, new NaturalComparer()))
				{
					if (!entry.FullName.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) && !entry.FullName.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase) && !entry.FullName.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
						continue;
					try
					{
						using (var stream = entry.Open())
						{
							using (var dst = new MemoryStream())
							{
								stream.CopyTo(dst);
								dst.Seek(0, SeekOrigin.Begin);

								var bmp = new BitmapImage();
								bmp.BeginInit();
								if (max_width > 0)
									bmp.DecodePixelWidth = max_width;
								bmp.CacheOption = BitmapCacheOption.OnLoad;
								bmp.StreamSource = dst;
								bmp.EndInit();
								bmp.Freeze();
								return bmp;
							}
						}
					}
					catch
					{
					}
				}
			}
			return null;
		}
	}

}
