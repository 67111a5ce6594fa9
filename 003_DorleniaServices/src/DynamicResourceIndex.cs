/*
 * List-based view of a ResourceIndex; a null index yields empty categories. Contains searches
 * every category, matching both filename and lastchange.
 */
namespace Dorlenia.Services
{
    public class DynamicResourceIndex
    {
        //  -- Fields --

        public DynamicResourceIndexResources resources;

        //  -- Constructors --

        public DynamicResourceIndex(ResourceIndex index)
        {
            resources = new DynamicResourceIndexResources(index?.resources);
        }

        //  -- Methods --
        public bool Contains(Resource res)
        {
            return resources.Contains(res);
        }
    }
}
