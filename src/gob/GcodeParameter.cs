/*
 * Pairs a G-code opcode with its float value, whether built from an opcode, an identifier string
 * or a token; string and token identifiers are turned into opcodes by GcodeOpCode.ParseOpCode.
 */
namespace gob
{
    public struct GcodeParameter
    {
        public GcodeOpCode.OpCodes OpCode;
        public float Value;

        public GcodeParameter(GcodeOpCode.OpCodes opcode, float fval)
        {
            this.OpCode = opcode;
            this.Value = fval;
        }

        public GcodeParameter(string id, float fval)
            : this(GcodeOpCode.ParseOpCode(id), fval)
        {
            
        }
        
        public GcodeParameter(GcodeToken tok)
        {
            this.OpCode = GcodeOpCode.ParseOpCode(tok.ID.ToString());
            this.Value = tok.Value;
        }
    }

}
