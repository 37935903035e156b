/*
 * Declares callbacks for sync progress, as decimal counts, and for completion with an Exception.
 */
using System;
using Newtonsoft.Json;

namespace lanrinia
{
    public delegate void SyncProgressPostEvent(decimal totalNum, decimal currentIndex);
    public delegate void SyncDoneEvent(Exception ex);
}
