/*
 * State shared by queued requests. Handlers write progress, isSuccess and error, and most of them
 * then invoke EndCallback.
 */
using System;
using System.Threading;

namespace Dorlenia.Services
{
    public abstract class Request
    {
        public CancellationToken token;
        public bool isSuccess;
        public Action EndCallback;
        public string error;
        public float progress;
    }
}
