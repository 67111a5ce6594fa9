/*
 * Application-wide service hub created at startup. It holds the runtime settings and runs queued
 * HTTP, resource and file requests using three pools of consumers. Each EnqueueRequest links the
 * request's token to the manager's own source, wraps the handler call in a Func<Task>, adds it to
 * a priority queue and tries to start a consumer. A consumer runs one item and then looks for the
 * next, and a pool starts new items only while its count is below its configured maximum. Quitting
 * triggers CancelAllRequests.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Dorlenia.Services
{
    public class ServicesManager : MonoBehaviour
    {
        //  -- Properties --
        public static ServicesManager Instance { get; private set; }

        //  -- Fields --

        public DorleniaServicesManager dorleniaSettings;

        /// <summary>
        /// Filesystem and resource requests always go to the medium queue; only HTTP requests can
        /// use the high or low queue.
        /// </summary>
        private BlockingCollection<Func<Task>> _queue_high = new BlockingCollection<Func<Task>>();
        private BlockingCollection<Func<Task>> _queue_medium = new BlockingCollection<Func<Task>>();
        private BlockingCollection<Func<Task>> _queue_low = new BlockingCollection<Func<Task>>();

        private int _lowProcessingRequest = 0;
        /// <summary>
        /// The maximums stay 0 until Init runs, so anything queued before then waits in its queue.
        /// </summary>
        private int _maxLowProcessingRequest = 0;
        private int _mediumProcessingRequest = 0;
        private int _maxMediumProcessingRequest = 0;
        private int _highProcessingRequest = 0;
        private int _maxHighProcessingRequest = 0;

        private HTTPAsyncHandler _httpRequestHandler = new HTTPAsyncHandler();
        private ResourcesAsyncHandler _resourcesRequestHandler = new ResourcesAsyncHandler();
        private FileStreamHandler _filesystemRequestHandler = new FileStreamHandler();

        private CancellationTokenSource _tokenSource = new CancellationTokenSource();

        //  -- Unity methods --

        [RuntimeInitializeOnLoadMethod]
        private static void OnApplicationStart()
        {
            // When enableServices is false, no manager is created and Instance stays null.
            var settings = Resources.Load<ServicesManagerSettings>("Dorlenia/Services/projectSettings");
            if (settings.enableServices)
            {
                var gm = Instantiate(Resources.Load<GameObject>("ServicesManager"));
                // Instantiate runs Awake, which sets Instance, before Init is called here.
                gm.GetComponent<ServicesManager>().Init(settings);
            }
        }

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            Instance = this;
        }

        private void OnApplicationQuit()
        {
            CancelAllRequests();
        }

        private void Init(ServicesManagerSettings config)
        {
            if (config.settings != null)
            {
                // Without settings dorleniaSettings stays null, and anything reading
                // Instance.dorleniaSettings will throw.
                dorleniaSettings = new DorleniaServicesManager(config.settings);
            }

            _maxLowProcessingRequest = config.numLowConsumers;
            _maxMediumProcessingRequest = config.numMediumConsumers;
            _maxHighProcessingRequest = config.numHighConsumers;
        }

        //  --  Methods --

        public void EnqueueRequest(FilesystemRequest request)
        {
            // Linking lets CancelAllRequests reach this request through the manager's source,
            // while the request's own token still works.
            var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(request.token, _tokenSource.Token);
            request.token = linkedTokenSource.Token;

            _queue_medium.Add(async () => { await _filesystemRequestHandler.HandleRequest(request); });

            TrySendMediumRequest();
        }
        
        public void EnqueueRequest(ResourcesRequest request)
        {
            var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(request.token, _tokenSource.Token);
            request.token = linkedTokenSource.Token;

            _queue_medium.Add(async () => { await _resourcesRequestHandler.HandleRequest(request); });

            TrySendMediumRequest();
        }

        public void EnqueueRequest(HttpRequest request, RequestPriorityType priority = RequestPriorityType.MEDIUM)
        {
            var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(request.token, _tokenSource.Token);
            request.token = linkedTokenSource.Token;

            // The dequeue callback fires even for a cancelled request. A request cancelled while
            // still queued skips the handler, so its EndCallback never fires.
            Func<Task> action = async () =>
                {
                    request.OnRequestDequeuedCallback?.Invoke();
                    
                    if (request.token.IsCancellationRequested)
                    {
                        return;
                    }

                    await _httpRequestHandler.HandleRequest(request);
                };
            switch (priority)
            {
                case RequestPriorityType.HIGH:
                    _queue_high.Add(action);
                    TrySendHighRequest();
                    break;
                case RequestPriorityType.MEDIUM:
                    _queue_medium.Add(action);
                    TrySendMediumRequest();
                    break;
                case RequestPriorityType.LOW:
                    _queue_low.Add(action);
                    TrySendLowRequest();
                    break;
            }
        }

        private async void TrySendHighRequest()
        {
            // High consumers take only from the high queue. Example with the default of three: a
            // fourth high request queued while three are running waits until one of them finishes,
            // or until a medium or low consumer finishing its own item picks it up.
            if (_highProcessingRequest < _maxHighProcessingRequest && _queue_high.TryTake(out var action))
            {
                _highProcessingRequest++;
                await action();
                _highProcessingRequest--;
                // After each item, the consumer calls itself again to take the next one, stopping
                // when the queue is empty or the pool is full.
                TrySendHighRequest();
            }
        }

        private async void TrySendMediumRequest()
        {
            // Medium consumers also drain the high queue, so high requests can run in the medium
            // pool.
            if (_mediumProcessingRequest < _maxMediumProcessingRequest &&
                BlockingCollection<Func<Task>>.TryTakeFromAny(new[] {_queue_high, _queue_medium}, out var action) >= 0)
            {
                _mediumProcessingRequest++;
                await action();
                _mediumProcessingRequest--;
                TrySendMediumRequest();
            }
        }

        private async void TrySendLowRequest()
        {
            // Low consumers take from all three queues, but they start only when a low request is
            // queued.
            if (_lowProcessingRequest < _maxLowProcessingRequest && BlockingCollection<Func<Task>>.TryTakeFromAny(
                    new[] {_queue_high, _queue_medium, _queue_low}, out var action) >= 0)
            {
                _lowProcessingRequest++;
                await action();
                _lowProcessingRequest--;
                TrySendLowRequest();
            }
        }

        private void CancelAllRequests()
        {
            if (dorleniaSettings != null)
            {
                // With settings present, cancelling the shared source is handed to CloseSession as
                // a callback; otherwise the source is cancelled at once.
                dorleniaSettings.CloseSession(_tokenSource.Cancel);
            }
            else
            {
                _tokenSource.Cancel();
            }
        }
    }
}
