/*
 * Serializes an object to JSON using its runtime type; on any failure, a null argument included,
 * it returns the exception's message instead, so the result isn't always JSON.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Zallevel.Unity
{
    public class ZallevelCommon
    {
        public static string ObjectToJson(object obj)
        {
            try
            {
                var serializer = new DataContractJsonSerializer(obj.GetType());
                using (var ms = new MemoryStream())
                {
                    serializer.WriteObject(ms, obj);
                    return Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
