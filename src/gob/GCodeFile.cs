using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace gob
{
    /// <summary>
    /// A G-code program read into its codes, with the modal state that readers of the codes keep
    /// </summary>
    public class GCodeFile
    {
        public enum DistanceModes
        {
            Absolute,
            Incremental
        }

        public float X, Y, Z, A, B, C, I, J, F;
        public DistanceModes DistanceMode = DistanceModes.Absolute;
        public GcodeOpCode[] GCodes;

        private static readonly Regex Word = new Regex(@"([A-Za-z])\s*([-+]?(\d+\.?\d*|\.\d+))");

        /// <summary>
        /// Reads the program: each G or M word starts a code that takes the line's other words;
        /// a line of coordinates alone continues the last motion code (G00 to G03)
        /// </summary>
        public void ReadTextStream(TextReader tr, StringBuilder errs)
        {
            ArrayList codes = new ArrayList();
            GcodeOpCode.OpCodes motion = GcodeOpCode.OpCodes.G00;
            string line;
            long linenum = 0;
            while ((line = tr.ReadLine()) != null)
            {
                linenum++;
                // comments in parentheses and after ';'
                line = Regex.Replace(line, @"\([^)]*\)", " ");
                int semi = line.IndexOf(';');
                if (semi >= 0) line = line.Substring(0, semi);
                line = line.Trim();
                if (line.Length == 0 || line == "%") continue;

                ArrayList lineCodes = new ArrayList();
                ArrayList words = null;
                int pos = 0;
                for (Match m = Word.Match(line); m.Success; m = m.NextMatch())
                {
                    if (line.Substring(pos, m.Index - pos).Trim().Length > 0) break;
                    pos = m.Index + m.Length;
                    GcodeToken tok = new GcodeToken(char.ToUpper(m.Groups[1].Value[0]),
                        float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture));
                    if (tok.ID == 'N') continue;
                    if (tok.ID == 'G' || tok.ID == 'M')
                    {
                        GcodeOpCode.OpCodes oc = GcodeOpCode.ParseOpCode(tok.ID.ToString() + m.Groups[2].Value);
                        if (oc >= GcodeOpCode.OpCodes.G00 && oc <= GcodeOpCode.OpCodes.G03) motion = oc;
                        words = new ArrayList();
                        lineCodes.Add(new object[] { oc, words });
                    }
                    else
                    {
                        // words ahead of any G or M code continue the last motion code
                        if (words == null)
                        {
                            words = new ArrayList();
                            lineCodes.Add(new object[] { motion, words });
                        }
                        words.Add(new GcodeParameter(tok));
                    }
                }
                if (line.Substring(pos).Trim().Length > 0)
                {
                    errs.AppendFormat("Line={0} : Cannot read '{1}'\n", linenum, line.Substring(pos).Trim());
                    continue;
                }
                foreach (object[] c in lineCodes)
                {
                    codes.Add(new GcodeOpCode((GcodeOpCode.OpCodes)c[0], (GcodeParameter[])((ArrayList)c[1]).ToArray(typeof(GcodeParameter))));
                }
            }
            GCodes = (GcodeOpCode[])codes.ToArray(typeof(GcodeOpCode));
        }
    }
}
