namespace GALTALIX {
	/// <summary>
	/// Markup and startup settings are defined outside this class.
	/// </summary>
	public partial class App : System.Windows.Application {
	}
}
