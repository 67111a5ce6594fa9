/*
 * Request to load an asset by its Resources path; asset is filled in only on success.
 */
using UnityEngine;

namespace Dorlenia.Services
{
    public class ResourcesRequest : Request
    {
        public string file;
        public Object asset;

        //  -- Constructors --

        public ResourcesRequest(string file)
        {
            this.file = file;
        }
    }
}
