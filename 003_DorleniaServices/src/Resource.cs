/*
 * A stored file entry, identified by its filename and its last-change value.
 */
namespace Dorlenia.Services
{
    [System.Serializable]
    public class Resource
    {
        public string lastchange;
        public string filename;
    }
}
