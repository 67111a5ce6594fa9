/*
 * Converts objects to and from bytes with BinaryFormatter, using a binder that limits which types
 * deserialization may create. Both directions set the simple assembly format and
 * NamespaceAssemblyObjectBinder, catch every exception and return null or default instead; the
 * async methods only run the same work on a thread pool task. The binder looks a type name up
 * first in the loaded assembly whose simple name matches the executing assembly, then by the
 * assembly name written in the stream, and rejects the type unless IsPermittedType accepts it.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;

namespace RemoteAssistance
{
    public static class SerializeFileHelper
    {
        /// <summary>
        /// Special class for Serialize files
        /// </summary>
        internal sealed class NamespaceAssemblyObjectBinder : SerializationBinder
        {
            /// <summary>
            /// Deserialize calls this for each type named in the stream; throwing here aborts the
            /// whole deserialization.
            /// </summary>
            public override System.Type BindToType(string assemblyName, string typeName)
            {
                System.Type typeToDeserialize = null;
                try
                {
                    // The simple name is the part before the first comma: a full name of the form
                    // "Name, Version=…, Culture=…" gives "Name".
                    string executingAssemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName.Split(',')[0];

                    foreach (var a in System.AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (a.FullName.Split(',')[0] == executingAssemblyName)
                        {
                            // Only the first loaded assembly with a matching simple name is
                            // searched; GetType returns null when the name is not there, which
                            // leads to the fallback below.
                            typeToDeserialize = a.GetType(typeName);
                            break;
                        }
                    }
                }
                catch (System.Exception exception)
                {
                    throw exception;
                }

                if (typeToDeserialize == null)
                {
                    // Fallback resolution uses the assembly name from the stream; with
                    // throwOnError false, an unknown type gives null instead of an exception.
                    typeToDeserialize = System.Type.GetType(typeName + ", " + assemblyName, false);
                }

                // Every resolved type passes through the permission check, including those found
                // in the executing assembly.
                if (typeToDeserialize == null || !IsPermittedType(typeToDeserialize))
                {
                    throw new SerializationException("Type not allowed for deserialization: " + typeName);
                }

                return typeToDeserialize;
            }

            /// <summary>
            /// Arrays are judged by their element type, so int[][] is checked as int. A generic
            /// type passes only if its definition is Nullable&lt;&gt; or lives in
            /// System.Collections.Generic and every type argument passes too: List&lt;int&gt; is
            /// accepted, while a generic definition from another namespace is refused.
            /// </summary>
            private static bool IsPermittedType(System.Type type)
            {
                if (type.IsArray)
                    return IsPermittedType(type.GetElementType());

                if (type.IsGenericType)
                {
                    System.Type definition = type.GetGenericTypeDefinition();
                    if (definition != typeof(System.Nullable<>) && definition.Namespace != "System.Collections.Generic")
                        return false;
                    foreach (var argument in type.GetGenericArguments())
                    {
                        if (!IsPermittedType(argument))
                            return false;
                    }
                    return true;
                }

                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(System.DateTime) || type == typeof(System.TimeSpan) || type == typeof(System.Guid))
                    return true;

                // Any other type must come from an assembly with the same simple name as the
                // executing one, be marked serializable, and not be a delegate.
                string executingAssemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName.Split(',')[0];
                return type.Assembly.FullName.Split(',')[0] == executingAssemblyName
                    && type.IsSerializable
                    && !typeof(System.Delegate).IsAssignableFrom(type);
            }
        }

        /// <summary>
        /// Serialize file from C# file to bytes
        /// </summary>
        /// <param name="file">File to convert</param>
        /// <returns>Serialized file in bytes</returns>
        public static byte[] FromFileToBytes(object file)
        {
            try
            {
                using (var memStream = new MemoryStream())
                {
                    BinaryFormatter binForm = new BinaryFormatter();
                    // Simple format writes assembly names without version details, so the reading
                    // side resolves them by simple name.
                    binForm.AssemblyFormat = FormatterAssemblyStyle.Simple;
                    binForm.Binder = new NamespaceAssemblyObjectBinder();
                    binForm.Serialize(memStream, file);
                    return memStream.ToArray();
                }
            }
            catch
            {
                // Any serialization error, such as a type not marked serializable, becomes a null
                // return.
                return null;
            }
        }

        /// <summary>
        /// Serialize a file from bytes data to C# file
        /// </summary>
        /// <typeparam name="T">type of the file to serialize</typeparam>
        /// <param name="data">data to serialize</param>
        /// <returns>File of type T deserialized from binary</returns>
        public static T FromBytesToFile<T>(byte[] data)
        {
            try
            {
                using (var memStream = new MemoryStream(data))
                {
                    BinaryFormatter binForm = new BinaryFormatter();
                    binForm.AssemblyFormat = FormatterAssemblyStyle.Simple;
                    binForm.Binder = new NamespaceAssemblyObjectBinder();
                    return (T)binForm.Deserialize(memStream);
                }
            }
            catch
            {
                // Any failure, including a type refused by the binder or a wrong cast to T, yields
                // default: null for reference types.
                return default(T);
            }
        }

        //ASYNC_VERSION

        /// <summary>
        /// Async version of FromFileToBytes(object obj)
        /// </summary>
        /// <param name="file">File to convert</param>
        /// <returns>Serialized file in bytes</returns>
        public static async Task<byte[]> FromFileToBytesAsync(object file)
        {
            // Serialization runs on the thread pool, so the object should not be changed while the
            // task is running.
            return await Task.Run(() => { return FromFileToBytes(file); });
        }

        /// <summary>
        /// Async version of FromBytesToFile<typeparamref name="T"/>(byte[] data)
        /// </summary>
        /// <typeparam name="T">Type of the file to deserialize</typeparam>
        /// <param name="data">Data with the binary</param>
        /// <returns>File of type T deserialized from binary</returns>
        public static async Task<T> FromBytesToFileAsync<T>(byte[] data)
        {
            return await Task.Run(() => { return FromBytesToFile<T>(data); });
        }
    }
}
