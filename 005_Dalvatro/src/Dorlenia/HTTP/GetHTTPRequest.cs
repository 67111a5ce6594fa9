namespace Dorlenia.HTTP{public class GetHTTPRequest:GenericHTTPRequest{public GetHTTPRequest(string address):base(address){}} }
