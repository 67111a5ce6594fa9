/*
 * Mutable counterpart of ResourceIndexResources. It holds four categories of resources in lists so
 * entries can be added, and it offers a membership test across all of them. ResourceIndexResources
 * has a constructor that turns these lists back into arrays.
 */
using System.Collections.Generic;

namespace Dorlenia.Services
{
    /// <summary>
    /// List-based categories built from the array form; null arrays (or no arrays at all) become empty lists.
    /// </summary>
    [System.Serializable]
    public class DynamicResourceIndexResources
    {
        //  -- Fields --

        public DynamicSubResourceIndex product;
        public DynamicSubResourceIndex user;
        public DynamicSubResourceIndex resSpec;
        public DynamicSubResourceIndex role;

        //  -- Constructors --
        public DynamicResourceIndexResources(ResourceIndexResources resources)
        {
            product = new DynamicSubResourceIndex(resources?.product);
            user = new DynamicSubResourceIndex(resources?.user);
            resSpec = new DynamicSubResourceIndex(resources?.resSpec);
            role = new DynamicSubResourceIndex(resources?.role);
        }

        //  -- Methods --
        public bool Contains(Resource res)
        {
            // Categories are checked in the order product, user, role, resSpec, and the first hit
            // ends the search.
            if (product.Contains(res))
            {
                return true;
            }
            
            if (user.Contains(res))
            {
                return true;
            }
            
            if (role.Contains(res))
            {
                return true;
            }
            
            if (resSpec.Contains(res))
            {
                return true;
            }

            return false;
        }

        public void Add(Resource res, ResourceCategory category)
        {
            // A category outside these four cases is ignored. Add does not check for duplicates,
            // so adding the same resource twice keeps both entries.
            switch (category)
            {
                case ResourceCategory.PRODUCT:
                    product.resources.Add(res);
                    break;
                case ResourceCategory.USER:
                    user.resources.Add(res);
                    break;
                case ResourceCategory.ROLE:
                    role.resources.Add(res);
                    break;
                case ResourceCategory.RESSPEC:
                    resSpec.resources.Add(res);
                    break;
            }
        }
    }

    public class DynamicSubResourceIndex
    {
        public List<Resource> resources;

        //  -- Constructors --
        public DynamicSubResourceIndex(Resource[] sourceResources)
        {
            // A non-null array is copied into a new list, so later calls to Add leave the source
            // array unchanged.
            if (sourceResources != null)
                resources = new List<Resource>(sourceResources);
            else
            {
                resources = new List<Resource>();
            }
        }

        //  -- Methods --
        
        public bool Contains(Resource res)
        {
            var found = false;

            foreach (var resource in resources)
            {
                // A match needs both filename and lastchange to be equal. For example, an entry
                // with lastchange "1" does not match a query for the same filename with lastchange
                // "2". ResourceIndexResources.GetResource, by contrast, matches on filename alone.
                if (resource.filename == res.filename && resource.lastchange == res.lastchange)
                {
                    found = true;
                    break;
                }
            }

            return found;
        }
    }
}
