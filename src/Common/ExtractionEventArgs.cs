/*
 * Declares six empty EventArgs types that carry no data; a handler tells these events apart only
 * by which type it receives.
 */
using System;

namespace Common
{
    public class DataAvailableEventArgs : EventArgs
    {
    }

    public class ExtractionProgressEventArgs : EventArgs
    {
    }

    public class MissingVolumeEventArgs : EventArgs
    {
    }

    public class NewFileEventArgs : EventArgs
    {
    }

    public class NewVolumeEventArgs : EventArgs
    {
    }

    public class PasswordRequiredEventArgs : EventArgs
    {
    }
}
