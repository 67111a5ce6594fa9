/*
 * Turns procedure JSON into a ProcedureFileFormat that pairs a header with a root command block.
 * CreateFromJson has LitJson fill a private adapter whose data member is a JSON-side command
 * adapter, calls Init on it, converts it with ToCommand, and then casts the converted root to a
 * block.
 */
using LitJson;
using UnityEngine;
namespace Dorlenia.DorleniaCommand
{
    public class ProcedureHeader
    {
        public bool draft;
        public string modelGuid;
        /// <summary>
        /// New headers start with the CURRENT_VERSION value of "0.1.0".
        /// </summary>
        public string version = CURRENT_VERSION;

        private static readonly string CURRENT_VERSION = "0.1.0";

        public string sceneName;
        public int slideNumber;

    }

    public class ProcedureFileFormat
    {
        public ProcedureHeader header = new ProcedureHeader();
        public DorleniaCommandBlock data = new DorleniaCommandBlock();


        /// <summary>
        /// Reads the root block's id, which is a single space for a default-constructed block.
        /// </summary>
        public string displayName { get { return data.id; } }

        public static ProcedureFileFormat CreateFromJson(string json)
        {
            var adapter = LitJson.JsonMapper.ToObject<ProcedureFileFormatAdapter>(json);
            adapter.data.Init();
            var result = adapter.ToProcedureFileFormat();
            return result;
        }
        // adapter is needed due to inheritance of the "DorleniaCommand" hirarchy
        private class ProcedureFileFormatAdapter
        {
            public ProcedureHeader header = new ProcedureHeader();
            public DorleniaCommandJSONAdapter data = new DorleniaCommandJSONAdapter();

            public ProcedureFileFormat ToProcedureFileFormat()
            {
                var res = new ProcedureFileFormat() { header = this.header };
                // The root command must convert to a DorleniaCommandBlock; any other type throws
                // InvalidCastException.
                DorleniaCommandBlock block = (DorleniaCommandBlock)data.ToCommand();
                res.data = block;
                return res;
            }
        }
    }
}
