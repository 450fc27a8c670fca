using System;
using Geom;

namespace CAM
{
    /// <summary>
    /// Writing the ops' toolpaths
    /// </summary>
    public partial class MachineOpToGCode
    {
        /// <summary>
        /// Writes every op's toolpaths at each of its Z levels, in its cut ordering, between its
        /// custom header and footer, relative to its G-code origin
        /// </summary>
        public void AppendToolPaths()
        {
            foreach (MachineOp mop in _mops)
            {
                _mop = mop;
                _goffset = mop.GetGCodeOrigin();
                AppendLines(mop.CustomMOPHeader);
                AppendSpindle(mop.SpindleDirection);

                float[] zlayers = mop.GetZLayers();
                // no Z levels: each path is cut at its own Z
                if (zlayers.Length == 0)
                    zlayers = new float[] { float.NaN };
                gob.GOBPolyLine[] paths = mop.ToolPaths ?? new gob.GOBPolyLine[0];
                if (mop.CutOrdering == CutOrderingOption.DepthFirst)
                {
                    foreach (gob.GOBPolyLine path in paths)
                        foreach (float z in zlayers)
                            AppendPolyLine(path, z);
                }
                else
                {
                    foreach (float z in zlayers)
                        foreach (gob.GOBPolyLine path in paths)
                            AppendPolyLine(path, z);
                }
                AppendLines(mop.CustomMOPFooter);
            }
        }

        /// <summary>
        /// Writes '|'-separated lines, leaving out blank ones
        /// </summary>
        private void AppendLines(string s)
        {
            if (s == null) return;
            foreach (string line in s.Split('|'))
            {
                if (line.Trim().Length > 0)
                    Append(line);
            }
        }

        /// <summary>
        /// Starts (M03 clockwise, M04 counter-clockwise) or stops (M05) the spindle when it changes
        /// </summary>
        private void AppendSpindle(SpindleDirection dir)
        {
            if (dir == _spindle) return;
            if (dir == SpindleDirection.CW)
                Append("M03");
            else if (dir == SpindleDirection.CCW)
                Append("M04");
            else
                Append("M05");
            _spindle = dir;
        }
    }
}
