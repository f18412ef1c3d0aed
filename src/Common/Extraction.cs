using System;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace Common
{
    /// <summary>
    /// Represents page reading direction.
    /// </summary>
    public enum PageFlow
    {
        /// <summary>
        /// Undefined
        /// </summary>
        NA = 0,
        /// <summary>
        /// To the right
        /// </summary>
        Right = 1,
        /// <summary>
        /// To the left
        /// </summary>
        Left = 2
    }

    /// <summary>
    /// The method that will handle the new data event.
    /// </summary>
    public delegate void DataAvailableHandler(object sender, DataAvailableEventArgs e);
    /// <summary>
    /// The method that will handle the extraction progress event.
    /// </summary>
    public delegate void ExtractionProgressHandler(object sender, ExtractionProgressEventArgs e);
    /// <summary>
    /// The method that will handle the missing volume event.
    /// </summary>
    public delegate void MissingVolumeHandler(object sender, MissingVolumeEventArgs e);
    /// <summary>
    /// The method that will handle the new file event.
    /// </summary>
    public delegate void NewFileHandler(object sender, NewFileEventArgs e);
    /// <summary>
    /// The method that will handle the new volume event.
    /// </summary>
    public delegate void NewVolumeHandler(object sender, NewVolumeEventArgs e);
    /// <summary>
    /// The method that will handle the password required event.
    /// </summary>
    public delegate void PasswordRequiredHandler(object sender, PasswordRequiredEventArgs e);
}
