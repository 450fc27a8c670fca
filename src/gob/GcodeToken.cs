namespace gob
{
    /// <summary>
    /// One word of a G-code line: its letter and its value, e.g.
    /// </summary>
    public struct GcodeToken
    {
        public char ID;
        public float Value;

        public GcodeToken(char id, float fval)
        {
            this.ID = id;
            this.Value = fval;
        }
    }
}
