/*
 * Shared contract for loaders: progress and cancel events, a read timeout, and disposal.
 */
using System;

namespace Brivovo.HW.BootLoader.Engine
{
    public interface ILoaderControl : IDisposable
    {
        event EventHandler<LoaderProgressEventArgs> ProgressEvent;
        event EventHandler<LoaderCancelEventArgs> CancelEvent;
        int ReadTimeout { get; set; }
    }
}
