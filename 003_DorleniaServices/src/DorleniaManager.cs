/*
 * Declares the request-handler contract and the shared enums that pick storage, HTTP method, body
 * format, priority and resource category.
 */
using UnityEngine;

namespace Dorlenia.Services {
	/// <summary>
	/// Implementers get a request of type T, limited to Request subclasses, and return a task that
	/// ends when handling ends.
	/// </summary>
	public interface IRequestHandler<T> where T : Request {
		System.Threading.Tasks.Task HandleRequest(T request);
	}

	public enum FilesystemMethod { READ, WRITE, DELETE }
	public enum MethodType { POST, GET, PUT, DELETE, CREATE }
    public enum MicroservicesStrategyType {AWS, NODEJS}
	public enum BodyContentType { JSON, WWWFORM, BINARY }
	public enum DownloadType { NONE, BUFFER, FILE }    
	public enum ResourcesStrategyType { CLOUD, FILESYSTEM, RESOURCES }
	public enum RequestPriorityType { HIGH, MEDIUM, LOW }
	public enum ResourcesFilesystemPath { DEFAULT, CUSTOM }
	public enum ResourceCategory { PRODUCT, USER, ROLE, RESSPEC }
}
