/// <summary>
/// The app's folder on the studio's site.
/// </summary>
public class App{

	public const string EvbebexURL = "icehop";

}
