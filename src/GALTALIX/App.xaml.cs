namespace GALTALIX {
	/// <summary>
	/// Markup and startup settings are defined outside this class.
	/// </summary>
	public class App : System.Windows.Application {
	}
}
