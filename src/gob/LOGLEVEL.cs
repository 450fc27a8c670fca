namespace gob
{
	/// <summary>
	/// Levels for ThisApplication.AddLogMessage(int, string): a message shows when
	/// GOBConfig.Defaults.DiagnosticLevel is at least its level
	/// </summary>
	public class LOGLEVEL
	{
		public const int Error = 1;
		public const int Warn = 2;
		public const int Info = 3;
	}
}
