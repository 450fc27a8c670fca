using System;

namespace gob
{
    /// <summary>
    /// One G or M code of a program with the words that go with it on its line
    /// </summary>
    public class GcodeOpCode
    {
        public enum OpCodes
        {
            Unknown,
            A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
            G00, G01, G02, G03, G04, G17, G18, G19, G20, G21, G28, G40, G41, G42, G43, G49,
            G53, G54, G80, G81, G82, G83, G90, G91,
            M00, M01, M02, M03, M04, M05, M06, M07, M08, M09, M30
        }

        public OpCodes OpCode;
        public GcodeParameter[] Parameter;

        public GcodeOpCode(OpCodes opcode, GcodeParameter[] parameters)
        {
            this.OpCode = opcode;
            this.Parameter = parameters;
        }

        /// <summary>
        /// A letter ("X") or a code ("G1", "G01", "m3"); Unknown for what the enum does not hold
        /// </summary>
        public static OpCodes ParseOpCode(string s)
        {
            s = s.Trim().ToUpper();
            if (s.Length > 1)
            {
                float num;
                if (!float.TryParse(s.Substring(1), System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out num) || num != (int)num)
                    return OpCodes.Unknown;
                s = s.Substring(0, 1) + ((int)num).ToString("00");
            }
            foreach (OpCodes oc in Enum.GetValues(typeof(OpCodes)))
            {
                if (oc.ToString() == s) return oc;
            }
            return OpCodes.Unknown;
        }
    }
}
