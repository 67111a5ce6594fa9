using SimpleJSON;namespace Dorlenia.HTTP{public class JsonHTTPResponse:GenericHTTPResponse{public JSONNode content;} }
