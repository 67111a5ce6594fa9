/*
 * Contract for an extension that serializes itself into a JProperty.
 */
using Newtonsoft.Json.Linq;

namespace Piglet.GLTF.Schema
{
    public interface Extension
    {
        JProperty Serialize();
    }
}
