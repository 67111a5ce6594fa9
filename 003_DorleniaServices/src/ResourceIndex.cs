/*
 * Serializable index of resources. GetResource delegates to its resources, which search product,
 * user, resSpec and role in that order and report the category that matched.
 */
using System;

namespace Dorlenia.Services
{
    [System.Serializable]
    public class ResourceIndex
    {
        //  -- Fields --

        public ResourceIndexResources resources;

        //  -- Methods --

        public bool GetResource(string dir, string filename, string extension, ref Resource resource,
            ref ResourceCategory category)
        {
            return resources.GetResource(dir, filename, extension, ref resource, ref category);
        }
    }
}
