/*
 * Array form of the resource index, used for serialization. The constructor snapshots the lists of
 * a DynamicResourceIndexResources into arrays. GetResource finds a resource by directory, name and
 * extension and reports the category it came from.
 */
namespace Dorlenia.Services
{
    [System.Serializable]
    public class ResourceIndexResources
    {
        //  -- Fields --

        public Resource[] product;
        public Resource[] role;
        public Resource[] user;
        public Resource[] resSpec;

        //  -- Constructors --

        public ResourceIndexResources(DynamicResourceIndexResources resources)
        {
            product = resources.product.resources.ToArray();
            user = resources.user.resources.ToArray();
            resSpec = resources.resSpec.resources.ToArray();
            role = resources.role.resources.ToArray();
        }

        //  -- Methods --

        public bool GetResource(string dir, string filename, string extension, ref Resource resource,
            ref ResourceCategory category)
        {
            // The search order is product, user, resSpec, role, so a filename present in several
            // categories is reported from the first of them.
            if (GetResource(product, dir, filename, extension, ref resource))
            {
                category = ResourceCategory.PRODUCT;
                return true;
            }

            if (GetResource(user, dir, filename, extension, ref resource))
            {
                category = ResourceCategory.USER;
                return true;
            }

            if (GetResource(resSpec, dir, filename, extension, ref resource))
            {
                category = ResourceCategory.RESSPEC;
                return true;
            }

            if (GetResource(role, dir, filename, extension, ref resource))
            {
                category = ResourceCategory.ROLE;
                return true;
            }

            // On a miss, resource and category keep the values the caller passed in.
            return false;
        }

        private bool GetResource(Resource[] resources, string dir, string filename, string extension,
            ref Resource resource)
        {
            var found = false;
            foreach (var res in resources)
            {
                // Matches on the filename alone, built as dir/filename.extension. For example,
                // ("tex", "logo", "png") matches "tex/logo.png".
                if (res.filename == dir + "/" + filename + "." + extension)
                {
                    resource = res;
                    found = true;
                    break;
                }
            }

            return found;
        }
    }
}
