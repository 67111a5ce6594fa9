/*
 * Holds an HTTP body as bytes, together with its content type. Strings are UTF-8 encoded. The
 * generic form serializes an object with JsonUtility.ToJson whatever content type is given; the
 * type only chooses the Content-Type header in HTTPAsyncHandler.
 */
using System.Text;
using UnityEngine;

namespace Dorlenia.Services
{
    public class HTTPUploadHandler
    {
        //  -- Properties --

        public BodyContentType ContentType { get; }

        public byte[] Data { get; }

        //  -- Constructors --

        public HTTPUploadHandler(BodyContentType contentType, byte[] body)
        {
            ContentType = contentType;
            Data = body;
        }

        public HTTPUploadHandler(BodyContentType contentType, string body) : this(contentType,
            Encoding.UTF8.GetBytes(body))
        {
        }
    }

    public class HTTPUploadHandler<T> : HTTPUploadHandler
    {
        //  -- Constructors --

        public HTTPUploadHandler(BodyContentType contentType, T obj) : base(contentType, JsonUtility.ToJson(obj))
        {
        }
    }
}
