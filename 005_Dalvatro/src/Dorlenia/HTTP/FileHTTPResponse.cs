namespace Dorlenia.HTTP{public class FileHTTPResponse:GenericHTTPResponse{public byte[]bytes;} }
