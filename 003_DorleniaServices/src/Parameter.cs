/*
 * A query parameter. ParseParameters in DorleniaHTTPRequest appends it as field=value, without
 * encoding.
 */
using UnityEngine;

namespace Dorlenia.Services
{
    [System.Serializable]
    public struct Parameter
    {
        //  -- Fields --

        public string field;
        public string value;

        //  -- Constructors --
        public Parameter(string field, string value)
        {
            this.field = field;
            this.value = value;
        }
    }
}
