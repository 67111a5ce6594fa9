/*
 * Sends the feedback text for one procedure to the configured feedback URL. The request is built
 * either from a procedure info plus a message, or from a stored FeedbackData record with the same
 * four fields. FeedbackData.IsEmpty is true when the message is null, empty or whitespace only.
 * The uploader itself does not check this.
 */
using Dalvatro;
using UnityEngine;
using Dorlenia;
using Dorlenia.HTTP;

namespace FrameS
{
    [System.Serializable]
    public class FeedbackData
    {
        public int procedureId;
        public string message;
        public int timestamp;
        public int step;

        public bool IsEmpty()
        {
            return string.IsNullOrWhiteSpace(message);
        }
    }

    public class FeedbackUploader : BaseHTTPCoroutine
    {
        /// <summary>
        /// True only when the installed API is at least the version given; callers use this to
        /// decide whether the service may be called.
        /// </summary>
        static public bool IsAvailable() => Installer.IsAPIavailable("2.4.4");

        private readonly int procedureId;
        private readonly string feedbackMessage;
        private readonly int timestamp;
        private readonly int step;

        /// <summary>
        /// The default step of -1 means no step: PrepareRequest then leaves the step field out.
        /// </summary>
        public FeedbackUploader(Dalvatro.ProcedureInfo procInfo, string feedbackMessage, int timestamp, int step = -1)
            : base(GenericSettings<Configuration>.instance.uploadFeedbackUrl)
        {
            this.procedureId = procInfo.databaseId;
            this.feedbackMessage = feedbackMessage;
            this.timestamp = timestamp;
            this.step = step;
        }
        public FeedbackUploader(FeedbackData feedbackData)
            : base(GenericSettings<Configuration>.instance.uploadFeedbackUrl)
        {
            this.procedureId = feedbackData.procedureId;
            this.feedbackMessage = feedbackData.message;
            this.timestamp = feedbackData.timestamp;
            this.step = feedbackData.step;
        }

        /// <summary>
        /// procedure_id, timestamp and text are always sent. step is sent only when it is 0 or
        /// more, so -1 or any other negative value omits it. The message is sent but never logged.
        /// </summary>
        protected override void PrepareRequest()
        {
            base.PrepareRequest();

            request.addField("procedure_id", procedureId);
            if (verbose)
                Debug.Log($"FeedbackUploader procedure_id={procedureId}");
            request.addField("timestamp", timestamp);
            if (verbose)
                Debug.Log($"FeedbackUploader timestamp={timestamp}");
            request.addField("text", feedbackMessage);
            if (step >= 0)
            {
                request.addField("step", step);
                if (verbose)
                    Debug.Log($"FeedbackUploader step={step}");
            }
        }
    }
}
